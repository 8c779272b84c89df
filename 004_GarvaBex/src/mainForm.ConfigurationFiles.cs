/*
 * Handles the configuration lifecycle of the main form: creating a blank configuration, loading a
 * .frtx XML file into the interface, saving the interface back to XML, and finishing a write to
 * the terminal. Loading happens in two stages. OpenConfigFile first scans the param nodes for the
 * model and software version, checks them against any connected terminal and rebuilds the
 * interface. It then gives the node list to readFromFileBackgroundWorker, whose DoWork converts
 * each value with GetListByteFromString and applies it to matching tab items. Saving walks the CAN
 * components and uniqueParams to build a ParamList document. Flags on CurrentInterraction
 * (ConfiguratorActivity, FormReady, the cancel and unsaved flags) tie these handlers together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using FortProtocols;
using VelteVik;
using System.Text;

namespace GarvaBex
{
    /// <summary>
    /// Главное окно конфигуратора
    /// </summary>
    public partial class mainForm : Form
    {
        #region События
        /// <summary>
        /// Completion handler for the write-to-terminal worker. It offers a restart only when the
        /// write was neither cancelled nor left unfinished. The progress bar, the cancel button and
        /// the activity state are reset in every case.
        /// </summary>
        private void WriteBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Cursor = Cursors.Arrow;
            if (!(CurrentInterraction.WritingWasCanceled)&& !(CurrentInterraction.WriteNotFinished))
            {
                if (MessageBox.Show("Запись конфигурации в терминал завершена успешно. " +
                    "Для применения новых настроек терминал необходимо перезапустить. Перезапустить сейчас?",
                    "Важно!", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    ResetDevice();
                }
            }
            MainProgressBar.Clear();
            CancelRWButton.BackColor = Color.FromKnownColor(KnownColor.Control);
            CancelRWButton.Enabled = false;
            CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
            // Unsaved changes are cleared only after a complete write, because after a cancelled
            // or partial write the interface still differs from the terminal.
            if (!(CurrentInterraction.WritingWasCanceled) && !(CurrentInterraction.WriteNotFinished))
                CurrentInterraction.UnsavedChangesExists = false;
            // SkipReadWarnings is reset after every write, whether it succeeded or not.
            SkipReadWarnings = false;
        }

        /// <summary>
        /// Gate for packet size before a write or save. When Blinking is set, it shows a hard stop
        /// and returns false without checking Warning. When only Warning is set, it asks the user,
        /// with No as the default button, and returns true only on Yes. warning1 finishes the stop
        /// sentence and warning2 is the verb put into the question. It returns true when neither
        /// flag is set.
        /// </summary>
        private bool CheckPacketSize(string warning1, string warning2)
        {
            if (Blinking)
            {
                MessageBox.Show("Превышен максимально допустимый размер пакета! Запись конфигурации " + warning1, "Внимание!");
                return false;
            }
            if (Warning)
            {
                if (MessageBox.Show("Превышен рекомендуемый размер пакета. Вы уверены, что хотите " 
                    + warning2 + " конфигурацию, находящуюся в интерфейсе?", "Внимание!", 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    return false;
                }
            }    
            return true;
        }


        /// <summary>
        /// Обработчик нажатия на кнопку создания файла
        /// </summary>
        private void BtnCreateFile_Click(object sender, EventArgs e)
        {
            // Nothing happens while another operation is running.
            if (ShowErrorIfBusy())
                return;
            try
            {
                // With a terminal connected, two questions are asked. The first confirms that
                // unsaved changes may be lost, and No aborts the whole action. The second decides
                // whether the new configuration is for the connected device. Answering No
                // disconnects the terminal, and the method still goes on to build a new
                // configuration.
                if (CurrentInterraction.DeviceConnected)
                {
                    if (MessageBox.Show("В данный момент к конфигуратору подключен терминал, "
                        + "при создании новой конфигурации все несохраненные в терминал изменения конфигурации будут утеряны. Продолжить?",
                        "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                        return;
                    if (MessageBox.Show("Вы хотите создать новую конфигурацию для подключенного устройства?",
                        "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                    {
                        CurrentInterraction.DisconnectDevice();
                        DisplayButtonsWhenDeviceDisconnected();
                        // For a COM device, the entry is removed from the device list. The
                        // selection handler is detached while DataSource is replaced, so rebinding
                        // does not fire CmBDeviceList_SelectedIndexChanged, and then it is
                        // attached again.
                        if (CurrentInterraction.CurrentDevice.ChanelType == ObvaTro.FortChanneltype.COM)
                        {
                            //Отписка
                            CmBDeviceList.SelectedIndexChanged -= new EventHandler(CmBDeviceList_SelectedIndexChanged);
                            visibleDevicesList.Remove(CurrentInterraction.CurrentDevice);
                            CmBDeviceList.DataSource = visibleDevicesList.DevicesIMEIs;
                            CmBDeviceList.SelectedIndexChanged += new EventHandler(CmBDeviceList_SelectedIndexChanged);
                            CmBDeviceList.Text = string.Empty;
                        }
                    }
                }
                // Geofences from the previous configuration are dropped, so they do not carry over
                // into the new one.
                GeofenceHelper.CurrentGeofenceList.Clear();
                // oldVersion collects the Version value shown in the interface. It takes the fixed
                // software version picked for "09.30" models offline, or the connected terminal's
                // software version.
                VarIdClass oldVersion = new VarIdClass(VarId.Version);
                if (CurrentInterraction.DeviceConnected)
                {
                    // Connected path: the interface is cleared and the file model is copied from
                    // the tracker, so that file and terminal models match before writing is
                    // enabled.
                    ClearInterface();
                    SetDefaultValuesIfUveos();
                    CurrentInterraction.HardWareVersion.FileHWFull = CurrentInterraction.HardWareVersion.TrackerHWFull;
                    BtnWriteToDevice.Enabled = true;
                }
                else
                {
                    // FormReady stays false while the offline configuration is built and is set to
                    // true at the end of the try block.
                    CurrentInterraction.FormReady = false;
                    FormAskHWversion askHWversion = new FormAskHWversion(SupportedHWversions,
                        "Пожалуйста, выберите из списка модель устройства, " + Environment.NewLine
                            + "для которой необходимо создать конфигурацию.");
                    string w = "";
                    if (askHWversion.ShowDialog() == DialogResult.OK)
                    {
                        // The chosen entry may carry an "asn" suffix. The stored model has it
                        // removed, while w keeps it to choose the EGMT type. For example,
                        // "09.30asn" gives FileHWFull "09.30" and takes the ASN branch.
                        w = askHWversion.GetUserHWversion();
                        CurrentInterraction.HardWareVersion.FileHWFull = w.Replace("asn", "");
                    }
                    else
                        return;
                    // Guards against a dialog that returned OK without any model being chosen.
                    if (CurrentInterraction.HardWareVersion.FileHWEmpty)
                        return; //дополнительная проверка на случай, если кнопка была отжата без вызова события
                    // Models containing "09.30" get a fixed software version string per EGMT type,
                    // and that string is also written into oldVersion.
                    if (CurrentInterraction.HardWareVersion.FileHWFull.Contains("09.30"))
                    {
                        if (w.Contains("asn"))
                        {
                                CurrentInterraction.SoftWareVersion = new SWVersion("1.62 ERA REL");
                                CurrentInterraction.EGMTType = EGMTType.ASN;
                        }
                        else
                        {
                                CurrentInterraction.SoftWareVersion = new SWVersion("1.67 ERA REL");
                                CurrentInterraction.EGMTType = EGMTType.UVEOS;
                        }
                        oldVersion.SetStringData(CurrentInterraction.SoftWareVersion.fullString);
                    }
                    else
                    {
                        // For "09.50" models, the EGMT type comes from the suffix and the
                        // limited-monitoring flag is cleared. Every model except "09.30" then
                        // takes DefaultSWver with commas turned into dots; a null fullString
                        // becomes an empty version string.
                        if (CurrentInterraction.HardWareVersion.FileHWFull.Contains("09.50"))
                        {
                            if (w.Contains("asn"))
                            {
                                    CurrentInterraction.EGMTType = EGMTType.ASN;
                            }
                            else
                            {
                                    CurrentInterraction.EGMTType = EGMTType.UVEOS;
                            }
                            CurrentInterraction.IsLimitedMonitoringFirmware = false;
                        }
                        // Используем версию из настроек
                        CurrentInterraction.SoftWareVersion = new SWVersion((DefaultSWver.fullString ?? "").Replace(',', '.'));
                    }


                    HideCANScanner();
                }
                // The model is stored in Win-1251 encoding and pushed into the tab control only
                // after the interface for it exists.
                VarIdClass v = new VarIdClass(VarId.HardwareVersion);
                v.SetWin1251StringData(CurrentInterraction.HardWareVersion.FileHWFull);
                // The activity is set to CreateConfiguration while building, so the window
                // headline reflects the current operation.
                CurrentInterraction.ConfiguratorActivity = FCinterractionType.CreateConfiguration;
                Text = CurrentInterraction.GetMainFormHeadline();
                // Offline, FillInterface builds the controls for the chosen model, and the packet
                // limits are derived from GetHWver. Connected, the existing interface is kept and
                // only the acceleration units are reapplied, unless Units is None.
                if (!(CurrentInterraction.DeviceConnected)) 
                {
                    FillInterface();
                    string hw = GetHWver();
                    SetMaxPacketSize(hw);
                    SetInitialPacketSizeForDefaultConfig(hw);
                }
                else if (Units != AccUnits.None)
                {
                    AccelerationUnits.SetAccUnits(new AccelerationUnits(Units), false);
                }
                // The model value is applied first. oldVersion is then filled from the terminal
                // when connected, and it is pushed only for "09.30" models.
                MainTabControl.SetValue(v, true);
                if (CurrentInterraction.DeviceConnected)
                {
                    oldVersion.SetStringData(CurrentInterraction.SoftWareVersion.fullString);
                }
                if (CurrentInterraction.HardWareVersion.FileHWFull.Contains("09.30"))
                {
                    MainTabControl.SetValue(oldVersion, true);
                }
                // The binary-configuration save option is shown only for terminals in the Fort 114
                // family.
                if (CurrentInterraction.IsFort114Terminal() || CurrentInterraction.IsFort114sTerminal() || CurrentInterraction.IsFort114mTerminal() || CurrentInterraction.IsFort114plusTerminal())
                {
                    SaveBinConfig.Visible = true;
                }
                else
                {
                    SaveBinConfig.Visible = false;
                }
                // Called again here because on the offline path the CAN subtab exists only after
                // FillInterface, so only this call can find its combobox.
                SetDefaultValuesIfUveos();

                // A freshly created configuration counts as having no unsaved changes, and the
                // form returns to idle and ready.
                CurrentInterraction.UnsavedChangesExists = false;
                CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
                CurrentInterraction.FormReady = true;
            }
            catch (Exception ex)
            {
                // Any failure is only logged; no message box is shown.
                AddToLog("При создании произвольной конфигурации произошла ошибка: " + ex.ToString());
            }
        }

        /// <summary>
        /// For UVEOS terminals, the CAN interface mode combobox on the InOuts/CAN subtab is set to
        /// "1" and marked with NotReadedColor. The null-conditional operators make this do nothing
        /// when the subtab or the item is absent.
        /// </summary>
        private void SetDefaultValuesIfUveos()
        {
            if(CurrentInterraction.IsUveosTerminal)
            {
                FCcomboBox combobox = (FCcomboBox)(GetSubtabPage(TabPages.InOuts, SubtabPages.CAN)?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.DeviceModeCANInterface));
                combobox?.SetSelectedVal("1");
                combobox?.SetBackColor(FCtabItem.NotReadedColor);
            }
        }

        /// <summary>
        /// Обработчик нажатия на кнопку чтения из файла
        /// </summary>
        private void ReadParamsFromFileBn_Click(object sender, EventArgs e)
        {
            // Same busy check as for creation. If a terminal is connected, declining the loss of
            // unsaved changes aborts the action.
            if (ShowErrorIfBusy())
                return;
            try
            {
                if (CurrentInterraction.DeviceConnected)
                {
                    if (MessageBox.Show("В данный момент к конфигуратору подключен терминал, "
                        + "при открытии файла все несохраненные в терминал изменения конфигурации будут утеряны. Продолжить?",
                        "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                        return;
                }
                    // Only .frtx files are offered. A cancelled dialog or an empty file name ends
                    // the handler.
                    openConfigFileDialog.Filter = "Fort Configuration|*.frtx";
                openConfigFileDialog.Title = "Выбор файла с конфигурацией терминала";
                //Если пользователь не выбрал файл - ничего не делаем
                if (openConfigFileDialog.ShowDialog() != DialogResult.OK
                    || openConfigFileDialog.FileName == String.Empty)
                    return;
            }
            catch (Exception ex)
            {
                // Errors while choosing the file are logged and stop the load. OpenConfigFile is
                // called outside this try with the chosen name.
                AddToLog("Ошибка! При выборе файла конфигурации произошла ошибка: " + ex.ToString());
                return;
            }
            OpenConfigFile(openConfigFileDialog.FileName);
        }

        /// <summary>
        /// Открывает файл конфигурации: по кнопке чтения из файла или переданный в командной строке
        /// </summary>
        private void OpenConfigFile(string fileName)
        {
            // First stage of loading: the whole document is parsed here only to find the model and
            // version and to validate them. Applying every value is left to the background worker.
            try
            {
                //Загружаем выбранный файл
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while the file is
                // loaded.
                doc.XmlResolver = null;
                doc.Load(fileName);
                XmlNodeList readedVars = doc.GetElementsByTagName("param");
                // The model is cleared first, so a file without a HardwareVersion param leads to
                // the model prompt below.
                CurrentInterraction.HardWareVersion.FileHWFull = string.Empty;
                bool versionFound = false;
                bool HwVerFound = false;
                SWVersion temporarySW = new SWVersion();
                // Scans the param nodes. HardwareVersion sets the file model. A non-empty Version
                // is parsed, and it becomes the current software version only when no terminal is
                // connected. The scan stops at the first other param once both have been seen. A
                // node without an Id or Value attribute throws, and the outer catch handles it.
                foreach (XmlNode varIdNode in readedVars)
                {
                    VarIdClass varId = new VarIdClass(varIdNode.Attributes["Id"].Value);
                    if (varId.Id == VarId.HardwareVersion)
                    {
                        CurrentInterraction.HardWareVersion.FileHWFull = varIdNode.Attributes["Value"].Value;
                        HwVerFound = true;
                    }
                    else if (varId.Id == VarId.Version)
                    {
                        if (!String.IsNullOrEmpty(varIdNode.Attributes["Value"].Value))
                        {
                            versionFound = true;
                            temporarySW = new SWVersion(varIdNode.Attributes["Value"].Value);
                            if (!(CurrentInterraction.DeviceConnected))
                                CurrentInterraction.SoftWareVersion = temporarySW;
                        }
                    }
                    else if (HwVerFound && versionFound)
                        break;
                }

                // With an Era-Glonass terminal connected and both values found, IsUveos is
                // evaluated for the file's model number and version. The file is refused if the
                // result differs from the connected terminal's UVEOS flag.
                if (HwVerFound && versionFound && CurrentInterraction.IsEraGlonassTerminalConnected &&
                    CurrentInterraction.IsUveosTerminal != CurrentInterraction.IsUveos(CurrentInterraction.HardWareVersion.FileHWNumber, temporarySW.fullString))
                {
                    MessageBox.Show("Выбранная Вами конфигурация не подходит для подключенного терминала!" +
                        Environment.NewLine + "Убедитесь, что был выбран правильный файл.", "Внимание!", MessageBoxButtons.OK, 
                        MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    return;
                }

                // Offline, a file without a version falls back to DefaultSWver with commas turned
                // into dots.
                if (!versionFound && !CurrentInterraction.DeviceConnected)
                    CurrentInterraction.SoftWareVersion = new SWVersion((DefaultSWver.fullString ?? "").Replace(',', '.'));

                // Если модель не указана - сбрасываем принудительно
                if (CurrentInterraction.HardWareVersion.FileHWEmpty)
                {
                    FormAskHWversion askHWversion = new FormAskHWversion(SupportedHWversions,
                        "В файле с конфигурацией терминала не указана модель устройства." + Environment.NewLine
                            + "Пожалуйста, выберите в из списка модель устройства, для которой" + Environment.NewLine
                            + "предназначена данная конфигурация.");

                    if (askHWversion.ShowDialog() == DialogResult.OK)
                        CurrentInterraction.HardWareVersion.FileHWFull = askHWversion.GetUserHWversion();

                    if (CurrentInterraction.HardWareVersion.FileHWEmpty)
                    {
                        MessageBox.Show("Не было указано, для какого устройства необходим просмотр конфигурации. Конфигурация не будет открыта."
                            , "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                        return;
                    }

                    VarIdClass v = new VarIdClass(VarId.HardwareVersion);
                    v.SetWin1251StringData(CurrentInterraction.HardWareVersion.FileHWFull);
                    MainTabControl.SetValue(v, true);
                }

                // With a connected terminal of a different model, an ordinary terminal may
                // continue: the file model is overwritten with the tracker's, so the interface
                // follows the terminal. An Era-Glonass terminal refuses the file outright.
                if (CurrentInterraction.DeviceConnected && CurrentInterraction.HardWareVersion.TrackerHWNumber != CurrentInterraction.HardWareVersion.FileHWNumber)
                {
                    if (!CurrentInterraction.IsEraGlonassTerminalConnected)
                    {
                        if (MessageBox.Show("Модель подключенного терминала не совпадает с моделью, указанной в файле / выбранной для файла. " +
                        "Интерфейс будет отображен в соответствии с моделью подключенного терминала. Продолжить?",
                            "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1) == DialogResult.No)
                            return;

                        CurrentInterraction.HardWareVersion.FileHWFull = CurrentInterraction.HardWareVersion.TrackerHWFull;
                    }
                    else
                    {
                        MessageBox.Show("Выбранная Вами конфигурация не подходит для подключенного терминала!" +
                        Environment.NewLine + "Убедитесь, что был выбран правильный файл.", 
                            "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                        return;
                    }
                }

                //Запускаем чтение конфигурации в отдельном потоке
                if ((!readFromFileBackgroundWorker.IsBusy))
                {
                    // The interface is rebuilt from scratch for the file model, and the model
                    // value is stored with "asn" removed.
                    CurrentInterraction.ConfiguratorActivity = FCinterractionType.ReadFromFile;
                    Text = CurrentInterraction.GetMainFormHeadline();
                    HideCANScanner();
                    ClearInterface();
                    FillInterface();
                    VarIdClass v = new VarIdClass(VarId.HardwareVersion);
                    v.SetWin1251StringData(CurrentInterraction.HardWareVersion.FileHWFull.Replace("asn",""));
                    MainTabControl.SetValue(v, true);

                    string hw = GetHWver();
                    SetMaxPacketSize(hw);
                    SetInitialPacketSizeForDefaultConfig(hw);
                    // The progress range is the number of param nodes plus
                    // CountUserControlsItemsForRead. For example, 200 params and 10 items give
                    // 0..210. Only params that reach the end of the DoWork loop report progress.
                    int count = MainTabControl.CountUserControlsItemsForRead;
                    MainProgressBar.SetMinMaxAndValue(0, readedVars.Count + count, 0);
                    CancelRWButton.BackColor = FortMonitorColor;
                    CancelRWButton.Enabled = true;
                    // The XmlNodeList gathered above is the worker's argument, and DoWork reads it
                    // back from e.Argument.
                    readFromFileBackgroundWorker.RunWorkerAsync(readedVars);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the file name and shown to the user, and the tracker
                // model is logged for context.
                AddToLog("Ошибка! При попытке загрузки файла " + fileName + " произошла ошибка: " + ex.ToString());
                MessageBox.Show("При попытке загрузки файла " + fileName + " произошла ошибка."
                    , "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                AddToLog("CurrentInterraction.HWVersion = " + CurrentInterraction.HardWareVersion.TrackerHWFull);
            }
        }

        /// <summary>
        /// Событие BackgroundWorker для выполнения чтения каждой записи из файла на отдельном потоке
        /// </summary>
        private void readFromFileBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            //Обеспечиваем доступ всем потокам к Конфигуратору
            if (InvokeRequired)
            {
                // When called on the worker thread, DoWork re-invokes itself on the UI thread and
                // returns. The whole loop then runs on the UI thread, and the worker thread waits
                // inside Invoke until it finishes.
                MethodInvoker del = new MethodInvoker(delegate { readFromFileBackgroundWorker_DoWork(sender, e); });
                Invoke(del);
                return;
            }

            //Загружаем список всех попавшихся записей

            List<FCtabItem> listOfVars = MainTabControl.GetProperTabsList();
            // The Servers and GSM subtab pages hold the comboboxes synced below. Either may be
            // null.
            FCtabPage pageServ = GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Servers);
            FCtabPage GSM = GetSubtabPage(TabPages.Networks, SubtabPages.GSM);
            // With no tab items there is nothing to fill, so the form is set to idle and the read
            // ends.
            if (listOfVars == null)
            {
                CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
                return;
            }

            XmlNodeList readedVars = (XmlNodeList)e.Argument;
            int count = 0;
            // builder collects the numeric ids of skipped params as "id, " pairs for the warning
            // at the end.
            StringBuilder builder = new StringBuilder();
            // config keeps the bytes of the last CanCfg param, and Filters gets one CANFilter per
            // filter param. Both are handed to the TerminalCAN components after the loop.
            List<byte> config = new List<byte>();
            List<object> Filters = new List<object>();
            foreach (XmlNode node in readedVars)
            {
                string ID = node.Attributes["Id"].Value;
                VarIdClass varId = new VarIdClass(ID);
                string message = node.Attributes["Value"].Value;
                string type = node.Attributes["Type"].Value;
                try
                {
                    //проверяем, не была ли нажата кнопка отмены
                    if (readFromFileBackgroundWorker.CancellationPending)
                    {
                        MessageBox.Show("Операция чтения переменных из файла была прервана", "Важно!", 
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        CancelRWButton.BackColor = Color.FromKnownColor(KnownColor.Control);
                        CancelRWButton.Enabled = false;
                        CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
                        return;
                    }

                    // CanCfg is kept aside when CAN filters are supported. Otherwise its id is
                    // listed as unknown. Both paths skip the progress report.
                    if (varId.Id == VarId.CanCfg)
                    {
                        if (!(CurrentInterraction.CANFiltersSupported))
                        {
                            builder.Append(varId.IdNum);
                            builder.Append(", ");
                            continue;
                        }
                        config = GetListByteFromString(message, type, varId);
                        //Фильтров тоже есть, сначала обработаем конфигурацию
                        CANConfig conf = new CANConfig(config);
                        continue;
                    }

                    // Any id in the inclusive range CANFilter1..CANFilter256 is a CAN filter. It
                    // is parsed into Filters or listed as unknown, like CanCfg.
                    if(varId.IdNum >= (int)VarId.CANFilter1 && varId.IdNum <= (int)VarId.CANFilter256 )
                    {
                        if (!(CurrentInterraction.CANFiltersSupported))
                        {
                            builder.Append(varId.IdNum);
                            builder.Append(", ");
                            continue;
                        }
                        List<byte> idList = GetListByteFromString(message, type, varId);
                        Filters.Add(new CANFilter(idList));
                        continue;

                    }


                    // Params with no matching tab item are listed as unknown and not converted.
                    if (!(FindParam(listOfVars, varId.Id)))
                    {
                        builder.Append(varId.IdNum);
                        builder.Append(", ");
                        continue;
                    }
                    List<byte> hexValue = GetListByteFromString(message, type, varId);
                    // Every tab item with this id gets the value. Version is skipped while a
                    // terminal is connected, so the interface keeps the terminal's real version.
                    for (int i = 0; i < listOfVars.Count; i++)
                    {
                        if (listOfVars[i].VarIdObject.Id == varId.Id
                            && !(CurrentInterraction.DeviceConnected && varId.Id == VarId.Version))
                        {
                            listOfVars[i].SetValue(hexValue, ID);
                            // Some ids need dependent comboboxes synced after the value is set. A
                            // continue inside this switch moves on to the next tab item of the for
                            // loop, not to the next XML node.
                            switch (listOfVars[i].VarIdObject.Id)
                            {
                                #region server
                                // A server value updates the matching server selection combobox
                                // through SetServer.
                                case VarId.Pretendent1:
                                    {
                                        FCcomboBox serv = (FCcomboBox)pageServ?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.Pretendent1_Serv);
                                        if(serv is null)
                                        {
                                            continue;
                                        }
                                        serv.SetServer(VarId.Pretendent1_Serv);
                                    }
                                    break;
                                // A protocol value updates the protocol combobox, but only one
                                // whose panel is shown.
                                case VarId.Pretendent1_Protocol:
                                    {
                                        FCcomboBox serv = (FCcomboBox)pageServ?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.Pretendent1_ProtocolCB && x.ShowPanel);
                                        if (serv is null)
                                        {
                                            continue;
                                        }
                                        serv.SetProtocolCombobox(VarId.Pretendent1_ProtocolCB);
                                    }
                                    break;
                                case VarId.Pretendent2:
                                    {
                                        FCcomboBox serv = (FCcomboBox)pageServ?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.Pretendent2_Serv);
                                        if (serv is null)
                                        {
                                            continue;
                                        }
                                        serv.SetServer(VarId.Pretendent2_Serv);
                                    }

                                    break;

                                #endregion

                                case VarId.TermDioConfig:
                                    listOfVars[i].SetValue(hexValue, ID);
                                    break;

                                #region APN
                                //отдельная обработка APN для AT
                                case VarId.ATAPN1:
                                    {
                                        // Each AT APN value selects the matching entry in its
                                        // visible APN combobox on the GSM page.
                                        FCcomboBox apn = (FCcomboBox)(GSM?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.ATAPN1_CB && x.ShowPanel));
                                        apn.SetApn(VarId.ATAPN1_CB);
                                    }
                                    break;
                                case VarId.ATAPN2:
                                {
                                    FCcomboBox apn = (FCcomboBox)(GSM?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.ATAPN2_CB && x.ShowPanel));
                                    apn.SetApn(VarId.ATAPN2_CB);
                                }
                                    break;
                                case VarId.ATAPN3:
                                {
                                    FCcomboBox apn = (FCcomboBox)(GSM?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.ATAPN3_CB && x.ShowPanel));
                                    apn.SetApn(VarId.ATAPN3_CB);
                                }
                                    break;
                                case VarId.ATAPN4:
                                    {
                                        FCcomboBox apn = (FCcomboBox)(GSM?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.ATAPN4_CB && x.ShowPanel));
                                        apn.SetApn(VarId.ATAPN4_CB);
                                    }
                                    break;
                                #endregion


                                #region GEOZONE_READING
                                case VarId.OnToReport:
                                    // GeofenceHelper.LastGeoVarId names the variable that closes
                                    // the geofence data. Only when the current id equals it is the
                                    // zone list built and added, once all zone params have been
                                    // applied.
                                    if (GeofenceHelper.LastGeoVarId != VarId.OnToReport)
                                        continue;
                                    //это последняя геозона
                                    FillGeoListAndAddToAlg();
                                    break;
                                case VarId.OutFromReport:
                                    if (GeofenceHelper.LastGeoVarId != VarId.OutFromReport)
                                        continue;
                                    FillGeoListAndAddToAlg();
                                    break;
                                #endregion
                                default:
                                    break;
                            }
                        }
                    }

                    // count is the number of params fully applied, and each one adds a step to the
                    // progress bar.
                    count++;
                    readFromFileBackgroundWorker.ReportProgress(count);
                }
                catch (Exception ex)
                {
                    // A bad param is logged with its id, and the loop goes on with the next node.
                    AddToLog("Ошибка! При чтении переменной терминала id = " + ID + " из файла произошла ошибка: " + ex.ToString());
                }
            }

            // The CAN configuration and filters are filled only after all nodes are read, so each
            // TerminalCAN component receives the whole filter list at once.
            foreach (FCcomponent component in MainTabControl.GetComponentsList())
            {
                if (component.ComponentType == ComponentType.TerminalCAN)
                {
                    if (CurrentInterraction.CANFiltersSupported)
                    {
                        component.FillConfig(config);
                        component.FillList(Filters);
                    }
                }

            }

            // With a terminal connected, the model shown is the file model, which OpenConfigFile
            // set to the tracker's model if they differed. This replaces whatever value the file's
            // HardwareVersion param set.
            if (CurrentInterraction.DeviceConnected) //Здесь перепишем реальную версию FortMonitor'а вместо той, что в файле
            {
                VarIdClass v = new VarIdClass(VarId.HardwareVersion);
                v.SetWin1251StringData(CurrentInterraction.HardWareVersion.FileHWFull);
                MainTabControl.SetValue(v, true);
            }

            // The warning appears only if at least one param was skipped.
            if (builder.Length < 1)
                return;
            MessageBox.Show(this, String.Format("В конфигураторе не были найдены параметры: {0} возможно, файл конфигурации от предыдущего поколения ",
                builder) + "конфигуратора или версия конфигуратора устарела.", "Внимание", 
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Converts a param's text value into the bytes of varId according to its type code. "s" is
        /// a string (Win-1251 for ATWhiteList). "w" is 16-bit, except FrameId1..4, which are
        /// 32-bit. "l" is 32-bit. "f" is a double after separator normalisation. "b" is a byte
        /// array from text. An empty message or an unknown type leaves varId unset, and its current
        /// bytes are returned. Conversion errors, such as "70000" for a 16-bit value, throw to the
        /// caller.
        /// </summary>
        public static List<byte> GetListByteFromString(string message, string type, VarIdClass varId)
        {
            if (!String.IsNullOrEmpty(message))
                switch (type)
                {
                    case "s":
                        if (varId.Id == VarId.ATWhiteList)
                            varId.SetWin1251StringData(message);
                        else
                        varId.SetStringData(message);
                        break;
                    case "w":
                        if (varId.Id == VarId.FrameId1
                            || varId.Id == VarId.FrameId2
                            || varId.Id == VarId.FrameId3
                            || varId.Id == VarId.FrameId4)
                            varId.SetUIntData(Convert.ToUInt32(message));
                        else
                            varId.SetUShortData(Convert.ToUInt16(message));
                        break;
                    case "l":
                        varId.SetUIntData(Convert.ToUInt32(message));
                        break;
                    case "f":
                        message = CulturalTransform.ReplaceSeparator(message);
                        varId.SetDoubleData(Convert.ToDouble(message));
                        break;
                    case "b":
                        varId.SetByteArrayDataFromText(message);
                        break;
                }
            return varId.GetBytes();
        }

        /// <summary>
        /// Linear search that returns true at the first tab item with the given id, and false for
        /// an empty list.
        /// </summary>
        bool FindParam(List<FCtabItem> listOfVars, VarId id)
        {
            bool result = false;
            for (int i = 0; i < listOfVars.Count; i++)
                if (listOfVars[i].VarIdObject.Id == id)
                {
                    result = true;
                    return result;
                }

            return result;
        }

        /// <summary>
        /// Событие, отображающее информацию о ходе выполнения чтения
        /// </summary>
        private void readFromFileBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Each report adds one step to the bar. The reported count itself is not used.
            MainProgressBar.Increment();
        }

        /// <summary>
        /// Событие заканчивающее работу фонового потока чтения
        /// </summary>
        private void readFromFileBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Branches on the ReadingFromFileWasCanceled flag, not on e.Cancelled. A cancelled
            // read only resets the flag for the next read.
            MainProgressBar.Clear();
            CancelRWButton.BackColor = Color.FromKnownColor(KnownColor.Control);
            CancelRWButton.Enabled = false;
            if (!CurrentInterraction.ReadingFromFileWasCanceled)
            {
                // After a successful read, dependencies are updated and conflict checks run before
                // the success message. Writing to the terminal is enabled only when one is
                // connected.
                CurrentInterraction.ConfigurationFromFileWasLoaded = true;
                MainTabControl.UpdateDependences();
                FindConflict();
                FindCanConflict();
                IsAnyConflictExists();
                MessageBox.Show("Чтение конфигурации из файла прошло успешно.", "Важно!", 
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                if (CurrentInterraction.DeviceConnected)
                {
                    BtnWriteToDevice.Enabled = true;
                }
            }
            else
                CurrentInterraction.ReadingFromFileWasCanceled = false;
            // Both outcomes return the form to idle and ready.
            CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
            CurrentInterraction.FormReady = true;
        }

        private void WriteParamsFromFileBn_Click(object sender, EventArgs e)
        {
            // Opens the save-options menu just below the write-to-file button.
            SaveConfigOptions.Show(BtnWriteToFile, new Point(-3, BtnWriteToFile.Height));
        }

        /// <summary>
        /// Builds a ParamList document. CAN components write their own nodes first (only when
        /// filters are supported), then every entry of uniqueParams follows. The file is saved only
        /// after all params are added.
        /// </summary>
        private void writeToFileBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            //Сначала создаем XML-документ с нужным форматом информации
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlNode rootNode = doc.CreateElement("ParamList");
                doc.AppendChild(rootNode);


                foreach (FCcomponent component in MainTabControl.GetComponentsList())
                {
                    if (writeToFileBackgroundWorker.CancellationPending)
                    {
                        CancelRWButton.BackColor = Color.FromKnownColor(KnownColor.Control);
                        CancelRWButton.Enabled = false;
                        CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
                        return;
                    }

                    if (component.ComponentType == ComponentType.TerminalCAN)
                    {
                        if (CurrentInterraction.CANFiltersSupported)
                            component.WriteAllToFile(writeToFileBackgroundWorker, doc);
                    }

                }
                // A write that the CAN components flagged as cancelled ends here without saving
                // the file.
                if (CurrentInterraction.WritingToFileWasCanceled)
                    return;
                int count = 0;
                // Sorting by IdForSort gives the saved params a fixed order.
                foreach (KeyValuePair<string, UniqueParam> item in (from sc in uniqueParams orderby sc.Value.IdForSort select sc))
                {
                    try
                    {
                        // Server and protocol combobox entries are never written to the file.
                        if (item.Value.SumValue.Id == VarId.FistServer || item.Value.SumValue.Id == VarId.SecondServer || item.Value.SumValue.Id == VarId.Pretendent1_ProtocolCB)
                            continue;

                        // For UVEOS terminals outside internal builds, the CAN device mode params
                        // are left out of the file.
                        if(CurrentInterraction.IsUveosTerminal && !InternalBuild)
                        {
                            if (item.Value.SumValue.Id == VarId.DeviceModeCANInterface || item.Value.SumValue.Id == VarId.DeviceModeCAN)
                            {
                                continue;
                            }
                        }

                        // Each param carries Id, Name, Type, Length and Value. Id, Type and Value
                        // are the attributes OpenConfigFile and the read worker consume. Length is
                        // left empty when it is not positive.
                        XmlNode node = doc.CreateElement("param");
                        XmlNode id = node.Attributes.Append(doc.CreateAttribute("Id"));
                        XmlNode name = node.Attributes.Append(doc.CreateAttribute("Name"));
                        XmlAttribute type = node.Attributes.Append(doc.CreateAttribute("Type"));
                        XmlNode length = node.Attributes.Append(doc.CreateAttribute("Length"));
                        XmlNode value = node.Attributes.Append(doc.CreateAttribute("Value"));
                        id.InnerText = item.Value.Id;
                        name.InnerText = item.Value.Name;
                        type.InnerText = item.Value.Type;
                        if (item.Value.Length > 0)
                            length.InnerText = item.Value.Length.ToString();
                        else
                            //для просмотра конфигурации устройства
                            length.InnerText = "";
                        if (item.Value.SumValue != null)
                        {
                            // FrameIds and the sampling params are written as plain unsigned
                            // numbers, so reading them back with a "w" or "l" type converts them
                            // again. Two params are written as hex, the model and whitelist as
                            // Win-1251 text, and everything else in its text view.
                            switch (item.Value.SumValue.Id)
                            {
                                case VarId.FrameId1:
                                case VarId.FrameId2:
                                case VarId.FrameId3:
                                case VarId.FrameId4:
                                case VarId.NT_MAIN_TIMEOUT:      // the ASN period the window holds whole (32 bits), a word on the terminal
                                case VarId.SPEED_MAX_SAMPLING:
                                case VarId.ACCEL_SAMPLING:
                                case VarId.ACCEL_TRANSMIT:
                                    value.InnerText = GetStringFromListByte(item.Value.SumValue.GetBytes());
                                    break;
                                case VarId.MoreReducedParams:
                                    value.InnerText = GetStringFromHex(item.Value.SumValue.GetBytes());
                                    break;
                                case VarId.TermDioState:
                                    value.InnerText = GetStringFromHex(item.Value.SumValue.GetBytes());
                                    break;
                                case VarId.HardwareVersion:
                                case VarId.ATWhiteList:
                                    value.InnerText = item.Value.SumValue.GetWin1251StringData();
                                    break;
                                default:
                                    value.InnerText = item.Value.SumValue.GetTextViewOfData();
                                    break;
                            }
                            doc.DocumentElement.AppendChild(node);
                        }

                        doc.DocumentElement.AppendChild(node);
                        count++;
                        // One progress step per written param. A failing param is logged and left
                        // out.
                        writeToFileBackgroundWorker.ReportProgress(count);
                    }
                    catch (Exception ex)
                    {
                        AddToLog(String.Format("При формировании файла конфигурации в переменной {0} произошла ошибка: {1}", item.Value.Id, ex));
                    }
                }

                // The target path is the worker argument. Any exception before Save is logged, and
                // no file is written.
                string fileName = (string)e.Argument;
                doc.Save(fileName);
            }
            catch (Exception ex)
            {
                AddToLog("При записи файла с конфигурацией произошла ошибка: " + ex.ToString());
            }
        }

        /// <summary>
        /// Reads the first four bytes as UInt32, or else the first two as UInt16, using
        /// BitConverter's machine byte order; extra bytes are ignored. For example, bytes 0x10,0x27
        /// give "10000" on a little-endian machine. Fewer than two bytes give an empty string.
        /// </summary>
        string GetStringFromListByte(List<byte> sumVal)
        {
            if (sumVal.Count >= 4)
                return BitConverter.ToUInt32(sumVal.ToArray(), 0).ToString();
            else if (sumVal.Count >= 2)
                return BitConverter.ToUInt16(sumVal.ToArray(), 0).ToString();
            else return String.Empty;
        }

        #endregion
    }
}
