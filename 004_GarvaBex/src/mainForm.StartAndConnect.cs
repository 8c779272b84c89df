using GarvaBex.Properties;
using FortProtocols;
using ObvaTro;
using VelteVik;
using HtmlAgilityPack;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace GarvaBex
{
    public partial class mainForm : Form
    {
        public static string GetConfiguratorVersion()
        {
            try
            {
                String[] splittedVersion = Application.ProductVersion.Split('.');
                return "Contoso Configurator " + splittedVersion[0] + "." + splittedVersion[1] + "." + splittedVersion[2];
            }
            catch (Exception exc)
            {
                AddToLog("При получении информации о версии сборки произошла ошибка: " + exc.ToString());
                return "Contoso Configurator";
            }
        }

        private void mainForm_Load(object sender, EventArgs e)
        {
            Config.Load(ConfigFilePath);

            nUDportTCP.Value = Config.TcpPort;
            EnableCache = Config.EnableMapCache;
            ShowTooltips = Config.ShowTooltips;
            Units = Config.Units;
            MapProvider = Config.MapProvider;

            this.SetLanguageForInterface();

            itemsPanel.HorizontalScroll.Enabled = false;
            itemsPanel.HorizontalScroll.Visible = false;

            FillCanMaskTags();

            if (!startsWithConfig)
            {
                this.timerForFillingInterface.Start();
            }
            else
            {
                FillInterface();
                OpenConfigFile(configFileFromArgs);
            }

        }

        private async void timer1_Tick(object sender, EventArgs e)
        {
            this.timerForFillingInterface.Stop();
            FillInterface();
            string hwver = GetHWver();
            SetMaxPacketSize(hwver);
            SetInitialPacketSizeForDefaultConfig(hwver);

            VarIdClass currentHW = new VarIdClass(VarId.F_CURRENT_HW_VERSION);
            currentHW.SetStringData(CurrentInterraction.HardWareVersion.FileHWFull);
            MainTabControl.SetValue(currentHW);

            await CheckUpdates(true);

            GetAdobeProtectionStatus();

            this.newsDownloaderWorker.RunWorkerAsync();

            CurrentInterraction.FormReady = true;
        }

        private void newsDownloaderWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (NewsDownloader.CheckForInternetConnection(5000))
            {
                if (NewsDownloader.GetNewsVersion())
                {
                    if (NewsFileVersionOnServer > Config.NewsFileVer)
                    {
                        if (NewsDownloader.DownloadNews())
                        {
                            Config.NewsFileVer = NewsFileVersionOnServer;
                            Config.NewsUnread = true;
                        }
                    }
                }
            }

            if (Config.NewsUnread)
            {
                NewsButton.BackgroundImage = Resources.NewNews;
            }
        }

        private void newsDownloaderWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!NewsWasShowedAtLeastOnce() || (Config.ShowNews && Config.NewsUnread))
            {
                NewsButton_Click(null, null); //без параметров - значит вызов произошел не по нажатию кнопки
                CreateRegistry();
            }

            FortWatcherSettings();
        }

        private void GetAdobeProtectionStatus()
        {
            RegistryKey Adobe = Registry.CurrentUser.OpenSubKey("Software", true)?.OpenSubKey("Adobe", true);
            if (Adobe == null)
            {
                return;
            }

            RegistryKey firstOption = null;
            RegistryKey secondOption = null;

            firstOption = Adobe.OpenSubKey("Adobe Acrobat", true);
            
            if (firstOption == null)
            {
                secondOption = Adobe.OpenSubKey("Acrobat Reader", true);
                if (secondOption == null)
                {
                    return;
                }
            }

            RegistryKey DC = (firstOption != null ? firstOption : secondOption).OpenSubKey("DC", true);

            if (DC == null)
            {
                return;
            }

            RegistryKey Privileged = DC.OpenSubKey("Privileged", true);
            if (Privileged == null)
            {
                return;
            }

            this.bProtectedMode = (int)Privileged.GetValue("bProtectedMode", -1);
            this.bEnableProtectedModeAppContainer = (int)Adobe.GetValue("bEnableProtectedModeAppContainer", -1);
        }

        private void SetAdobeProtectionStatus()
        {
            RegistryKey Adobe = Registry.CurrentUser.OpenSubKey("Software", true)?.OpenSubKey("Adobe", true);
            if (Adobe == null)
            {
                return;
            }

            RegistryKey firstOption = null;
            RegistryKey secondOption = null;

            firstOption = Adobe.OpenSubKey("Adobe Acrobat", true);

            if (firstOption == null)
            {
                secondOption = Adobe.OpenSubKey("Acrobat Reader", true);
                if (secondOption == null)
                {
                    return;
                }
            }

            RegistryKey DC = (firstOption != null ? firstOption : secondOption).OpenSubKey("DC", true);
            if (DC == null)
            {
                return;
            }

            RegistryKey Privileged = DC.OpenSubKey("Privileged", true);
            if (Privileged == null)
            {
                return;
            }

            if (bProtectedMode != -1)
            {
                Privileged.SetValue("bProtectedMode", this.bProtectedMode, RegistryValueKind.DWord);
            }

            if (bEnableProtectedModeAppContainer != -1)
            {
                Privileged.SetValue("bEnableProtectedModeAppContainer", this.bEnableProtectedModeAppContainer, RegistryValueKind.DWord);
            }
        }

        private void DisableAdobeProtection()
        {
            RegistryKey Adobe = Registry.CurrentUser.OpenSubKey("Software", true)?.OpenSubKey("Adobe", true);
            if (Adobe == null)
            {
                return;
            }

            RegistryKey firstOption = null;
            RegistryKey secondOption = null;

            firstOption = Adobe.OpenSubKey("Adobe Acrobat", true);

            if (firstOption == null)
            {
                secondOption = Adobe.OpenSubKey("Acrobat Reader", true);
                if (secondOption == null)
                {
                    return;
                }
            }

            RegistryKey DC = (firstOption != null ? firstOption : secondOption).OpenSubKey("DC", true);
            if (DC == null)
            {
                return;
            }

            RegistryKey Privileged = DC.OpenSubKey("Privileged", true);
            if (Privileged == null)
            {
                return;
            }

            if (bProtectedMode != 0)
            {
                Adobe.SetValue("bProtectedMode", 0, RegistryValueKind.DWord);
            }

            if (this.bEnableProtectedModeAppContainer != 0)
            {
                Adobe.SetValue("bEnableProtectedModeAppContainer", 0, RegistryValueKind.DWord);
            }
        }

        public async Task<UpdateResult> CheckUpdates(bool checkSkipFlag = true)
        {
            bool alreadyAdmin = false;
            //Конфигуратор
            if (NewsDownloader.CheckForInternetConnection(5000))
            {
                if (await UpdateChecker.UpdateAvailableAsync(checkSkipFlag))
                {
                    UpdateAvailable ua = new UpdateAvailable();
                    if (ua.ShowDialog() == DialogResult.No)
                    {
                        return UpdateResult.UserCancelled;
                    }
                }
                else
                {
                    return UpdateResult.UpdateNotAvailable;
                }

                //Updater
                if (NewsDownloader.CheckForInternetConnection(5000))
                {
                    if (await UpdateChecker.UpdaterUpdateAvailableAsync())
                    {
                        var info = new ProcessStartInfo
                        {
                            Arguments = "\"" + Path.GetDirectoryName(Application.ExecutablePath) + "\" " + "Release",
                            FileName = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Update.exe"),
                            WindowStyle = ProcessWindowStyle.Hidden,
                            CreateNoWindow = true,
                            Verb = "runas" //Run as administrator
                        };

                        UpdateResult ur1 = RunProcessAndWaitForExit(info);
                        if (ur1 == UpdateResult.NoAdminRightsGranted || ur1 == UpdateResult.Undefined)
                        {
                            return ur1;
                        }
                        alreadyAdmin = true;
                    }

                    //Запуск процесса Updater.exe (утилита обновления файлов конфигуратора)

                    var startInfo = new ProcessStartInfo
                    {
                        Arguments = "\"" + Path.GetDirectoryName(Application.ExecutablePath) + "\"",
                        FileName = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Updater.exe"),
                        WindowStyle = ProcessWindowStyle.Normal,
                        CreateNoWindow = false,
                        Verb = alreadyAdmin ? "" : "runas" //Run as administrator
                    };

                    UpdateResult ur2 = RunProcessAndWaitForExit(startInfo);

                    if (ur2 == UpdateResult.NotEnoughFreeSpace || ur2 == UpdateResult.NoAdminRightsGranted || ur2 == UpdateResult.Undefined)
                    {
                        return ur2;
                    }

                }                

            }

            return UpdateResult.UpdateInstalled;
        }

        private void button3_Click(object sender, EventArgs e)
        {
            TcpConnection.Show(this.button3, new Point(-3, this.button3.Height));
        }

        private UpdateResult RunProcessAndWaitForExit(ProcessStartInfo startInfo)
        {
            int exitCode = 0;
            try
            {
                Process process = Process.Start(startInfo);
                process.WaitForExit();
                exitCode = process.ExitCode;
            }
            catch (Win32Exception)
            {
                if (MessageBox.Show(this, "Для обновления требуются права администратора! Вы хотите повторить попытку?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.No)
                {
                    return UpdateResult.NoAdminRightsGranted;
                }
                else
                {
                    return RunProcessAndWaitForExit(startInfo);
                }
            }

            if (exitCode == 0)
            {
                return UpdateResult.UpdateInstalled;
            }
            else if (exitCode == 5)
            {
                return UpdateResult.NotEnoughFreeSpace;
            }

            return UpdateResult.Undefined;
        }

        private void FillInterface()
        {
            try
            {
                MainProgressBar = new FCprogressBar(this.ProgressBarMain);

                if (this.GetType().Module.Assembly.GetManifestResourceStream("GarvaBex.Resources.new_user_vars.xml") == null)
                {
                    string notConfigFoundMessage = Properties.Resources.notConfigFoundEn;
                    if (Config.Language == CurrentLanguage.Ru)
                    {
                        notConfigFoundMessage = Properties.Resources.notConfigFoundRu;
                    }
                    MessageBox.Show(notConfigFoundMessage);
                    Application.Exit();
                }

                XmlDocument newUserVarsXMLFile = new System.Xml.XmlDocument();
                newUserVarsXMLFile.Load(this.GetType().Module.Assembly.GetManifestResourceStream("GarvaBex.Resources.new_user_vars.xml"));
                XmlNodeList tabList = newUserVarsXMLFile.GetElementsByTagName("tab");
                if (tabList.Count == 0)
                {
                    return;
                }

                XmlNodeList root_tab = newUserVarsXMLFile.GetElementsByTagName("root_tab");
                MainTabControl = new FCtabControl(FCtabControlType.MainTabControl, root_tab.Item(0));
                SupportedHWversions = MainTabControl.GetSupportedHWversions(root_tab.Item(0));
                MainTabControl.ParseTabControl(tabList);
                BuildMainTabControl();

                //Проверку на UNKNOWN не убирать - возможно на форму не был вызван OnLoad
                if (Units != AccUnits.Unknown)
                {
                    AccelerationUnits.SetAccUnits(new AccelerationUnits(Units), false);
                }

                LoadDrivingStyleConfigs();

                SaveConfig.Image = SaveConfigImageList.Images[0];
                SaveBinConfig.Image = SaveConfigImageList.Images[1];
            }
            catch (Exception exc)
            {
                AddToLog(exc.ToString());
            }

            //Меняем заголовок и при ошибке - продолжаем работать, точка входа - нажатие кнопки подключения
            //Без этого при ошибке возникает ошибка обращения к элементу интерфейса из неправильного потока
            this.WindowState = FormWindowState.Normal;
            this.Text = CurrentInterraction.GetMainFormHeadline();
        }

        private void SetInitialPacketSizeForEmptyConfig(string hwver)
        {
            int initialSize = FortType.GetPacketSizeWithEmptyConfig(hwver);
            ChangePacketSizeValue(initialSize, true);
        }

        private void SetInitialPacketSizeForDefaultConfig(string hwver)
        {
            int initialSize = FortType.GetPacketSizeWithDefaultConfig(hwver);
            ChangePacketSizeValue(initialSize, true);
        }

        private string GetHWver()
        {
            if (CurrentInterraction.FortType != null)
                return CurrentInterraction.FortType.HW[0];
            return DefaultHWver;
        }

        private FortType GetFortType()
        {
            if (CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromFile || !CurrentInterraction.HardWareVersion.FileHWEmpty)
            {
                return FortType.GetFortTypeByHW(CurrentInterraction.HardWareVersion.FileHWNumber);
            }
            else
            {
                return FortType.GetFortTypeByHW(CurrentInterraction.HardWareVersion.TrackerHWNumber);
            }
        }

        private void SetMaxPacketSize(string hwver)
        {
            FullPacketSize = FortType.GetMaxPacketSize(hwver, CurrentInterraction.SoftWareVersion.Main);
        }

        private void BuildMainTabControl()
        {
            try
            {
                foreach (Control ctrl in this.itemsPanel.Controls)
                {
                    ctrl.Dispose();
                }

                this.itemsPanel.Controls.Clear();
                Cursor.Current = Cursors.WaitCursor;
                TabControl tbcMain = MainTabControl.GetTabControl();
                Cursor.Current = Cursors.Arrow;

                tbcMain.DrawItem += new DrawItemEventHandler(mainTabControl_DrawItem);
                this.itemsPanel.Controls.Add(tbcMain);
                this.itemsPanel.Refresh();

                if (tbcMain.TabCount == 1)
                {
                    MessageBox.Show("В терминале установлена тестовая прошивка, доступно только обновление прошивки.", "Внимание!");
                    AddToLog("Интерфейс пустой - возможно установлена тестовая прошивка");
                }
            }
            catch (Exception exc)
            {
                mainForm.AddToLog("Произошла ошибка при построении главного контролла: " + exc.ToString());
            }
            finally
            {
                Cursor.Current = Cursors.Arrow;
            }
        }

        private void mainTabControl_DrawItem(object sender, DrawItemEventArgs e)
        {

            try
            {
                int xPadding = 8;
                int yPadding = 8;
                Graphics g = e.Graphics;
                TabControl tp = MainTabControl.Get();
                String TPlabel;
                Brush TPbrush = new SolidBrush(Color.Black);
                TabPage curTabPage = tp.TabPages[e.Index];
                Bitmap img = MainTabControl.TabPages[curTabPage.ImageIndex].BitmapForPage;
                TPlabel = curTabPage.Text;
                Rectangle bounds = tp.GetTabRect(e.Index);
                Rectangle imageBounds = new Rectangle(bounds.X + xPadding, bounds.Y + yPadding, img.Width, img.Height);
                int shiftLeft = imageBounds.X + imageBounds.Width + xPadding;
                int newTop = bounds.Y;
                int newWidth = bounds.Width - shiftLeft;
                int newHeight = bounds.Height;
                Rectangle layerRect = new Rectangle(shiftLeft, newTop, newWidth, newHeight);

                int VTabSelectedBorderWidth = 7;
                int VTabSelectedBorderHeigth = e.Bounds.Height;
                int VTabSelectedBorderX = e.Bounds.X + e.Bounds.Width - VTabSelectedBorderWidth - 1;
                int VTabSelectedBorderY = e.Bounds.Y;
                Rectangle VTabSelectedBorderRect = new Rectangle(VTabSelectedBorderX, VTabSelectedBorderY, VTabSelectedBorderWidth, VTabSelectedBorderHeigth);

                Font labelFont;
                SolidBrush VSelectedBorderBrush = new SolidBrush(mainForm.FortMonitorColor);

                g.FillRectangle(Brushes.White, e.Bounds);

                if (e.State == DrawItemState.Selected)
                {
                    g.FillRectangle(VSelectedBorderBrush, VTabSelectedBorderRect);
                    labelFont = new Font("Microsoft Sans Serif", 11, FontStyle.Bold, GraphicsUnit.Pixel);
                }
                else
                {
                    e.DrawBackground();
                    g.FillRectangle(Brushes.White, e.Bounds);
                    labelFont = new Font("Microsoft Sans Serif", 12, FontStyle.Regular, GraphicsUnit.Pixel);
                }

                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Near;
                stringFormat.LineAlignment = StringAlignment.Center;

                g.DrawImage(img, imageBounds);
                g.DrawString(TPlabel, labelFont, TPbrush, layerRect, new StringFormat(stringFormat));
            }
            catch (Exception exc)
            {
                mainForm.AddToLog("При отрисовке горизонтальных надписей произошла ошибка: " + exc.ToString());
            }
        }

        internal void change_language_Click(object sender, EventArgs e)
        {
            if (Config.Language == CurrentLanguage.Ru) Config.Language = CurrentLanguage.En;
            else Config.Language = CurrentLanguage.Ru;

            SetLanguageForInterface();
            MainTabControl.SetLanguage();
            MainTabControl.CallDrawItem();
        }

        private void mainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                SetAdobeProtectionStatus();

                if (Config.NewsUnread)
                {
                    Config.NewsUnread = false;
                }

                if (this.debug != null)
                    this.debug.Close();

                Config.TcpPort = (int)nUDportTCP.Value;
                Config.EnableMapCache = EnableCache;
                Config.ShowTooltips = ShowTooltips;
                Config.Units = Units;
                Config.MapProvider = MapProvider;

                Config.Save(ConfigFilePath);

                if (CurrentInterraction.DeviceConnected)
                    CurrentInterraction.FinalDisconnectDevice();

                if (this.cbListenTCP.CheckState == CheckState.Checked)
                {
                    this.fortWatcher.StopTCPListen();
                    AddToLog("Закрыли слушалку TCP");
                }

                if (FCrequestStateButton.requestTimer != null)
                    FCrequestStateButton.requestTimer.
                        Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            }
            catch (Exception exc)
            {
                mainForm.AddToLog("При закрытии формы и закрытии TCP-слушалки (если таковая была запущена) произошла ошибка " + exc.ToString());
            }
        }

        private void deviceConnectBtn_Click(object sender, EventArgs e)
        {
            try
            {
                if (InvokeRequired)
                {
                    MethodInvoker ratio = () => deviceConnectBtn_Click(sender, e);
                    Invoke(ratio);
                }
                else
                {
                    if (String.IsNullOrEmpty(CmBDeviceList.Text))
                    {
                        MessageBox.Show("В списке устройств нет терминалов.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        return;
                    }

                    if (ShowErrorIfBusy())
                    {
                        return;
                    }

                    if (CurrentInterraction.DeviceConnected)
                    {
                        CurrentInterraction.DisconnectDevice();
                        DisplayButtonsWhenDeviceDisconnected();

                        //Если интерфейс принадлежал TCP-подключению, а USB-терминал был подключен в момент закрытия порта, то CmBDeviceList.Text не пуст
                        //Удаляем TCP-терминал из списка TCP-подключений
                        if (CmBDeviceList.Text == CurrentInterraction.CurrentDevice.GetIMEI())
                        {
                            if (CurrentInterraction.CurrentDevice.ChanelType == FortChanneltype.ChannelTypeRS232ForUI)
                            {
                                this.CmBDeviceList.SelectedIndexChanged -= new System.EventHandler(this.CmBDeviceList_SelectedIndexChanged);
                                visibleDevicesList.Remove(CurrentInterraction.CurrentDevice);
                                CmBDeviceList.DataSource = this.visibleDevicesList.DevicesIMEIs;
                                CmBDeviceList.SelectedIndexChanged += new System.EventHandler(this.CmBDeviceList_SelectedIndexChanged);
                                CmBDeviceList.Text = string.Empty;
                            }

                            return;
                        }
                    }

                    if (CurrentInterraction.UnsavedChangesExists)
                    {
                        if (MessageBox.Show("Если Вы подключите терминал, все несохранённые изменения пропадут! Вы уверены, что хотите подключить терминал без сохранения текущей конфигурации?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
                            return;
                    }

                    CurrentInterraction = new Interraction();

                    Device device = visibleDevicesList.Find(CmBDeviceList.Text);
                    if (device != null)
                        CurrentInterraction.CurrentDevice = device;
                    else
                    {
                        MessageBox.Show("Терминал не найден в списке подключенных к компьютеру", "Ошибка",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        return;
                    }

                    CurrentInterraction.ConnectDevice();

                    if (CurrentInterraction.DeviceConnected)
                    {
                        DisplayInterfaceForConnectedDevice();
                    }
                    else
                    {
                        CurrentInterraction.ShowConnectAttemptFailed();
                    }
                }
            }
            catch (Exception exc)
            {
                AddToLog("Произошла ошибка при нажатии кнопки подключения/отключения: " + exc.ToString());
            }
        }

        public static bool RequestAndShowParam(VarId id, bool needShowSpinner = true)
        {
            try
            {
                //Запрос всегда посылается в канал USB - формат работы с текущим терминалом
                if (!CurrentInterraction.DeviceConnected)
                {
                    CurrentInterraction.ShowNotConnected();
                    if (CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromDevice)
                    {
                        CurrentInterraction.ReadingWasCanceledOnError = true;
                    }

                    CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;

                    return false;
                }

                var result = CurrentInterraction.RequestParamValue(id, needShowSpinner);
                if (result == null)
                {
                    return false;
                }

                MainTabControl.SetValue(result);

                if (CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromDevice)
                {
                    CurrentInterraction.LastReadedParam = result.Id;
                }
            }
            catch (Exception exc)
            {
                AddToLog("Возникла ошибка при присвоении значения переменной " + id.ToString() + ": " + exc.ToString());
                return false;
            }
            return true;
        }

        public static async Task<bool> RequestAndShowParamAsync(VarId id, bool needShowSpinner = true)
        {
            try
            {
                //Запрос всегда посылается в канал USB - формат работы с текущим терминалом
                if (!CurrentInterraction.DeviceConnected)
                {
                    CurrentInterraction.ShowNotConnected();

                    CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;

                    return false;
                }

                var result = await CurrentInterraction.RequestParamValueAsync(id, needShowSpinner);
                if (result == null)
                {
                    return false;
                }

                MainTabControl.SetValue(result);
            }
            catch (Exception exc)
            {
                AddToLog("Возникла ошибка при присвоении значения переменной " + id.ToString() + ": " + exc.ToString());
                return false;
            }
            return true;
        }

        public bool DisplayInterfaceForConnectedDevice()
        {
            this.ClearingInterface = true;
            ClearInterface();
            this.ClearingInterface = false;

            //F_DEVICE_VERSION
            //F_CURRENT_HW_VERSION
            //DEVICE INFO

            VarIdClass dv = new VarIdClass(); //F_DEVICE_VERSION
            VarIdClass chw = new VarIdClass(); //F_CURRENT_HW_VERSION
            VarIdClass di = new VarIdClass(); //DEVICE INFO

            try
            {
                dv = CurrentInterraction.RequestParamValue(VarId.F_DEVICE_VERSION, true, false);
                if (dv != null)
                {
                    chw = CurrentInterraction.RequestParamValue(VarId.F_CURRENT_HW_VERSION, true, false);
                    if (chw != null)
                    {
                        di = CurrentInterraction.RequestParamValue(VarId.DEVICE_INFO, true, false);
                    }
                }

                if (dv == null || chw == null || di == null)
                {
                    AddToLog("Терминал " + CurrentInterraction.CurrentDevice.GetIMEI() + " не отвечает на запрос версий железа и софта и запрос IMEI.");

                    if (CurrentInterraction.ChannelType == FortChanneltype.ChannelTypeUDP)
                    {
                        AddToLog("Терминал " + CurrentInterraction.CurrentDevice.GetIMEI() + " подключен по TCP. Перезапуск невозможен.");
                        MessageBox.Show("Потеряно соединение с терминалом " + CurrentInterraction.CurrentDevice.GetIMEI() + ".", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        return false;
                    }

                    if (MessageBox.Show("Терминал " + CurrentInterraction.CurrentDevice.GetIMEI() + " не отвечает. Перезапустить?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                    {
                        ResetDevice();
                    }
                    else
                    {
                        CurrentInterraction.DisconnectDevice();
                    }

                    return false;
                }
            }
            catch (Exception exc)
            {
                AddToLog("При попытке запросить информацию о версии железа и софта у подключившегося терминала произошла ошибка: " + exc.ToString());
                return false;
            }

            try
            {
                CurrentInterraction.HardWareVersion.TrackerHWFull = chw.GetStringData();
                string trackerHWNumber = CurrentInterraction.HardWareVersion.TrackerHWNumber;

                //Позволяет добавлять TCP-терминалы в список обнаруженных устройств
                if (CurrentInterraction.ChannelType == FortChanneltype.ChannelTypeRS232ForUI)
                {
                    this.CmBDeviceList.SelectedIndexChanged -= new System.EventHandler(this.CmBDeviceList_SelectedIndexChanged);
                    this.visibleDevicesList.Add(CurrentInterraction.CurrentDevice);
                    CmBDeviceList.DataSource = this.visibleDevicesList.DevicesIMEIs;
                    CmBDeviceList.SelectedIndex = CmBDeviceList.Items.IndexOf(di.GetStringData());
                    this.CmBDeviceList.SelectedIndexChanged += new System.EventHandler(this.CmBDeviceList_SelectedIndexChanged);
                }

                if (SupportedHWversions == string.Empty)
                {
                    AddToLog("Ахтунг! Конфигуратор ничего не поддерживает! Проверить xml-ник на наличие повреждений!");
                    return false;
                }
                else if (SupportedHWversions.IndexOf(trackerHWNumber) == -1)
                {
                    CurrentInterraction.DisconnectDevice();
                    DisplayButtonsWhenDeviceDisconnected();

                    //На случай если был какой-то хитрый глюк и тот терминал, который пытался подключиться, все равно выделен в списке доступных
                    if (CurrentInterraction.CurrentDevice.ChanelType == FortChanneltype.ChannelTypeRS232ForUI)
                    {
                        this.CmBDeviceList.SelectedIndexChanged -= new System.EventHandler(this.CmBDeviceList_SelectedIndexChanged);
                        visibleDevicesList.Remove(CurrentInterraction.CurrentDevice);
                        CmBDeviceList.DataSource = this.visibleDevicesList.DevicesIMEIs;
                        this.CmBDeviceList.SelectedIndexChanged += new System.EventHandler(this.CmBDeviceList_SelectedIndexChanged);
                        CmBDeviceList.Text = string.Empty;
                    }

                    MessageBox.Show("Конфигуратор не поддерживает HW " + chw.GetStringData() + ". Пожалуйста, обратитесь в службу технической поддержки Contoso Systems для получения необходимого ПО.", "Ошибка", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    return false;
                }

                CurrentInterraction.SoftWareVersion = new SWVersion(dv.GetStringData());

                if (!CurrentInterraction.RequestGNSSModuleType(false))
                {
                    ShowError();
                    return false;
                }
                if (!CurrentInterraction.RequestAuthStatus(false))
                {
                    ShowError();
                    return false;
                }
                if (!CurrentInterraction.RequestEcallStatus())
                {
                    ShowError();
                    return false;
                }

                if (CurrentInterraction.IsUveosTerminal)
                {
                    CurrentInterraction.CheckFirmwareType();
                }

                //в случае ошибки чтения версии вернет FALSE
                if (CurrentInterraction.DeviceConnected && CurrentInterraction.IsFort112EGMTTerminal())
                {
                    if (!CurrentInterraction.CheckIfCANFiltersSupported())
                    {
                        ShowError();
                        return false;
                    }
                }

                //если поддерживаются фильтры и не удалось запросить их количество - пишем ошибку
                if (CurrentInterraction.CANFiltersSupported)
                {
                    if (!CurrentInterraction.RequestMaxFiltersCount())
                    {
                        ShowError();
                        return false;
                    }
                }

                if (CurrentInterraction.IsFort114Terminal() || CurrentInterraction.IsFort114sTerminal() || CurrentInterraction.IsFort114mTerminal() || CurrentInterraction.IsFort114plusTerminal())
                {
                    SaveBinConfig.Visible = true;
                }
                else
                {
                    SaveBinConfig.Visible = false;
                }

                string hwver = GetHWver();
                SetMaxPacketSize(hwver);
                SetInitialPacketSizeForEmptyConfig(hwver);

                HideCANScanner();

                GeofenceHelper.UpdateValuesWhenDeviceConnected();


                //актуально для 114M только с модулем определения аварии
                //сохраняем значения, полученные при подключении
                if (CurrentInterraction.IsFort114MWithAuth)
                {
                    CurrentInterraction.FirstAuthState = CurrentInterraction.CurrentAuthState;
                }

                ShowUnblockButton();

                this.Text = CurrentInterraction.GetMainFormHeadline();

                DisplayButtonsWhenDeviceConnected();

                CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;

                //формируем интерфейс для подключившегося устройства
                FillInterface();

                if (!CurrentInterraction.RequestWifiVer(false))
                {
                    ShowError();
                    return false;
                }

                //очистили в результате выполнения FillInterface, заполняем вновь
                MainTabControl.SetValue(dv, false);
                MainTabControl.SetValue(chw, false);
                MainTabControl.SetValue(di, false);

                //заполнения URl для Adobe Reader
                FCtabPage webUpdatePage = GetSubtabPage(TabPages.Update, SubtabPages.WebUpgrade);
                FCtextEdit text = (FCtextEdit)(webUpdatePage?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.F_ADOBE_PDF_SERVICE));
                text?.SetText(webUpdatePage.GetURL());
                text?.SetBackColor(FCtabItem.NotReadedColor);

                CurrentInterraction.FormReady = true;
            }
            catch (Exception exc)
            {
                AddToLog($"При отображении интерфейса для терминала {CurrentInterraction.CurrentDevice.GetIMEI()} возникла ошибка: {exc.ToString()}.");
                return false;
            }

            this.BtnWriteToDevice.Enabled = false;
            return true;
        }

        private void ShowError()
        {
            MessageBox.Show("Терминал " + CurrentInterraction.CurrentDevice.GetIMEI() + " не отвечает. Переподключите терминал по USB либо перезагрузите его по питанию.", "Внимание!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);
            CurrentInterraction.DisconnectDevice();
        }
    }
}
