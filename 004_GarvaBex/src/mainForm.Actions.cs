/*
 * Handles the main form's user actions: switching the terminal chosen in the device list,
 * restarting it, toggling a TCP listener, launching the CAN scanner and writing mask settings from
 * it, the packet-size indicator, the debug window, help and news documents, and saving the
 * configuration to files. Most handlers check CurrentInterraction first and stop when no device is
 * connected or the program is busy. Binary saving shares form fields across stages: a click fills
 * uniqueParams and starts writeBinFileWorker, DoWork builds binConfiguration and counts
 * paramsWritten, and the completion handler patches the header, appends a CRC and writes the file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using ObvaTro;
using VelteVik;
using Microsoft.Win32;
using Debug = GarvaBex.Debug;
using GMap.NET;
using GMap.NET.WindowsForms.ToolTips;
using FortProtocols;
using System.Reflection;

namespace GarvaBex
{
    public partial class mainForm : Form
    {
        /// <summary>
        /// Turns each byte into the char with the same numeric code and joins them, so bytes 0x41,
        /// 0x42 give "AB". No hex digits are parsed, and bytes above 0x7F map straight to
        /// U+0080–U+00FF rather than through any code page.
        /// </summary>
        private string GetStringFromHex(List<byte> sumVal)
        {
            var result = new StringBuilder();

            foreach (byte ch in sumVal)
            {
                result.Append((char)ch);
            }

            return result.ToString();
        }

        /// <summary>
        /// Each progress report moves the bar on by exactly one step and the reported percentage is
        /// ignored, so the bar only fills when the number of reports matches the maximum set before
        /// the worker started.
        /// </summary>
        private void writeToFileBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            MainProgressBar.Increment();
        }

        /// <summary>
        /// Вызывается когда закончилось сохранение в файл текстовой конфигурации
        /// </summary>
        private void writeToFileBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs once the text save ends, whether it succeeded, failed or was cancelled: the
            // progress bar is cleared, the cancel button returns to its idle color and is
            // disabled, and the unsaved-changes flag is cleared.
            MainProgressBar.Clear();
            CancelRWButton.BackColor = Color.FromKnownColor(KnownColor.Control);
            CancelRWButton.Enabled = false;
            CurrentInterraction.UnsavedChangesExists = false;
        }

        #region COMBOBOX EVENTS SECTION
        
        /// <summary>
        /// Reacts to the user picking another IMEI while a terminal is connected: after
        /// confirmation it disconnects the current device, starts a fresh Interraction, finds the
        /// chosen device in visibleDevicesList by the combo text and connects it. Nothing happens
        /// when no device is connected or the selection equals the current IMEI.
        /// </summary>
        private void CmBDeviceList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When raised off the UI thread, the handler marshals deviceConnectBtn_Click onto the
            // UI thread, not this method, and then returns.
            if (InvokeRequired)
            {
                MethodInvoker method = () =>
                {
                    deviceConnectBtn_Click(sender, e);
                };
                Invoke(method);
                return;
            }

            if (!CurrentInterraction.DeviceConnected)
            {
                return;
            }

            // Exceptions from this first comparison are swallowed; the same test is then repeated
            // below, outside the try.
            try
            {
                if (CmBDeviceList.Text == CurrentInterraction.CurrentDevice.GetIMEI())
                {
                    return;
                }
            }
            catch (Exception)
            { }

            if (CmBDeviceList.Text == CurrentInterraction.CurrentDevice.GetIMEI())
            {
                return;
            }

            // Yes is the default button, so pressing Enter confirms the switch.
            DialogResult result =
                MessageBox.Show(
                    "В списке терминалов конфигурируемое устройство было изменено на другое."
                    + " Вы действительно хотите подключить новое устройство?",
                    "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1);

            // Order matters here: the old device is disconnected before CurrentInterraction is
            // replaced, because after the replacement the form no longer reaches it through
            // CurrentInterraction.
            if (result == DialogResult.Yes)
            {
                //Отключаем предыдущее устройство
                CurrentInterraction.DisconnectDevice();
                TcpConnectButton.Text = "Подключение по TCP";
                // A device on the TCP channel is removed from visibleDevicesList and the combo is
                // rebound to the remaining IMEIs; devices on other channel types stay in the list.
                if (CurrentInterraction.ChannelType == FortChanneltype.Tcp)
                {
                    visibleDevicesList.Remove(CurrentInterraction.CurrentDevice);
                    CmBDeviceList.DataSource = visibleDevicesList.DevicesIMEIs;
                }

                //Инициализируем текущее взаимодействие
                CurrentInterraction = new Interraction();

                //Находим выбранное устройство и сохраняем его в текущее соединение
                Device newDevice = visibleDevicesList.Find(CmBDeviceList.Text);

                // If no device matches the combo text, the method returns with the new
                // Interraction in place and ConnectDevice is never called.
                if (newDevice == null)
                {
                    return;
                }

                CurrentInterraction.CurrentDevice = newDevice;
                CurrentInterraction.ConnectDevice();

                // On success the interface switches to the connected layout and geofence values
                // are refreshed; on failure only the failure notice is shown.
                if (CurrentInterraction.DeviceConnected)
                {
                    DisplayInterfaceForConnectedDevice();
                    GeofenceHelper.UpdateValuesWhenDeviceConnected();
                }
                else
                {
                    CurrentInterraction.ShowConnectAttemptFailed();
                    return;
                }
                return;
            }
            // Declining puts the combo text back to the current IMEI; if that raises this handler
            // again, the IMEI match above makes it return at once.
            if (result == DialogResult.No)
            {
                CmBDeviceList.Text = CurrentInterraction.CurrentDevice.GetIMEI();
                return;
            }
        }
        #endregion

        /// <summary>
        /// Restarting requires a connected device and an idle program, then a Yes to a confirmation
        /// that names the IMEI; ResetDevice does the actual reset.
        /// </summary>
        private void BtnReset_Click(object sender, EventArgs e)
        {
            if (!CurrentInterraction.DeviceConnected)
            {
                CurrentInterraction.ShowNotConnected();
                return;
            }
            if (ShowErrorIfBusy())
            {
                return;
            }

            DialogResult result =
                MessageBox.Show(
                    "Вы действительно хотите перезапустить терминал " + CurrentInterraction.CurrentDevice.GetIMEI() +
                    "?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1);
            if (result == DialogResult.Yes)
            {
                ResetDevice();
            }
        }

        /// <summary>
        /// Checking the box starts listening on the port from nUDportTCP and locks that editor so
        /// the port can't change under a running listener; unchecking stops listening and unlocks
        /// it.
        /// </summary>
        private void cbListenTCP_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (cbListenTCP.CheckState == CheckState.Checked)
                {
                    nUDportTCP.Enabled = false;
                    fortWatcher.StartTCPListening((int)nUDportTCP.Value);
                    AddToLog("Открыли слушалку TCP");
                }
                else
                {
                    nUDportTCP.Enabled = true;
                    fortWatcher.StopTCPListen();
                    AddToLog("Закрыли слушалку TCP");
                }
            }
            catch(Exception error)
            {
                // Errors are only logged; the checkbox keeps its new state even if starting or
                // stopping the listener failed.
                AddToLog("Произошла ошибка при запуске или закрытии TCP-слушалки: " + error.ToString());
            }
        }

        /// <summary>
        /// Writes one CAN mask, chosen by idInProto, into the configuration tabs from CAN scanner
        /// data: up to three tags are set (mask number, CAN ID and a packed offset word) and each
        /// is passed to MainTabControl.SetValue. Invalid input is logged and ignored rather than
        /// thrown, and any exception is caught and logged as well.
        /// </summary>
        public static void SetCANScannerMask(int idInProto, uint idCan, int offset, int bitCnt, bool bigEndian)
        {
            try
            {
                // Zero is rejected separately from the range check below so that the log names
                // this specific cause.
                if (idInProto == 0)
                {
                    AddToLog("При задании данных из CAN Scanner: ID в протоколе для сервера пришел нулевой.");
                    return;
                }

                // Ten masks are allowed by default and fifteen when the terminal's software
                // version is above 1.67, or exactly 1.67 with beta 32 or later; so 1.67 beta 31
                // accepts ids 1–10 while 1.67 beta 32 accepts 1–15.
                int maxMaskCount = 10;
                if (CurrentInterraction.SoftWareVersion.Main > 1.67 || (CurrentInterraction.SoftWareVersion.Main == 1.67 && CurrentInterraction.SoftWareVersion.Beta >= 32))
                {
                    maxMaskCount = 15;
                }

                if (idInProto < 0 || idInProto > maxMaskCount)
                {
                    AddToLog("При задании данных из CAN Scanner: ID в протоколе для сервера выходит за границы допустимого диапазона.");
                    return;
                }

                // offset must be 0–63, bitCnt 1–32, and their sum at most 64: offset 40 with
                // bitCnt 32 (sum 72) is refused, while offset 32 with bitCnt 32 (sum 64) is
                // accepted. These ranges also guarantee each value fits its field in the packed
                // word below.
                if (offset < 0 || offset > 63)
                {
                    AddToLog("При задании данных из CAN Scanner: смещение выходит за границы допустимого диапазона.");
                    return;
                }

                if (bitCnt < 1 || bitCnt > 32)
                {
                    AddToLog("При задании данных из CAN Scanner: размер выходит за границы допустимого диапазона.");
                    return;
                }

                if (offset + bitCnt > 64)
                {
                    AddToLog("При задании данных из CAN Scanner: сумма смещения и размера больше 64, чего быть не должно.");
                    return;
                }

                //Ищем необходимый тег в списке масок

                VarIdClass maskNumTag = null, idTag = null, offsetTag = null;

                // Each id selects the three VarId tags of the matching mask; ids 11–15 are
                // reachable only when the version check raised the limit to fifteen. Because the
                // range checks have already passed, one case always matches.
                switch (idInProto)
                {
                    case (1):
                        idTag = new VarIdClass(VarId.CAN_Mask_1_CAN_ID);
                        offsetTag = new VarIdClass(VarId.CAN_Mask_1_Offset);
                        maskNumTag = new VarIdClass(VarId.CAN_Mask_1_Number);
                        break;
                    case (2):
                        idTag = new VarIdClass(VarId.CAN_Mask_2_CAN_ID);
                        offsetTag = new VarIdClass(VarId.CAN_Mask_2_Offset);
                        maskNumTag = new VarIdClass(VarId.CAN_Mask_2_Number);
                        break;
                    case (3):
                        idTag = new VarIdClass(VarId.CAN_Mask_3_CAN_ID);
                        offsetTag = new VarIdClass(VarId.CAN_Mask_3_Offset);
                        maskNumTag = new VarIdClass(VarId.CAN_Mask_3_Number);
                        break;
                    case (4):
                        idTag = new VarIdClass(VarId.CAN_Mask_4_CAN_ID);
                        offsetTag = new VarIdClass(VarId.CAN_Mask_4_Offset);
                        maskNumTag = new VarIdClass(VarId.CAN_Mask_4_Number);
                        break;
                    case (5):
                        idTag = new VarIdClass(VarId.CAN_Mask_5_CAN_ID);
                        offsetTag = new VarIdClass(VarId.CAN_Mask_5_Offset);
                        maskNumTag = new VarIdClass(VarId.CAN_Mask_5_Number);
                        break;
                    case (6):
                        idTag = new VarIdClass(VarId.CAN_Mask_6_CAN_ID);
                        offsetTag = new VarIdClass(VarId.CAN_Mask_6_Offset);
                        maskNumTag = new VarIdClass(VarId.CAN_Mask_6_Number);
                        break;
                    case (7):
                        idTag = new VarIdClass(VarId.CAN_Mask_7_CAN_ID);
                        offsetTag = new VarIdClass(VarId.CAN_Mask_7_Offset);
                        maskNumTag = new VarIdClass(VarId.CAN_Mask_7_Number);
                        break;
                    case (8):
                        idTag = new VarIdClass(VarId.CAN_Mask_8_CAN_ID);
                        offsetTag = new VarIdClass(VarId.CAN_Mask_8_Offset);
                        maskNumTag = new VarIdClass(VarId.CAN_Mask_8_Number);
                        break;
                    case (9):
                        idTag = new VarIdClass(VarId.CAN_Mask_9_CAN_ID);
                        offsetTag = new VarIdClass(VarId.CAN_Mask_9_Offset);
                        maskNumTag = new VarIdClass(VarId.CAN_Mask_9_Number);
                        break;
                    case (10):
                        idTag = new VarIdClass(VarId.CAN_Mask_10_CAN_ID);
                        offsetTag = new VarIdClass(VarId.CAN_Mask_10_Offset);
                        maskNumTag = new VarIdClass(VarId.CAN_Mask_10_Number);
                        break;
                    case (11):
                        idTag = new VarIdClass(VarId.CAN_Mask_11_CAN_ID);
                        offsetTag = new VarIdClass(VarId.CAN_Mask_11_Offset);
                        maskNumTag = new VarIdClass(VarId.CAN_Mask_11_Number);
                        break;
                    case (12):
                        idTag = new VarIdClass(VarId.CAN_Mask_12_CAN_ID);
                        offsetTag = new VarIdClass(VarId.CAN_Mask_12_Offset);
                        maskNumTag = new VarIdClass(VarId.CAN_Mask_12_Number);
                        break;
                    case (13):
                        idTag = new VarIdClass(VarId.CAN_Mask_13_CAN_ID);
                        offsetTag = new VarIdClass(VarId.CAN_Mask_13_Offset);
                        maskNumTag = new VarIdClass(VarId.CAN_Mask_13_Number);
                        break;
                    case (14):
                        idTag = new VarIdClass(VarId.CAN_Mask_14_CAN_ID);
                        offsetTag = new VarIdClass(VarId.CAN_Mask_14_Offset);
                        maskNumTag = new VarIdClass(VarId.CAN_Mask_14_Number);
                        break;
                    case (15):
                        idTag = new VarIdClass(VarId.CAN_Mask_15_CAN_ID);
                        offsetTag = new VarIdClass(VarId.CAN_Mask_15_Offset);
                        maskNumTag = new VarIdClass(VarId.CAN_Mask_15_Number);
                        break;
                }

                //После проверок можно будет задавать маску

                if (maskNumTag != null)
                {
                    maskNumTag.SetUIntData(0xFFFF00);
                    mainForm.MainTabControl.SetValue(maskNumTag, true);
                }

                if (idTag != null)
                {
                    idTag.SetUIntData(idCan);
                    mainForm.MainTabControl.SetValue(idTag, true);
                }

                if (offsetTag == null)
                {
                    return;
                }

                // The offset word packs four fields from high to low bits: bit 15 the big-endian
                // flag, bits 11–14 idInProto, bits 6–10 bitCnt − 1 and bits 0–5 offset. For
                // bigEndian true, idInProto 3, bitCnt 16, offset 8: 1 << 4 = 16, | 3 = 19, << 5 =
                // 608, | 15 = 623, << 6 = 39872, | 8 = 39880 (0x9BC8).
                uint offsetData = 0;
                offsetData = Convert.ToUInt32(bigEndian);
                offsetData <<= 4;
                offsetData |= Convert.ToUInt32(idInProto);
                offsetData <<= 5;
                offsetData |= Convert.ToUInt32(bitCnt - 1);
                offsetData <<= 6;
                offsetData |= Convert.ToUInt32(offset);
                offsetTag.SetUIntData(offsetData);
                mainForm.MainTabControl.SetValue(offsetTag, true);
            }
            catch (Exception e)
            {
                AddToLog("При задании данных из CAN Scanner произошла ошибка: " + e.ToString());
            }
        }

        /// <summary>
        /// Refuses to start while the configurator is busy, then shows an information box about
        /// preparing the terminal for live reading or disconnecting it for log-file analysis before
        /// StartCANScanner runs; start-up errors are only logged.
        /// </summary>
        private void BtnCANScanner_Click(object sender, EventArgs e)
        {
            if (CurrentInterraction.ConfiguratorActivity != FCinterractionType.DoingNothing)
            {
                MessageBox.Show("Программа занята, повторите попытку позже.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return;
            }

            //Перед запуском анализатора мы выведем небольшой текст с информацией о том, что
            //если планируется использование анализатора для чтения данных с CAN-шины
            //в реальном времени, то необходимо предварительно настроить терминал должным образом.
            //Если CAN Scanner будет использоваться для анализа заранее записанных в файл данных,
            //то терминал подключать вовсе не обязательно.

            var builder = new StringBuilder();
            builder.Append("Сейчас будет запущен CAN Scanner.");
            builder.Append(Environment.NewLine);
            builder.Append(Environment.NewLine);
            builder.Append("Если вы хотите анализировать данные с автомобиля в режиме онлайн, ");
            builder.Append("пожалуйста, убедитесь, что терминал был настроен должным образом. ");
            builder.Append(Environment.NewLine);
            builder.Append("ВАЖНО! Осуществлять чтение данных с CAN-шины могут только терминалы FORT-112M и терминалы серии FORT-114.");
            builder.Append(Environment.NewLine);
            builder.Append(Environment.NewLine);
            builder.Append("Если вы хотите проанализировать файл с логом, то, пожалуйста, убедитесь, что к конфигуратору не подключен ни один терминал.");
            MessageBox.Show(builder.ToString(), "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

            try
            {
                CurrentInterraction.StartCANScanner();
            }
            catch(Exception error)
            {
                AddToLog("При запуске CAN Scanner в верхней панели произошла ошибка: " + error.ToString());
            }
        }

        /// <summary>
        /// Calls DisableAdobeProtection and then passes the manual's path under DocsDirectory to
        /// Process.Start; any failure shows a generic error box and logs the details.
        /// </summary>
        private void BtnOpenInstruction_Click(object sender, EventArgs e)
        {
            try
            {
                DisableAdobeProtection();
                Process.Start(Path.Combine(DocsDirectory, "Терминалы FORT. Руководство по конфигурированию.pdf"));

            }
            catch (Exception error)
            {
                MessageBox.Show("При попытке открытия руководства по конфигурированию произошла ошибка.".ToString(), "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                AddToLog("При попытке открытия руководства по конфигурированию произошла ошибка: " + error.ToString());
            }
        }

        private void mainForm_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Appends fifteen empty CanMaskTag entries, one per possible mask, matching the highest
        /// mask count accepted by SetCANScannerMask; the list is not cleared first.
        /// </summary>
        private void FillCanMaskTags()
        {
            for (int i = 0; i < 15; i++)
            {
                GarvaBex.CANMaskHelper.CanMaskTags.Add(new CanMaskTag());
            }
        }

        /// <summary>
        /// Updates the packet size readout: byteCount replaces the running total when
        /// deviceJustConnected is true and is added to it otherwise, while zero leaves everything
        /// unchanged. The new total is also handed to the traffic calculator, which recomputes at
        /// the end of each call.
        /// </summary>
        public void ChangePacketSizeValue(int byteCount, bool deviceJustConnected = false)
        {
            if (byteCount == 0)
            {
                return;
            }

            PacketSizeLabel.Text = "Размер пакета:";

            if (deviceJustConnected)
            {
                CurrentPacketSize = byteCount;
            }
            else
            {
                CurrentPacketSize += byteCount;
            }
            // Shows the total, the full size and the percentage rounded to two places; a total of
            // 250 with FullPacketSize 300 reads "250/300 (83.33%)".
            PacketSize.Text = string.Format("{0}/{1} ", CurrentPacketSize, FullPacketSize)
                              + string.Format("({0}%)", Math.Round(100d * CurrentPacketSize / FullPacketSize, 2));

            // Three color states: below 240 bytes green, from 240 up to FullPacketSize orange, at
            // or above FullPacketSize blinking. The !Blinking test stops a second Blink loop from
            // starting while one runs, and dropping back below the limit sets Blinking false,
            // which ends the loop.
            if (CurrentPacketSize >= 240 && CurrentPacketSize < FullPacketSize)
            {
                Blinking = false;
                Warning = true;
                PacketSize.ForeColor = Color.FromArgb(255, 145, 0);       //Оранжевый
            }
            if (CurrentPacketSize >= FullPacketSize && !Blinking)
            {
                Blinking = true;
                Blink();
            }
            if (CurrentPacketSize < 240)
            {
                Blinking = false;
                Warning = false;
                PacketSize.ForeColor = Color.FromArgb(56, 142, 60);       //Зеленый
            }

            CurrentInterraction.MyTrafficCalculator.PacketSize = CurrentPacketSize;
            CurrentInterraction.MyTrafficCalculator.CalculateTraffic();
        }

        /// <summary>
        /// Runs as an async loop on the UI thread, swapping the label between red and black every
        /// 500 ms while Blinking stays true. The flag is checked after each delay, so once another
        /// branch sets it false the loop exits without one more swap and the color chosen by that
        /// branch remains.
        /// </summary>
        private async void Blink()
        {
            Color color1 = Color.FromArgb(244, 67, 54); //Красный
            Color color2 = Color.FromArgb(0, 0, 0);      //Черный

            while (Blinking)
            {
                PacketSize.ForeColor = PacketSize.ForeColor == color1 ? color2 : color1;
                await Task.Delay(500);
            }
        }

        /// <summary>
        /// The tooltip is set on every mouse entry so it matches the current Blinking state; the
        /// empty string clears the warning once the size is back within limits.
        /// </summary>
        private void PacketSize_MouseEnter(object sender, EventArgs e)
        {
            if (Blinking)
            {
                PacketSizeToolTip.SetToolTip(PacketSize, 
                    "Превышен максимально допустимый размер пакета!\nПожалуйста, отключите неиспользуемые функции!");
            }
            else
            {
                PacketSizeToolTip.SetToolTip(PacketSize, "");
            }
        }

        #region DebugForm 

        private void DebugButton_Click(object sender, EventArgs e)
        {
            StartDebug();
        }

        /// <summary>
        /// Запускает режим DEBUG для скачивания файлов или просмотра счетчиков
        /// </summary>
        public void StartDebug()
        {
            // Debug mode needs a USB or TCP channel, a connected device and no debug window
            // already open; each failed check shows a message and returns.
            if (CurrentInterraction.ChannelType != FortChanneltype.Usb && CurrentInterraction.ChannelType != FortChanneltype.Tcp)
            {
                MessageBox.Show("Для запуска режима отладки устройство должно быть подключено по USB.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                return;
            }

            if (!CurrentInterraction.DeviceConnected)
            {
                MessageBox.Show("Для запуска режима отладки устройство должно быть подключено по USB.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                return;
            }

            if (CurrentInterraction.DebugWindowOpened)
            {
                MessageBox.Show("Отладочный режим уже запущен.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                return;
            }

            try
            {
                // Debug here is GarvaBex.Debug through the using alias, not
                // System.Diagnostics.Debug; the window is shown modelessly, and DebugWindowOpened
                // is set only after Show succeeds, so a failed start leaves the flag unset.
                debug = new Debug();
                debug.Size = new Size(1036, 600);
                debug.Show();
                CurrentInterraction.DebugWindowOpened = true;
            }
            catch (Exception error)
            {
                AddToLog("При запуске дебаг окна в текущем соединении произошла ошибка: " + error.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Compares the enum's integer value with each top-level tab's Id and returns the tab that
        /// matches.
        /// </summary>
        public static FCtabPage GetTabPage(TabPages tabName)
        {
            return MainTabControl.TabPages.Find(x => x.Id == (int)tabName);
        }

        public static FCtabPage GetSubtabPage(TabPages pageName, SubtabPages tabName)
        {
            FCtabPage parentTab = GetTabPage(pageName);
            // The null-conditional operators make the result null, instead of throwing, when the
            // parent tab or its sub-tab control is missing.
            return parentTab?.subTabControl?.TabPages.Find(x => x.Id == (int)tabName);
        }

        /// <summary>
        /// Показывает окно с настройками
        /// </summary>
        private void settingsBtn_Click(object sender, EventArgs e)
        {
            if (CurrentInterraction.ConfiguratorActivity != FCinterractionType.DoingNothing)
            {
                MessageBox.Show("Программа занята, повторите попытку позже.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return;
            }

            // The current port is copied into Config before the modal dialog opens and read back
            // after it closes, so the dialog starts from the on-screen value and any port change
            // made there shows up in nUDportTCP.
            Config.TcpPort = (int)nUDportTCP.Value;
            var settingForm = new Settings();
            settingForm.ShowDialog(this);
            nUDportTCP.Value = Config.TcpPort;
        }

        #region Save Configuration Outside Device

        /// <summary>
        /// Удаляет старый список геозон и заполняет его новым, после чего все комбобоксы обновляются
        /// </summary>
        private void FillGeoListAndAddToAlg()
        {
            // The list is cleared before refilling so geofences removed from the table don't
            // linger; the dictionary built afterwards sets both the geofence count and the items
            // of every algorithm combobox.
            GeofenceHelper.CurrentGeofenceList.Clear();

            //Заполняем список, чтобы иметь информацию об уже имеющихся и заполненных геозон
            GeofenceHelper.FillGeoListFromTable1();

            var newGeofenceDictionary = GeofenceHelper.GetGeofenceDictionary();
            GeofenceHelper.SetGeofenceCount(newGeofenceDictionary.Count);

            var Algoritms = GeofenceHelper.GetAlgorithmixParamsComboboxes();
            //Перебираем каждый комбобокс со значением алгоритма и добавляем в них новый список геозон
            foreach (var algoritm in Algoritms)
            {
                // The back color is saved before the geofence items are replaced and restored
                // after; a non-empty BackupSelectedId is then selected again so the choice made
                // before the refresh survives.
                var oldColor = algoritm.GetBackColor();
                algoritm.RemoveGeofences();
                algoritm.AddGeofences(newGeofenceDictionary);
                algoritm.SetBackColor(oldColor);
                if (algoritm.BackupSelectedId != "") //Возвращаем значение, будто его только что установили
                {
                    algoritm.SetSelectedVal(algoritm.BackupSelectedId);
                }
            }
        }

        /// <summary>
        /// Saves the configuration as a binary .fbin file: after the busy, conflict and packet-size
        /// checks it builds uniqueParams with CreateUniqueParamsDic(false), sizes the progress bar
        /// to its count, enables the cancel button and hands the chosen path to writeBinFileWorker.
        /// </summary>
        private void SaveBinCfg_Click(object sender, EventArgs e)
        {
            if (ShowErrorIfBusy())
            {
                return;
            }

            if (IsAnyConflictExists())
            {
                return;
            }

            if (!CheckPacketSize("в файл невозможна.", "сохранить в файл"))
            {
                return;
            }

            saveFileDialog.Filter = "Fort Bin Configuration|*.fbin";
            saveFileDialog.Title = "Запись конфигурации терминала в бинарный файл";

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // An empty file name or a configuration with no proper tab items ends the save
                // without any message.
                if (saveFileDialog.FileName != string.Empty && MainTabControl.CountProperTabItems != 0)
                {
                    uniqueParams = MainTabControl.CreateUniqueParamsDic(false);
                    if (uniqueParams == null)
                    {
                        MessageBox.Show("Не удалось записать конфигурацию в файл.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        AddToLog("Не удалось записать конфигурацию в файл. Произошла ошибка формирования списка параметров на запись.");
                        return;
                    }

                    // The progress maximum is the parameter count, matching the one report DoWork
                    // makes per written parameter.
                    MainProgressBar.SetMinMaxAndValue(0, uniqueParams.Count, 0);
                    CancelRWButton.BackColor = FortMonitorColor;
                    CancelRWButton.Enabled = true;

                    writeBinFileWorker.RunWorkerAsync(saveFileDialog.FileName);
                }
            }
        }


        /// <summary>
        /// Same binary save as SaveBinCfg_Click plus a password check: when the Common tab has an
        /// AuthCode_Type combobox with a non-zero selection, an AuthCode_Install text shorter than
        /// four characters cancels the save before the file dialog opens.
        /// </summary>
        private void SaveBinConfig_Click(object sender, EventArgs e)
        {
            if (ShowErrorIfBusy())
            {
                return;
            }

            if (IsAnyConflictExists())
            {
                return;
            }

            if (!CheckPacketSize("в файл невозможна.", "сохранить в файл"))
            {
                return;
            }

            FCtabPage tpCommon = GetTabPage(TabPages.Common);
            var pswForAuth = tpCommon?.GetProperTabItems(false).Find(
                                 x => x.VarIdObject.Id == VarId.AuthCode_Type) as FCcomboBox;

            if (pswForAuth != null)
            {
                var pswValue = tpCommon?.GetProperTabItems(false).Find(
                                   x => x.VarIdObject.Id == VarId.AuthCode_Install) as FCtextEdit;
                if (pswForAuth.GetSelectedValue() != 0 && pswValue.GetText().Length < 4)
                {
                    MessageBox.Show("В конфигурации установлена авторизация по паролю, но длина пароля меньше 4 символов. Запись отменена.",
                                    "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return;
                }
            }

            saveFileDialog.Filter = "Fort Bin Configuration|*.fbin";
            saveFileDialog.Title = "Запись конфигурации терминала в бинарный файл";

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                if (saveFileDialog.FileName != string.Empty && MainTabControl.CountProperTabItems != 0)
                {
                    // The flag passed to CreateUniqueParamsDic is true whenever the AuthCode_Type
                    // combobox exists, whatever its selected value.
                    bool ignorePsw = pswForAuth != null;
                    uniqueParams = MainTabControl.CreateUniqueParamsDic(ignorePsw);
                    if (uniqueParams == null)
                    {
                        MessageBox.Show("Не удалось записать конфигурацию в файл.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        AddToLog("Не удалось записать конфигурацию в файл. Произошла ошибка формирования списка параметров на запись.");
                        return;
                    }

                    MainProgressBar.SetMinMaxAndValue(0, uniqueParams.Count, 0);
                    CancelRWButton.BackColor = FortMonitorColor;
                    CancelRWButton.Enabled = true;

                    writeBinFileWorker.RunWorkerAsync(saveFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Записывает в файл двоичную конфигурацию
        /// </summary>
        private void writeBinFileWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The dialog and control access below need the UI thread, so when run on the worker
            // thread the whole body is re-run through Invoke and the worker's own call returns;
            // the same DoWorkEventArgs is passed, so Cancel and Result set there reach the
            // completion handler.
            if (InvokeRequired)
            {
                MethodInvoker method = () =>
                {
                    writeBinFileWorker_DoWork(sender, e);
                };
                Invoke(method);
                return;
            }
            try
            {


                binConfiguration = new List<byte>();

                // File header: byte 0 is the format version (1), byte 1 the hardware version part
                // after the dot and byte 2 the part before it, so "3.14" gives 14 then 3. The
                // defaults 5 and 20 stay when GetHW does not split into exactly two parts; a
                // non-numeric part or one above 255 throws into the outer catch, which cancels the
                // save.
                byte binConfigVersion = 1;
                byte hwVersionBeginning = 5;
                byte hwVersionEnd = 20;

                string[] hwVersion = CurrentInterraction.GetHW().Split('.');
                if (hwVersion.Count() == 2)
                {
                    hwVersionBeginning = Convert.ToByte(hwVersion[0]);
                    hwVersionEnd = Convert.ToByte(hwVersion[1]);
                }

                binConfiguration.Add(binConfigVersion); //[0]
                binConfiguration.Add(hwVersionEnd);   //[1]
                binConfiguration.Add(hwVersionBeginning);    //[2]

                //Проверяем, есть ли в конфигурации пакеты, для которых нужно использовать большой хвост
                var specifyParamsForm = new SpecificDataMaskForm(uniqueParams);
                List<SpecificParam> specificParams = new List<SpecificParam>();

                // When the configuration holds such parameters, the user must confirm them in
                // SpecificDataMaskForm; closing it without OK cancels the save, and the confirmed
                // parameters are later left out of the parameter records.
                if (specifyParamsForm.SpecificParamsExistInConfig)
                {
                    if (specifyParamsForm.ShowDialog(this) == DialogResult.OK)
                    {
                        specificParams = specifyParamsForm.SpecificParams;
                    }
                    else
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                //Байт маски для первого хвоста
                binConfiguration.AddRange(specifyParamsForm.SpecificDataMask.Reverse());

                // These two count bytes are a placeholder: the completion handler overwrites
                // indices 7 and 8 with paramsWritten, which holds only while the reversed mask
                // adds exactly four bytes after the three header bytes. BitConverter uses the
                // machine's byte order, little-endian on x86 and x64.
                var paramsCount = BitConverter.GetBytes(Convert.ToUInt16(uniqueParams.Count));

                binConfiguration.Add(paramsCount[0]);
                binConfiguration.Add(paramsCount[1]);

                // Only the last path segment is stored, splitting on both back and forward
                // slashes, after a one-byte length; a path ending in "\car.fbin" stores 8 followed
                // by the bytes of "car.fbin".
                var fileName = ((string)e.Argument).Split(new string[] { @"\", "/" }, StringSplitOptions.None).Last();
                binConfiguration.Add((byte)fileName.Length);    //Длина имени файла

                binConfiguration.AddRange(Win1251.GetBytes(fileName));

                int index = 0;

                // paramsWritten restarts at zero for this run, and parameters are walked in
                // IdForSort order so the same configuration always yields its records in the same
                // order.
                paramsWritten = 0;
                //Для фиксированной сортировки по Id
                foreach (var keyPair in from sc in uniqueParams orderby sc.Value.IdForSort select sc)
                {
                    // An error in one parameter is logged and the loop continues with the next;
                    // that parameter is not counted in paramsWritten.
                    try
                    {
                        if (keyPair.Value.Id == "70019" ||    //Пароль и ко.. 
                        keyPair.Value.Id == "70020") //пароль на запись появятся в переменных на запись... по этому надо их пропускать
                        {
                            continue;
                        }
                        if (specificParams.FindIndex(x => x.VarId == keyPair.Value.SumValue.Id) != -1)
                        {
                            continue;
                        }

                        // Each record is a two-byte VarId, a two-byte value length and the value
                        // bytes; a three-byte value for id 100 gives 64 00 03 00 followed by those
                        // three bytes on a little-endian machine. Only the two low bytes of the
                        // four-byte int length are written.
                        var varId = BitConverter.GetBytes(Convert.ToUInt16(keyPair.Value.Id));
                        binConfiguration.Add(varId[0]);    //VarId
                        binConfiguration.Add(varId[1]);    //VarId

                        var value = keyPair.Value.SumValue?.GetBytes();
                        var valueLength = BitConverter.GetBytes(value.Count);
                        binConfiguration.Add(valueLength[0]);   //длина значения
                        binConfiguration.Add(valueLength[1]);   //длина значения
                        binConfiguration.AddRange(value);          //значение
                        paramsWritten++;

                        // Progress is reported only for records actually written, so skipped or
                        // failed parameters don't advance the bar.
                        index++;
                        writeBinFileWorker.ReportProgress(index);
                    }
                    catch (Exception error)
                    {
                        AddToLog(string.Format(
                            "При формировании бинарного файла конфигурации в переменной {0} произошла ошибка: {1}",
                            keyPair.Value.Id, error));
                    }
                }

                // The target path travels back as the result so the completion handler knows where
                // to write.
                e.Result = (string)e.Argument;
            }
            catch (Exception error)
            {
                AddToLog(string.Format(
                    "При записи файла с конфигурацией произошла ошибка: {0}", error));
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Writes the file only when DoWork was not cancelled: the header count is patched, a CRC32
        /// of everything so far is appended and the bytes go to the path in e.Result. The progress
        /// bar, cancel button and unsaved-changes flag are reset in every case, including
        /// cancellation.
        /// </summary>
        private void writeBinFileWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //Если это была не отмена операции, то писать в файл
            if (!e.Cancelled)
            {
                // The patch is needed because the header count was taken from uniqueParams before
                // skips and failures; with 120 unique parameters, of which two are the skipped
                // password ids and one fails, the header ends up holding 117.
                var paramBytes = BitConverter.GetBytes(Convert.ToUInt16(paramsWritten));
                binConfiguration[7] = paramBytes[0];      //Записываем еще раз количество параметров, которое было успешно записано
                binConfiguration[8] = paramBytes[1];      //Записываем еще раз количество параметров, которое было успешно записано

                //Сейчас добавляем конечный CRC, для проверки правильности файла
                Crc32 crc32 = new Crc32();
                // The CRC covers the header too, so it must be computed after the count bytes are
                // rewritten; the CRC bytes form the end of the file.
                crc32.ComputeHash(binConfiguration.ToArray());
                binConfiguration.AddRange(BitConverter.GetBytes(crc32.CrcValue));

                File.WriteAllBytes((string)e.Result, binConfiguration.ToArray());
            }

            MainProgressBar.Clear();
            CancelRWButton.BackColor = Color.FromKnownColor(KnownColor.Control);
            CancelRWButton.Enabled = false;

            CurrentInterraction.UnsavedChangesExists = false;
        }
        #endregion

        #region NEWS BUTTON 

        /// <summary>
        /// Opens the news PDF under DocsDirectory after DisableAdobeProtection; the button image
        /// changes to the no-news picture only for a call with a non-null sender while
        /// Config.NewsUnread is set, so a call with a null sender leaves it. Errors show a message
        /// and are logged.
        /// </summary>
        private void NewsButton_Click(object sender, EventArgs e)
        {
            try
            {
                DisableAdobeProtection();
                Process.Start(Path.Combine(DocsDirectory, "Новости TalriVo.pdf"));

                //Только при нажатии на кнопку и при непрочитанных новостях меняем обложку кнопки
                if (sender != null && Config.NewsUnread)
                {
                    NewsButton.BackgroundImage = Properties.Resources.NoNews;
                }
            }

            catch (Exception error)
            {
                string msg = "При попытке открытия новостей произошла ошибка.";
                MessageBox.Show(msg, "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                AddToLog(msg + ": " + error);
                return;
            }
        }

        /// <summary>
        /// Returns HKCU\Software\TalriVo\GarvaBex, creating each missing level; an existing key is
        /// opened read-only through OpenSubKey, while a newly created one comes from CreateSubKey
        /// with write access.
        /// </summary>
        private RegistryKey GetFortConfRegistryKey()
        {
            var software = Registry.CurrentUser.CreateSubKey("Software");
            var fort = software?.OpenSubKey("TalriVo");
            if (fort == null)
            {
                fort = software.CreateSubKey("TalriVo");
            }
            var fortConf = fort?.OpenSubKey("GarvaBex");
            if (fortConf == null)
            {
                fortConf = fort.CreateSubKey("GarvaBex");
            }

            return fortConf;
        }


        /// <summary>
        /// Reads the NewsWasShowed value, treating a missing value as 0; any non-zero value means
        /// the news has been shown.
        /// </summary>
        private bool NewsWasShowedAtLeastOnce()
        {
            RegistryKey garvaBex = GetFortConfRegistryKey();
            var newsWasShowed = (int)garvaBex?.GetValue("NewsWasShowed", 0);
            return newsWasShowed != 0;
        }

        /// <summary>
        /// Creates the same key path with write access and sets NewsWasShowed to 1 as a DWORD,
        /// which NewsWasShowedAtLeastOnce then reads as true.
        /// </summary>
        private void CreateRegistry()
        {
            var software = Registry.CurrentUser.CreateSubKey("Software");
            software.CreateSubKey("TalriVo");
            var fort = software.OpenSubKey("TalriVo", true);
            fort.CreateSubKey("GarvaBex");
            var value = fort.OpenSubKey("GarvaBex", true);
            value.SetValue("NewsWasShowed", 1, RegistryValueKind.DWord);
        }
        #endregion

        #region save configuration on hard drive download
        /// <summary>
        /// Сохраняет конфигурацию в файл с расширением .FRTX
        /// </summary>
        private void SaveConfig_Click(object sender, EventArgs e)
        {
            // Saves the configuration as a .frtx file through writeToFileBackgroundWorker after
            // the same busy, conflict and packet-size checks used by the binary saves.
            if (ShowErrorIfBusy())
            {
                return;
            }

            if (IsAnyConflictExists())
            {
                return;
            }

            if (!CheckPacketSize("в файл невозможна.", "сохранить в файл"))
            {
                return;
            }

            saveFileDialog.Filter = "Fort Configuration|*.frtx";
            saveFileDialog.Title = "Запись конфигурации терминала в файл";

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                if (saveFileDialog.FileName != string.Empty && MainTabControl.CountProperTabItems != 0)
                {
                    uniqueParams = MainTabControl.CreateUniqueParamsDic(false);
                    if (uniqueParams == null)
                    {
                        MessageBox.Show("Не удалось записать конфигурацию в файл.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        AddToLog("Не удалось записать конфигурацию в файл. Произошла ошибка формирования списка параметров на запись.");
                        return;
                    }

                    // Unlike the binary save, the progress maximum here is CountProperTabItems
                    // rather than uniqueParams.Count.
                    MainProgressBar.SetMinMaxAndValue(0, MainTabControl.CountProperTabItems, 0);
                    CancelRWButton.BackColor = FortMonitorColor;
                    CancelRWButton.Enabled = true;

                    writeToFileBackgroundWorker.RunWorkerAsync(saveFileDialog.FileName);
                }
            }
        }
        #endregion

        #region SaveConfig Button
        private void SaveConfigOptions_Opened(object sender, EventArgs e)
        {
        }

        private void SaveConfigOptions_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
        }
        #endregion
    }
}
