/*
 * Collects the main window's handlers for device-side actions. They cover dumping a fixed list of
 * parameters from the connected device into a timestamped text file, and locking configuration
 * changes or asking for a password depending on the reported auth state. They also connect over
 * TCP, either as a client through a modal dialog or by listening as a server. Most handlers first
 * check CurrentInterraction.DeviceConnected or ConfiguratorActivity and stop with a message, and
 * every device read and write goes through CurrentInterraction. TCP state is kept in the
 * tcpListeningActive flag and in the text of TcpConnectButton, which several handlers rewrite and
 * test.
 */
using GarvaBex.Properties;
using FortProtocols;
using ObvaTro;
using VelteVik;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace GarvaBex
{
    public partial class mainForm : System.Windows.Forms.Form
    {
        private void button2_Click(object sender, EventArgs e)
        {
            _ = CurrentInterraction.DeviceConnected;
        }

        private async void button2_ClickAsync(object sender, EventArgs e)
        {
            // Without a connection nothing is requested and no log file or directory is created.
            if (CurrentInterraction.DeviceConnected == false)
            {
                CurrentInterraction.ShowNotConnected();
                return;
            }

            string logdirectory = Path.Combine(
    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
    "TalriVo",
    "Debug Logs");
            // CreateDirectory does nothing if the folder already exists, so repeated runs reuse
            // it.
            Directory.CreateDirectory(logdirectory);
            // The name has one-second resolution, so two runs started within the same second
            // append to the same file, because AppendAllText creates the file on the first line
            // and appends afterwards.
            string pathToLogFile = Path.Combine(logdirectory, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".txt");
            VarId[] VarIdsGSM = { VarId.CODE_BASE1_NUM, VarId.AuthForAccessWriting, VarId.VERSION_HW, VarId.USB_PCB_VER, VarId.USB_CASE1, VarId.GMT, VarId.GsmMaxNoRegisterTime, VarId.GsmOperatorsPing, VarId.ListOfOperators, VarId.GsmIDandPass,
            VarId.GsmIMSI,VarId.GsmTowerLac,VarId.GsmTowerArfcn,VarId.GsmTowerConnected,VarId.GsmTowerCi,VarId.GsmTowerPlmn,VarId.GsmTowerBcc,VarId.GsmTowerNcc,
            VarId.GsmTowerBsic,VarId.GsmTowerRSSI,VarId.MinRssiValue, VarId.LoginForAutoUpdate, VarId.PasswordForAutoUpdate, VarId.Accuracy, VarId.BluetoothMAC,
            VarId.MaxHdop, VarId.NotNavigationSpeed, VarId.MaxNavigationSpeed, VarId.HorizontAngle, VarId.ACC_RAW, VarId.AccThreshold, VarId.MAX_HORIZONT_ANGLE,VarId.BluetoothTwist,
            VarId.PackageLengthLimit, VarId.Beep, VarId.SilenceOnMainPowerOff, VarId.SilenceOnMainPowerOn, VarId.ParkingNotificationDelay, VarId.ShowTitleScreenHighVoltage,VarId.DateTimeFRAM,
            VarId.GsmMinMaxSmsHour, VarId.GsmMinMaxSmsNight, VarId.MaxNumbersOfBluetoothTag, VarId.LcdTimeout, VarId.LightTimeout, VarId.LoggingFilter, VarId.LoggingFilterFlash,
            VarId.LCDServo, VarId.LCDLight, VarId.LCDShop, VarId.LCDShowMainScreen, VarId.LCDWaitVibra, VarId.LCDVibration, VarId.LCDIgnition,
            VarId.LCDMainPwrOff, VarId.LCDMainPwrOn, VarId.LCDGsmDisconnect, VarId.LCDGsmConnect, VarId.LCDGpsDisconnect, VarId.LCDGpsConnect, VarId.LCDGpsWorked,
            VarId.LCDVddPress, VarId.LCDAccuracy, VarId.LCDKeyPressed, VarId.LCDAccept1, VarId.LCDAccept2, VarId.LCDfrequency, VarId.TestCase118, VarId.LCDContrast, VarId.LCDSkinIndex, VarId.LCDColorScheme,
            VarId.LCDParking1, VarId.LCDParking2, VarId.LCDVccPress, VarId.OBDUpdateStartDay, VarId.OBDUpdateEndDay
            };

            // Parameters are requested one at a time and awaited in order, so the log lines follow
            // the array order.
            foreach (VarId param in VarIdsGSM)
            {
                string logLine;
                // A failing request is caught per parameter, logged as not available, and the loop
                // goes on to the next one.
                try
                {
                    VarIdClass valueGSM = await CurrentInterraction.RequestParamValueAsync(param, false);
                    logLine = string.Format("{0} = {1}\n", param, valueGSM.GetTextViewOfData());
                }
                catch
                {
                    logLine = string.Format("{0} not available\n", param);
                }
                // Each line is written as soon as it is known, so a partly finished run still
                // leaves the lines gathered so far on disk.
                File.AppendAllText(pathToLogFile, logLine);
            }
            System.Windows.Forms.MessageBox.Show("complete!");
        }

        // setting Auth for params button
        void UnlockButton_Click(object sender, EventArgs e)
        {
            if (CurrentInterraction.DeviceConnected == false)
            {
                CurrentInterraction.ShowNotConnected();
                // Resets the activity flag so a failed attempt does not leave the configurator
                // marked as busy.
                CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
                return;
            }
            
            // A null reply is treated as a failed read and ends the handler before any auth
            // request is made.
            var barr = CurrentInterraction.RequestParamValue(VarId.BluetoothServiceData2); // updating metka remover status
            if (barr == null) return;

            // Auth state is refreshed first because the branch below depends on CurrentAuthState.
            CurrentInterraction.RequestAuthStatus(true);
            if (CurrentInterraction.CurrentAuthState == AuthState.RW) //if auth is maximum avalible for this device
            {
                // Locking is refused when access control is off on the device, since there would
                // be no password to unlock it with.
                if (!CurrentInterraction.IsAccessControlActive())
                {
                    System.Windows.Forms.MessageBox.Show("В терминале не включен режим авторизации. Для блокировки изменения конфигурации сначала включите его.", "Внимание!");
                    return;
                }

                if (System.Windows.Forms.MessageBox.Show("Вы действительно хотите заблокировать изменение конфигурации (до ввода пароля)?", "Внимание", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    // On confirmation, a fixed string is written to BluetoothServiceData2 and auth
                    // status is re-read so the new state is picked up.
                    VarIdClass resetData = new VarIdClass(VarId.BluetoothServiceData2);
                    resetData.SetStringData("123456789012345");
                    CurrentInterraction.SetParamValue(resetData, true);
                    CurrentInterraction.RequestAuthStatus(true);
                }
                // The full-access branch returns here, so the refresh at the end of the method
                // runs only after the password dialog.
                return;
            }
            else // shows auth window otherwise
            {
                // The dialog is modal, so auth status is re-read only after the user closes it.
                AuthRequest auth = new AuthRequest();
                auth.ShowDialog();
                CurrentInterraction.RequestAuthStatus(true); 
            }
            CurrentInterraction.RequestParamValue(VarId.BluetoothServiceData2); // updating remover button status
            
        }
        /// <summary>
        /// Follows the same steps as UnlockButton_Click but awaits the auth-status and
        /// access-control requests. The parameter reads and the lock write are still synchronous
        /// calls.
        /// </summary>
        async void UnlockButton_ClickAsync(object sender, EventArgs e)
        {
            if (CurrentInterraction.DeviceConnected == false)
            {
                CurrentInterraction.ShowNotConnected();
                CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
                return;
            }

            var metkaRemoverStatus = CurrentInterraction.RequestParamValue(VarId.BluetoothServiceData2); // updating metka remover status 
            if (metkaRemoverStatus == null)
                return;

            await CurrentInterraction.RequestAuthStatusAsync(true);
            if (CurrentInterraction.CurrentAuthState == AuthState.RW) //if auth is maximum avalible for this device
            {
                if (!await CurrentInterraction.IsAccessControlActiveAsync())
                {
                    System.Windows.Forms.MessageBox.Show("В терминале не включен режим авторизации. Для блокировки изменения конфигурации сначала включите его.", "Внимание!");
                    return;
                }

                if (System.Windows.Forms.MessageBox.Show("Вы действительно хотите заблокировать изменение конфигурации (до ввода пароля)?", "Внимание", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    VarIdClass resetData = new VarIdClass(VarId.BluetoothServiceData2);
                    resetData.SetStringData("123456789012345");
                    CurrentInterraction.SetParamValue(resetData, true);
                    await CurrentInterraction.RequestAuthStatusAsync(true);
                }
                return;
            }
            else // shows auth window otherwise
            {
                AuthRequest auth = new AuthRequest();
                auth.ShowDialog();
                await CurrentInterraction.RequestAuthStatusAsync(true);
            }
            CurrentInterraction.RequestParamValue(VarId.BluetoothServiceData2); // updating remover button status

        }

        /// <summary>
        /// Static, so it changes the button through MainFormObj. The button is always made visible,
        /// and a state not matched here keeps whatever image it had before.
        /// </summary>
        public static void SetUnlockButtonImg(AuthState currentAuthState)
        {
            MainFormObj.UnlockButton.Visible = true;

            switch (currentAuthState)
            {
                case AuthState.noRnoW:
                    MainFormObj.UnlockButton.BackgroundImage = Resources.ft_lock;
                    break;
                case AuthState.RnoW:
                    MainFormObj.UnlockButton.BackgroundImage = Resources.ft_r_;
                    break;
                case AuthState.RW:
                    MainFormObj.UnlockButton.BackgroundImage = Resources.ft_rw;
                    break;
                default:
                    break;
            }
        }

        public static void ShowUnblockButton()
        {
            // Visibility depends only on IsFort114MWithAuth, so calling this after
            // SetUnlockButtonImg can hide the button that method showed.
            MainFormObj.UnlockButton.Visible = CurrentInterraction.IsFort114MWithAuth;
        }

        private void button4_Click(object sender, EventArgs e)
        {
            // The point is relative to the button, so (0, Height) opens the menu just below its
            // lower-left corner.
            this.TcpConnection.Show(button4, new System.Drawing.Point(0, button4.Height));
        }

        private void TcpClientConnection_Click(object sender, EventArgs e)
        {
            // No new connection is started while another configurator activity is running.
            if (CurrentInterraction.ConfiguratorActivity != FCinterractionType.DoingNothing)
            {
                System.Windows.Forms.MessageBox.Show("Программа занята, повторите попытку позже.", "Ошибка!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            
            // An existing connection is closed before the dialog opens, so only one device is
            // connected at a time.
            if (CurrentInterraction.DeviceConnected)
            {
                CurrentInterraction.DisconnectDevice();
                DisplayButtonsWhenDeviceDisconnected();

                // The device is dropped from the list only when the combo box shows its IMEI and
                // it came over TCP.
                if (CmBDeviceList.Text == CurrentInterraction.CurrentDevice.GetIMEI() && CurrentInterraction.CurrentDevice.ChanelType == FortChanneltype.Tcp)
                {
                    // The selection handler is detached while DataSource is replaced, so the
                    // rebinding does not run CmBDeviceList_SelectedIndexChanged. It is attached
                    // again before the text is cleared.
                    CmBDeviceList.SelectedIndexChanged -= CmBDeviceList_SelectedIndexChanged;

                    visibleDevicesList.Remove(CurrentInterraction.CurrentDevice);
                    CmBDeviceList.DataSource = visibleDevicesList.DevicesIMEIs;

                    CmBDeviceList.SelectedIndexChanged += CmBDeviceList_SelectedIndexChanged;
                    CmBDeviceList.Text = string.Empty;
                }
            }

            TcpConnection TcpConnect = new TcpConnection();
            System.Windows.Forms.DialogResult dialogresult = TcpConnect.ShowDialog(this);
            // Yes means the dialog connected and No means the attempt failed. Any other result,
            // such as closing the dialog, changes nothing.
            if (dialogresult == System.Windows.Forms.DialogResult.Yes)
            {
                DisplayInterfaceForConnectedDevice();
                // The hardware version read here sets both the maximum packet size and the
                // starting packet size for an empty configuration.
                string HWver = GetHWver();
                SetMaxPacketSize(HWver);
                SetInitialPacketSizeForEmptyConfig(HWver);
                HideCANScanner();
                GeofenceHelper.UpdateValuesWhenDeviceConnected();
                // This text is what TcpConnectButton_Click checks to choose disconnecting over
                // showing the menu.
                TcpConnectButton.Text = "Отключиться";
                ((TcpTedixDevice)CurrentInterraction.CurrentDevice.GetDevice()).DeviceDisconnected += FortManager_DeviceDisconnected;
            }
            else if (dialogresult == System.Windows.Forms.DialogResult.No)
            {
                CurrentInterraction.ShowConnectAttemptFailed();
            }
        }

        private void TcpServerConnection_Click(object sender, EventArgs e)
        {
            try
            {
                // The flag decides whether this click starts or stops listening, so the same menu
                // item works as a toggle.
                if (!tcpListeningActive)
                {
                    // The port and client connection are locked while listening so the port cannot
                    // change under an open listener.
                    nUDportTCP.Enabled = false;
                    TcpClientConnection.Enabled = false;
                    fortWatcher.StartTCPListening((int)nUDportTCP.Value);
                    AddToLog("Открыли слушалку TCP");
                    TcpConnectButton.Text = "Ожидание...";
                    TcpServerConnection.Text = "Завершить ожидание подключения";
                    // The flag is set only after StartTCPListening returns, so a start that throws
                    // leaves it false for the catch block.
                    tcpListeningActive = true;


                }
                else
                {
                    nUDportTCP.Enabled = true;
                    TcpClientConnection.Enabled = true;
                    fortWatcher.StopTCPListen();
                    AddToLog("Закрыли слушалку TCP");
                    TcpConnectButton.Text = "Подключение по TCP";
                    TcpServerConnection.Text = "TCP-сервер (подключение к терминалам FORT)";
                    tcpListeningActive = false;
                }
            }
            catch (Exception ex)
            {
                AddToLog($"Произошла ошибка при запуске или закрытии TCP-слушалки: {ex}");
                // Only a failed start restores the controls and shows a message. A failed stop
                // leaves the flag true and is only logged.
                if (!tcpListeningActive)
                {
                    nUDportTCP.Enabled = true;
                    TcpClientConnection.Enabled = true;
                    System.Windows.Forms.MessageBox.Show("Не удалось запустить TCP-сервер: " + ex.Message, "Ошибка!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        private void BtnWriteToDevice_EnabledChanged(object sender, EventArgs e)
        {
            // The image and tooltip both follow Enabled, so enabling or disabling the button is
            // enough to keep its look in step.
            this.BtnWriteToDevice.BackgroundImage = this.BtnWriteToDevice.Enabled ? Resources.Write : Resources.Write_disabled;
            string newTooltip = BtnWriteToDevice.Enabled ? "Записать все параметры в терминал" : "Для записи полной конфигурации необходимо прочитать её из устройства/загрузить из файла";
            writeAllParamsTT.SetToolTip(BtnWriteToDevice, newTooltip);
        }

        private void BtnWriteToDevice_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }

        private void TcpConnectButton_Click(object sender, EventArgs e)
        {
            // The button text stands in for the connection state. Any text other than the
            // disconnect label opens the TCP menu instead.
            if (!TcpConnectButton.Text.Contains("Отключиться"))
            {
                this.TcpConnection.Show(TcpConnectButton, new System.Drawing.Point(0, TcpConnectButton.Height));
                return;
            }

            // Disconnecting goes through BtnConnect's own handler rather than repeating its steps
            // here.
            if (CurrentInterraction.DeviceConnected)
                BtnConnect.PerformClick();

            // The label is reset even when no device was connected, so a stale disconnect label
            // cannot stay on the button.
            TcpConnectButton.Text = "Подключение по TCP";
        }

        /// <summary>
        /// Выполните все необходимые действия по освобождению ресурса.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            // components is null when the designer added no components, so there is nothing to
            // release in that case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
