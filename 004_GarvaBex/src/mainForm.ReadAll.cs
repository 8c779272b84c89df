/*
 * Connects the form to a terminal and reads its whole configuration into the tabs.
 * DisplayInterfaceForConnectedDeviceAsync checks a newly connected terminal's software, hardware
 * and serial number, and its hardware against the supported list, then rebuilds the interface.
 * ReadAllButton_Click runs guards, then awaits ReadAllParams, which marshals itself onto the UI
 * thread and walks every visible tab item in order. Progress, cancellation and resume state are
 * shared through CurrentInterraction and MainProgressBar. readAllbutton_Click and
 * ReadBackgroundWorker_DoWork run the same per-parameter loop through a BackgroundWorker, without
 * the component pass or the post-read conflict checks.
 */
using FortProtocols;
using ObvaTro;
using VelteVik;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GarvaBex
{
    public partial class mainForm : Form
    {
        #region Отображение интерфейса для подключенного терминала
        /// <summary>
        /// Returns true only when all three identity values came back, the hardware number is in
        /// SupportedHWversions and the interface was filled without an exception; every other path
        /// logs or shows a message and returns false. CurrentInterraction.FormReady is set only on
        /// the success path.
        /// </summary>
        public async Task<bool> DisplayInterfaceForConnectedDeviceAsync()
        {
            // ClearingInterface is true only while ClearInterface runs and is reset right after
            // it.
            ClearingInterface = true; ClearInterface(); ClearingInterface = false;

            VarIdClass swVersion = new VarIdClass();
            VarIdClass hwVersion = new VarIdClass();
            VarIdClass serialNumber = new VarIdClass();

            try
            {
                // The three requests are chained: hardware is asked for only if software answered,
                // and the serial number only if hardware answered. The first missing reply stops
                // the chain.
                swVersion = await CurrentInterraction.RequestParamValueAsync(VarId.SOFT_VERSION, true);
                if (swVersion != null)
                {
                    hwVersion = await CurrentInterraction.RequestParamValueAsync(VarId.HARD_VERSION, true);
                    if (hwVersion != null)
                        serialNumber = await CurrentInterraction.RequestParamValueAsync(VarId.SERIAL_NUMBER, true);
                }

                // A null from any of the three requests lands here. The initial new VarIdClass()
                // values do not hide a failure, because the chain stops at the first null and that
                // null is checked.
                if (swVersion == null || hwVersion == null || serialNumber == null)
                {
                    AddToLog("Терминал " + CurrentInterraction.CurrentDevice.GetIMEI() +
                        " не отвечает на запрос версий железа и софта и запрос IMEI.");

                    // Over TCP the terminal cannot be restarted from here, so the user only gets
                    // an error and the method fails.
                    if (CurrentInterraction.ChannelType == FortChanneltype.TCP)
                    {
                        AddToLog("Терминал " + CurrentInterraction.CurrentDevice.GetIMEI() + " подключен по TCP. Перезапуск невозможен.");
                        MessageBox.Show("Потеряно соединение с терминалом " + CurrentInterraction.CurrentDevice.GetIMEI() + ".",
                            "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    // On other channels the user may choose a reset. The method returns false
                    // either way, so a reset never continues into the interface setup below.
                    DialogResult dialogResult = MessageBox.Show("Терминал " + CurrentInterraction.CurrentDevice.GetIMEI() + " не отвечает. Перезапустить?",
                        "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Information);

                    if (dialogResult == DialogResult.Yes)
                        ResetDevice();

                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown by the three requests is only logged, and the caller sees
                // false.
                AddToLog("При попытке запросить информацию о версии железа и софта у подключившегося терминала произошла ошибка: " + ex.ToString());
                return false;
            }

            try
            {
                // The full hardware string is stored first, and then TrackerHWNumber is read back
                // from HardWareVersion for the support check.
                CurrentInterraction.HardWareVersion.TrackerHWFull = hwVersion.GetStringData();
                string LHW = CurrentInterraction.HardWareVersion.TrackerHWNumber;

                // An empty SupportedHWversions is handled apart from the lookup below and stops
                // here with a log entry, before any device is disconnected.
                if (SupportedHWversions == string.Empty)
                {
                    AddToLog("Ахтунг! Конфигуратор ничего не поддерживает! Проверить xml-ник на наличие повреждений!");
                    return false;
                }

                // Support is a plain substring search of the hardware number inside
                // SupportedHWversions. If it is not found, the terminal is disconnected and the
                // user is told.
                if (SupportedHWversions.IndexOf(LHW) == -1) // не найдено значение версии релизе
                {
                    CurrentInterraction.DisconnectDevice();

                    DisplayButtonsWhenDeviceDisconnected();

                    if (CurrentInterraction.CurrentDevice.ChanelType == FortChanneltype.USB_emul_RS232)
                    {
                        // The handler is detached while the device is removed and DataSource is
                        // rebound, so rebinding does not run CmBDeviceList_SelectedIndexChanged.
                        // It is attached again afterwards, and the text is then cleared so no IMEI
                        // stays shown.
                        CmBDeviceList.SelectedIndexChanged -= CmBDeviceList_SelectedIndexChanged;
                        visibleDevicesList.Remove(CurrentInterraction.CurrentDevice);
                        CmBDeviceList.DataSource = visibleDevicesList.DevicesIMEIs;
                        CmBDeviceList.SelectedIndexChanged += CmBDeviceList_SelectedIndexChanged;

                        CmBDeviceList.Text = String.Empty;
                    }

                    MessageBox.Show("Конфигуратор не поддерживает HW " + hwVersion.GetStringData() + ". " +
                        "Пожалуйста, обратитесь в службу технической поддержки TalriVo для получения необходимого ПО.", "Ошибка",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }

                // Software version, GNSS module type and auth status are set or requested only
                // after the hardware passed the check. The headline and buttons are refreshed
                // after them.
                CurrentInterraction.SoftWareVersion = new SWVersion(swVersion.GetStringData());
                await CurrentInterraction.RequestGNSSModuleTypeAsync();
                await CurrentInterraction.RequestAuthStatusAsync(true);

                this.Text = CurrentInterraction.GetMainFormHeadline();
                DisplayButtonsWhenDeviceConnected();

                CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;

                FillInterface();

                // The three values fetched at the start are pushed into the tabs after
                // FillInterface rather than requested again.
                MainTabControl.SetValue(swVersion, false);
                MainTabControl.SetValue(hwVersion, false);
                MainTabControl.SetValue(serialNumber, false);
                // FormReady is raised last, after the interface and identity values are in place.
                CurrentInterraction.FormReady = true;
            }
            catch (Exception ex)
            {
                // Failures while building the interface are logged with the device IMEI, and the
                // method returns false.
                AddToLog(string.Format("При отображении интерфейса для терминала {0} возникла ошибка: {1}.", 
                    CurrentInterraction.CurrentDevice.GetIMEI(), ex.ToString()));
                return false;
            }
            return true;
        }
        #endregion

        #region Кнопка "Считать всё"
        /// <summary>
        /// Handles the read-all button. BtnReadFromDevice stays disabled for the whole operation,
        /// and every exit path enables and focuses it again. Post-read work runs only when the read
        /// pass cleared ReadNotFinished.
        /// </summary>
        private async void ReadAllButton_Click(object sender, EventArgs e)
        {
            BtnReadFromDevice.Enabled = false;
            this.Focus();

            if (!CurrentInterraction.DeviceConnected)
            {
                CurrentInterraction.ShowNotConnected();
                BtnReadFromDevice.Enabled = true; BtnReadFromDevice.Focus();
                return;
            }

            // The busy, empty-tabs and auth guards each restore the button before returning, like
            // the not-connected guard above.
            if (ShowErrorIfBusy())
            {
                BtnReadFromDevice.Enabled = true; BtnReadFromDevice.Focus();
                return;
            }

            if (MainTabControl.CountProperTabItems == 0)
            {
                MessageBox.Show("Нет доступных параметров для чтения. Убедитесь, что в терминале установлена корректная прошивка.", "Внимание!");
                BtnReadFromDevice.Enabled = true; BtnReadFromDevice.Focus();
                return;
            }

            #region Требуем авторизацию для чтения конфига
            // If read access needs auth, a modal AuthRequest dialog is shown and the status is
            // requested again. The read goes ahead only if auth is no longer required after that
            // refresh.
            if (CurrentInterraction.AuthRequired(AuthState.RnoW))
            {
                AuthRequest authRequest = new AuthRequest(); authRequest.ShowDialog();
                CurrentInterraction.RequestAuthStatus(true);
                if (CurrentInterraction.AuthRequired(AuthState.RnoW)) { BtnReadFromDevice.Enabled = true; BtnReadFromDevice.Focus(); return; }
            }
            #endregion

            CurrentInterraction.WriteNotFinished = false; //По идее это нужно чтобы не пропустить запись если чтение может начаться с последнего параметра

            // RequestContinueOperation is called only when no continue decision is already
            // pending.
            if (!CurrentInterraction.ContinueOperation)
            {
                RequestContinueOperation(false);
            }

            CancelRWButton.BackColor = mainForm.FortMonitorColor;
            CancelRWButton.Enabled = true;
            // A fresh token source is made for each read. It is disposed and nulled after the
            // read, so it exists only while a read is running.
            readCancelationToken = new CancellationTokenSource();

            // Task.Run only supplies something to await. ReadAllParams finds itself off the UI
            // thread and runs its body on the UI thread through Invoke, while the pool thread
            // waits.
            await Task.Run(() =>
            {
                ReadAllParams(readCancelationToken.Token, progressHandler);
            });

            // After the read returns, whether finished or not, the progress bar is cleared and the
            // cancel button goes back to the neutral look.
            MainProgressBar.Clear();

            CancelRWButton.BackColor = SystemColors.Control; CancelRWButton.Enabled = false;

            // ReadNotFinished is false only when ReadAllParams reached the last item of the list.
            // A break, an early return or a failed component read skips the dependency, traffic
            // and conflict steps, and the write button stays as it was.
            if (!CurrentInterraction.ReadNotFinished)
            {
                MainTabControl.UpdateDependences(); //В процессе чтения некоторые параметры не обновятся, потому что они зависят от других параметров, а те ещё не прочитаны
                CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;

                // The traffic calculator gets its period values from the freshly read parameters
                // and the current packet size before CalculateTraffic runs.
                CurrentInterraction.MyTrafficCalculator.SetPeriodValues();
                CurrentInterraction.MyTrafficCalculator.PacketSize = CurrentPacketSize;

                CurrentInterraction.MyTrafficCalculator.HideLabel(); CurrentInterraction.MyTrafficCalculator.CalculateTraffic();
                // The three conflict checks run only after dependencies and traffic are refreshed,
                // so they see the final values.
                FindConflict();
                FindCanConflict();
                IsAnyConflictExists();

                BtnWriteToDevice.Enabled = true;
            }

            readCancelationToken?.Dispose();
            readCancelationToken = null;

            // Activity is reset and SkipReadWarnings cleared on every path, whether the read
            // finished or not.
            CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
            SkipReadWarnings = false;
            BtnReadFromDevice.Enabled = true; BtnReadFromDevice.Focus();
        }

        /// <summary>
        /// Reads every visible tab item from the terminal in list order and updates progress and
        /// resume state. ReadNotFinished is set true at the start and cleared only when the last
        /// index is processed, so a cancel, a disconnect or a failed component read leaves it true
        /// for the caller and for a later resume.
        /// </summary>
        private void ReadAllParams(CancellationToken token, IProgress<int> progress)
        {
            // When called from a worker thread, the method re-invokes itself synchronously on the
            // UI thread and returns, so the rest always touches controls on their owning thread.
            if (this.InvokeRequired)
            {
                MethodInvoker action = delegate { ReadAllParams(token, progress); };
                this.Invoke(action);
                return;
            }

            List<FCtabItem> UniqueProperTabItems = MainTabControl.GetUniqueProperTabsList();
            List<FCcomponent> ComponentsList = MainTabControl.GetComponentsList();
            int countUserControlsToRead = MainTabControl.CountUserControlsItemsForRead;

            int countFrom = 0;
            // Resume starts from the index of LastReadedParam only when a read is unfinished, the
            // user chose to continue and the device is in the 114 series. Example: if that param
            // sits at index 40 of 120, the loop begins at 40 and reads it again, and the bar
            // starts at 40.
            if (CurrentInterraction.ReadNotFinished && CurrentInterraction.ContinueOperation && CurrentInterraction.IsFort114Series)
                countFrom = UniqueProperTabItems.FindIndex(x => { return x.VarIdObject.Id == CurrentInterraction.LastReadedParam; });

            // FindIndex returns -1 when the last param is not in the list, so this falls back to a
            // full read from 0.
            if (countFrom < 0 || countFrom > UniqueProperTabItems.Count)
                countFrom = 0;

            CurrentInterraction.ReadNotFinished = true;
            CurrentInterraction.ConfiguratorActivity = FCinterractionType.ReadFromDevice;
            // The bar spans the tab items plus the user-control items read by the component pass.
            MainProgressBar.SetMinMaxAndValue(0, UniqueProperTabItems.Count + countUserControlsToRead, countFrom);

            // The component pass runs before the main loop, and cancellation is checked before
            // each component.
            if (countUserControlsToRead > 0)
            {
                foreach (var comp in ComponentsList)
                {
                    if (token.IsCancellationRequested)
                    {
                        CancelRWButton.BackColor = SystemColors.Control; CancelRWButton.Enabled = false;
                        CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
                        return;
                }
                    // Only TerminalCAN components are read, and only when the device supports CAN
                    // filters. A false from ReadAll ends the whole method, leaving ReadNotFinished
                    // true.
                    if (comp.ComponentType == ComponentType.TerminalCAN && CurrentInterraction.CANFiltersSupported) if (!comp.ReadAll(token)) return;
                }
            }

            // offset is the bar value when the main loop starts, after whatever the component pass
            // left on it. Reports are offset plus items done: with offset 10, finishing index 0
            // reports 11.
            int offset = MainProgressBar.GetValue();
            #region Основное чтение
            for (int paramCount = countFrom; paramCount < UniqueProperTabItems.Count; paramCount++)
            {
                try
                {
                    // A lost connection ends the loop with ReadNotFinished still true. The
                    // not-connected message appears only if an operation was still marked active.
                    if (!CurrentInterraction.DeviceConnected)
                    {
                        if (CurrentInterraction.ConfiguratorActivity != FCinterractionType.DoingNothing) CurrentInterraction.ShowNotConnected();
                        CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
                        CurrentInterraction.ReadNotFinished = true;
                        break;
                    }

                    //Иногда чтение зависает из-за потери связи, поэтому заменяем его на нажатие кнопки и данное событие лишь очищает интерфейс
                    if (CurrentInterraction.ReadingWasCanceledOnError)
                    {
                        // The cancel button is clicked in code, so its handler does the cleanup
                        // for a read cancelled on error, and the read stays marked unfinished.
                        CancelRWButton.PerformClick();
                        CurrentInterraction.ReadingWasCanceledByButton = false;
                        CurrentInterraction.ReadNotFinished = true;
                    }

                    //читаем параметры, ничего не меняя
                    if (token.IsCancellationRequested)
                    {
                        // A cancel request resets the cancel button and activity, then breaks with
                        // ReadNotFinished still true.
                        CancelRWButton.BackColor = SystemColors.Control; CancelRWButton.Enabled = false;
                        CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
                        break;
                    }

                    // Hidden items are skipped with continue, which also skips the progress report
                    // at the bottom of the try.
                    if (!UniqueProperTabItems[paramCount].ShowPanel) continue;
                    
                    VarIdClass tvarTemp;

                    // Both subtab pages are looked up on each iteration. A null page gives a null
                    // combobox through the ?. below.
                    FCtabPage pageServers = GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Servers);
                    FCtabPage pageGSM = GetSubtabPage(TabPages.Networks, SubtabPages.GSM);

                    switch (UniqueProperTabItems[paramCount].VarIdObject.Id)
                    {
                        // These four ids are not read on their own. Each id and its _SEC
                        // counterpart go to StickASNperiod, and a non-null result is written into
                        // the tabs.
                        case VarId.NT_MAIN_TIMEOUT:
                            tvarTemp = StickASNperiod((int)VarId.NT_MAIN_TIMEOUT, (int)VarId.NT_MAIN_TIMEOUT_SEC);
                            if (tvarTemp != null) MainTabControl.SetValue(tvarTemp);
                            break;
                        case VarId.SPEED_MAX_SAMPLING:
                            tvarTemp = StickASNperiod((int)VarId.SPEED_MAX_SAMPLING, (int)VarId.SPEED_MAX_SAMPLING_SEC);
                            if (tvarTemp != null) MainTabControl.SetValue(tvarTemp);
                            break;
                        case VarId.ACCEL_SAMPLING:
                            tvarTemp = StickASNperiod((int)VarId.ACCEL_SAMPLING, (int)VarId.ACCEL_SAMPLING_SEC);
                            if (tvarTemp != null) MainTabControl.SetValue(tvarTemp);
                            break;
                        case VarId.ACCEL_TRANSMIT:
                            tvarTemp = StickASNperiod((int)VarId.ACCEL_TRANSMIT, (int)VarId.ACCEL_TRANSMIT_SEC);
                            if (tvarTemp != null) MainTabControl.SetValue(tvarTemp);
                            break;

                        // After the server address is read, the visible host-name combobox on the
                        // Servers subtab is updated. Without a trailing ?. a missing combobox
                        // throws, and the catch below logs it and moves on.
                        case VarId.ADDRESS_SERVER_1: RequestAndShowParam(VarId.ADDRESS_SERVER_1);
                            ((FCcomboBox)pageServers?.GetProperTabItems().Find(x => { return x.VarIdObject.Id == VarId.HOST_NAME_SERVER_1 && x.ShowPanel; })).SetServer(VarId.HOST_NAME_SERVER_1);
                            break;
                        // Only this lookup uses ?. on the combobox, so a missing protocol combobox
                        // is silently skipped.
                        case VarId.TRANSPORT_PROTOCOL: RequestAndShowParam(VarId.TRANSPORT_PROTOCOL);
                            ((FCcomboBox)pageServers?.GetProperTabItems().Find(x => { return x.VarIdObject.Id == VarId.PROTOCOL_VERSION_EXT&& x.ShowPanel; }))?.SetProtocolCombobox(VarId.PROTOCOL_VERSION_EXT);
                            break;

                        case VarId.ADDRESS_SERVER_2: RequestAndShowParam(VarId.ADDRESS_SERVER_2);
                            ((FCcomboBox)pageServers?.GetProperTabItems().Find(x => { return x.VarIdObject.Id == VarId.HOST_NAME_SERVER_2&& x.ShowPanel; })).SetServer(VarId.HOST_NAME_SERVER_2);
                            break;

                        case VarId.RDS_ENABLE:
                            // RDS_ENABLE itself is not shown. Both mask params are requested, and
                            // their pair picks the PASS_AUTH combobox value: mask1 zero gives 0,
                            // mask1 and mask2 equal to the first pair of constants give 1, mask1
                            // equal to its constant with mask2 zero gives 2, and any other pair
                            // gives 3.
                            uint mask1 = CurrentInterraction.RequestParamValue(VarId.RDS_MASK_PASS1, true, true).GetUIntData();
                            uint mask2 = CurrentInterraction.RequestParamValue(VarId.RDS_MASK_PASS2, true, true).GetUIntData();
                            int val = mask1 == 0x00000000 ? 0 : mask1 == 0x00002be3 && mask2 == 0x000090b2 ? 1 : mask1 == 0x00002be3 && mask2 == 0x00000000 ? 2 : 3;
                            // The combobox is found by TvarName rather than by id, and it is
                            // marked with the correctly-read color since its value comes from the
                            // masks.
                            FCcomboBox combobox = (FCcomboBox)(GetTabPage(TabPages.Common)?.GetProperTabItems().Find(x => { return x.TvarName == "PASS_AUTH"; }));
                            combobox.SetSelectedVal(val.ToString());
                            combobox.SetBackColor(FCtabItem.CorrectReadedColor);
                            break;

                        // Each GSM address or login or password read is followed by SetApn on the
                        // matching auth-type combobox on the GSM subtab. A missing combobox throws
                        // into the catch.
                        case VarId.ADDRESS_GPRS: RequestAndShowParam(VarId.ADDRESS_GPRS);
                            ((FCcomboBox)pageGSM?.GetProperTabItems().Find(x => { return x.VarIdObject.Id == VarId.SERVER_AUTH_TYPE && x.ShowPanel; })).SetApn(VarId.SERVER_AUTH_TYPE);
                            break;
                        case VarId.INET_LOGIN: RequestAndShowParam(VarId.INET_LOGIN);
                            ((FCcomboBox)pageGSM?.GetProperTabItems().Find(x => { return x.VarIdObject.Id == VarId.INET_PDP_AUTH_PROTO_2 && x.ShowPanel; })).SetApn(VarId.INET_PDP_AUTH_PROTO_2);
                            break;
                        case VarId.INET_PASSWD: RequestAndShowParam(VarId.INET_PASSWD);
                            ((FCcomboBox)pageGSM?.GetProperTabItems().Find(x => { return x.VarIdObject.Id == VarId.INET_PDP_AUTH_PROTO && x.ShowPanel; })).SetApn(VarId.INET_PDP_AUTH_PROTO);
                            break;
                        case VarId.ADDRESS_GPRS_2: RequestAndShowParam(VarId.ADDRESS_GPRS_2);
                            ((FCcomboBox)pageGSM?.GetProperTabItems().Find(x => { return x.VarIdObject.Id == VarId.SERVER_AUTH_TYPE_2 && x.ShowPanel; })).SetApn(VarId.SERVER_AUTH_TYPE_2);
                            break;
                        default:
                            // A generic read needs a non-empty TrackerVarId and an item that is
                            // not a Button, not fake, not a helper to another item and not a
                            // smooth param. Any other item is shown but never requested.
                            if (UniqueProperTabItems[paramCount].TrackerVarId != string.Empty &&
                                UniqueProperTabItems[paramCount].Type != TypeEnums.ItemType.Button &&
                                !UniqueProperTabItems[paramCount].FakeVar && UniqueProperTabItems[paramCount].HelperTo == string.Empty &&
                                !UniqueProperTabItems[paramCount].SmoothParam)
                            {
                                //Костыль чтобы сбросить выбранные параметры и вызвать их перечитывание с товарка
                                if (UniqueProperTabItems[paramCount].VarIdObject.Id == VarId.DIN1_SPEED_POINTS_COUNT)
                                {
                                    // For DIN1_SPEED_POINTS_COUNT two reports go out before the
                                    // read, one step ahead and then one step behind the current
                                    // position.
                                    if (progress != null)
                                    {
                                        progress.Report(offset + paramCount + 1);
                                        progress.Report(offset + paramCount - 1);
                                    }
                                }

                                // TrackerVarId is parsed as an integer and cast to VarId. A
                                // non-numeric value throws FormatException, which the catch logs.
                                RequestAndShowParam((VarId)Convert.ToInt32(UniqueProperTabItems[paramCount].TrackerVarId));
                            }
                            break;
                    }
                    //Если прочёлся последний параметр для заполнения геозон - добавляем геозоны по одной в алгоритмы
                    if (UniqueProperTabItems[paramCount].VarIdObject.Id == GeofenceHelper.LastGeoVarId) FillGeoListAndAddToAlg();

                    // The report goes out only when a progress sink was passed, and it runs after
                    // the geofence step.
                    if (progress != null)
                        progress.Report(offset + paramCount + 1);
                }
                catch (Exception ex)
                {
                    // A failed item is logged by its TrackerVarId and activity is reset, but the
                    // loop goes on to the next item instead of stopping.
                    AddToLog("В процессе чтения с терминала переменной " + UniqueProperTabItems[paramCount].TrackerVarId 
                        + " произошла ошибка: " + ex.ToString());
                    CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
                }
                // This check sits outside the try, so it also runs when the last item threw.
                // Reaching the final index clears the unfinished and continue flags and marks the
                // parameters as read.
                if (paramCount + 1 == UniqueProperTabItems.Count)
                {
                    CurrentInterraction.ReadNotFinished = false;
                    CurrentInterraction.ContinueOperation = false;
                    CurrentInterraction.DeviceParametersWereReaded = true;
                }
            }
            #endregion
        }
        #endregion

        #region Старый BackgroundWorker Чтения из устройства (UGLY FROM REFACTORING)
        /// <summary>
        /// Starts a read through ReadBackgroundWorker. It adds a firmware-update guard, always asks
        /// about continuing and does not disable the read button. It does no post-read conflict or
        /// traffic work.
        /// </summary>
        private void readAllbutton_Click(object sender, EventArgs e)
        {
            if (!CurrentInterraction.DeviceConnected)
            {
                CurrentInterraction.ShowNotConnected();
                return;
            }

            if (ShowErrorIfBusy()) return;

            if (MainTabControl.CountProperTabItems == 0)
            {
                MessageBox.Show("Нет доступных параметров для чтения. Убедитесь, что в терминале установлена корректная прошивка.", "Внимание!");
                return;
            }

            // If the firmware needs updating, the read stops here and
            // ShowErrorIfNeedToUpdateFirmware handles the message.
            if (CurrentInterraction.ShowErrorIfNeedToUpdateFirmware()) return;

            #region Требуем авторизацию для чтения конфига
            if (CurrentInterraction.AuthRequired(AuthState.RnoW))
            {
                AuthRequest authRequest = new AuthRequest(); authRequest.ShowDialog();
                CurrentInterraction.RequestAuthStatus(true);
                if (CurrentInterraction.AuthRequired(AuthState.RnoW)) return;
            }
            #endregion

            CurrentInterraction.WriteNotFinished = false; //По идее это нужно чтобы не пропустить запись если чтение может начаться с последнего параметра

            // Unlike ReadAllButton_Click, the continue question is asked every time, even when a
            // continue decision is already set.
            RequestContinueOperation(false);

            CancelRWButton.BackColor = mainForm.FortMonitorColor;
            CancelRWButton.Enabled = true;

            // Work goes to the worker's DoWork handler, and cancellation is read through
            // CancellationPending rather than a token.
            ReadBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Worker body for the read. Like ReadAllParams it re-invokes itself on the UI thread, so
        /// the worker thread only waits while the loop runs there.
        /// </summary>
        private void ReadBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (this.InvokeRequired)
            {
                MethodInvoker action = delegate { ReadBackgroundWorker_DoWork(sender, e); };
                this.Invoke(action);
                return;
            }

            List<FCtabItem> UniqueProperTabItems = MainTabControl.GetUniqueProperTabsList();

            int countFrom = 0;
            // Resume here depends only on the unfinished and continue flags, with no device-series
            // check. A param not found falls back to 0.
            if (CurrentInterraction.ReadNotFinished && CurrentInterraction.ContinueOperation)
                countFrom = UniqueProperTabItems.FindIndex(x => { return x.VarIdObject.Id == CurrentInterraction.LastReadedParam; });

            if (countFrom < 0 || countFrom > UniqueProperTabItems.Count)
                countFrom = 0;

            CurrentInterraction.ReadNotFinished = true;
            CurrentInterraction.ConfiguratorActivity = FCinterractionType.ReadFromDevice;
            // The bar maximum is the item count alone, since this path has no component pass.
            MainProgressBar.SetMinMaxAndValue(0, UniqueProperTabItems.Count, countFrom);

            #region Основное чтение
            // The loop body matches the one in ReadAllParams: the same connection, error-cancel
            // and hidden-item checks, the same id cases, and a logged exception that does not stop
            // the loop.
            for (int paramCount = countFrom; paramCount < UniqueProperTabItems.Count; paramCount++)
            {
                try
                {
                    if (!CurrentInterraction.DeviceConnected)
                    {
                        if (CurrentInterraction.ConfiguratorActivity != FCinterractionType.DoingNothing) CurrentInterraction.ShowNotConnected();
                        CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
                        CurrentInterraction.ReadNotFinished = true;
                        break;
                    }

                    //Иногда чтение зависает из-за потери связи, поэтому заменяем его на нажатие кнопки и данное событие лишь очищает интерфейс
                    if (CurrentInterraction.ReadingWasCanceledOnError)
                    {
                        CancelRWButton.PerformClick();
                        CurrentInterraction.ReadingWasCanceledByButton = false;
                        CurrentInterraction.ReadNotFinished = true;
                    }

                    //читаем параметры, ничего не меняя
                    if (ReadBackgroundWorker.CancellationPending)
                    {
                        // When CancellationPending is set, the cancel button and activity are
                        // reset and the loop breaks, leaving ReadNotFinished true.
                        CancelRWButton.BackColor = SystemColors.Control; CancelRWButton.Enabled = false;
                        CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
                        break;
                    }

                    if (!UniqueProperTabItems[paramCount].ShowPanel) continue;

                    VarIdClass tvarTemp;

                    FCtabPage pageServers = GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Servers);
                    FCtabPage pageGSM = GetSubtabPage(TabPages.Networks, SubtabPages.GSM);

                    switch (UniqueProperTabItems[paramCount].VarIdObject.Id)
                    {
                        case VarId.NT_MAIN_TIMEOUT:
                            tvarTemp = StickASNperiod((int)VarId.NT_MAIN_TIMEOUT, (int)VarId.NT_MAIN_TIMEOUT_SEC);
                            if (tvarTemp != null) MainTabControl.SetValue(tvarTemp);
                            break;
                        case VarId.SPEED_MAX_SAMPLING:
                            tvarTemp = StickASNperiod((int)VarId.SPEED_MAX_SAMPLING, (int)VarId.SPEED_MAX_SAMPLING_SEC);
                            if (tvarTemp != null) MainTabControl.SetValue(tvarTemp);
                            break;
                        case VarId.ACCEL_SAMPLING:
                            tvarTemp = StickASNperiod((int)VarId.ACCEL_SAMPLING, (int)VarId.ACCEL_SAMPLING_SEC);
                            if (tvarTemp != null) MainTabControl.SetValue(tvarTemp);
                            break;
                        case VarId.ACCEL_TRANSMIT:
                            tvarTemp = StickASNperiod((int)VarId.ACCEL_TRANSMIT, (int)VarId.ACCEL_TRANSMIT_SEC);
                            if (tvarTemp != null) MainTabControl.SetValue(tvarTemp);
                            break;

                        case VarId.ADDRESS_SERVER_1: RequestAndShowParam(VarId.ADDRESS_SERVER_1);
                            ((FCcomboBox)pageServers?.GetProperTabItems().Find(x => { return x.VarIdObject.Id == VarId.HOST_NAME_SERVER_1 && x.ShowPanel; })).SetServer(VarId.HOST_NAME_SERVER_1);
                            break;
                        case VarId.TRANSPORT_PROTOCOL: RequestAndShowParam(VarId.TRANSPORT_PROTOCOL);
                            ((FCcomboBox)pageServers?.GetProperTabItems().Find(x => { return x.VarIdObject.Id == VarId.PROTOCOL_VERSION_EXT && x.ShowPanel; }))?.SetProtocolCombobox(VarId.PROTOCOL_VERSION_EXT);
                            break;

                        case VarId.ADDRESS_SERVER_2: RequestAndShowParam(VarId.ADDRESS_SERVER_2);
                            ((FCcomboBox)pageServers?.GetProperTabItems().Find(x => { return x.VarIdObject.Id == VarId.HOST_NAME_SERVER_2 && x.ShowPanel; })).SetServer(VarId.HOST_NAME_SERVER_2);
                            break;

                        case VarId.RDS_ENABLE:
                            uint mask1 = CurrentInterraction.RequestParamValue(VarId.RDS_MASK_PASS1, true, true).GetUIntData();
                            uint mask2 = CurrentInterraction.RequestParamValue(VarId.RDS_MASK_PASS2, true, true).GetUIntData();
                            int val = mask1 == 0x00000000 ? 0 : mask1 == 0x00002be3 && mask2 == 0x000090b2 ? 1 : mask1 == 0x00002be3 && mask2 == 0x00000000 ? 2 : 3;
                            FCcomboBox combobox = (FCcomboBox)(GetTabPage(TabPages.Common)?.GetProperTabItems().Find(x => { return x.TvarName == "PASS_AUTH"; }));
                            combobox.SetSelectedVal(val.ToString());
                            combobox.SetBackColor(FCtabItem.CorrectReadedColor);
                            break;

                        case VarId.ADDRESS_GPRS: RequestAndShowParam(VarId.ADDRESS_GPRS);
                            ((FCcomboBox)pageGSM?.GetProperTabItems().Find(x => { return x.VarIdObject.Id == VarId.SERVER_AUTH_TYPE && x.ShowPanel; })).SetApn(VarId.SERVER_AUTH_TYPE);
                            break;
                        case VarId.INET_LOGIN: RequestAndShowParam(VarId.INET_LOGIN);
                            ((FCcomboBox)pageGSM?.GetProperTabItems().Find(x => { return x.VarIdObject.Id == VarId.INET_PDP_AUTH_PROTO_2 && x.ShowPanel; })).SetApn(VarId.INET_PDP_AUTH_PROTO_2);
                            break;
                        case VarId.INET_PASSWD: RequestAndShowParam(VarId.INET_PASSWD);
                            ((FCcomboBox)pageGSM?.GetProperTabItems().Find(x => { return x.VarIdObject.Id == VarId.INET_PDP_AUTH_PROTO && x.ShowPanel; })).SetApn(VarId.INET_PDP_AUTH_PROTO);
                            break;
                        case VarId.ADDRESS_GPRS_2: RequestAndShowParam(VarId.ADDRESS_GPRS_2);
                            ((FCcomboBox)pageGSM?.GetProperTabItems().Find(x => { return x.VarIdObject.Id == VarId.SERVER_AUTH_TYPE_2 && x.ShowPanel; })).SetApn(VarId.SERVER_AUTH_TYPE_2);
                            break;

                        default:
                            if (UniqueProperTabItems[paramCount].TrackerVarId != string.Empty &&
                                UniqueProperTabItems[paramCount].Type != TypeEnums.ItemType.Button &&
                                !UniqueProperTabItems[paramCount].FakeVar && UniqueProperTabItems[paramCount].HelperTo == string.Empty &&
                                !UniqueProperTabItems[paramCount].SmoothParam)
                            {
                                //Костыль чтобы сбросить выбранные параметры и вызвать их перечитывание с товарка
                                if (UniqueProperTabItems[paramCount].VarIdObject.Id == VarId.DIN1_SPEED_POINTS_COUNT)
                                {
                                    // The +1 then -1 reports for DIN1_SPEED_POINTS_COUNT go
                                    // through ReportProgress as absolute indices, with no offset.
                                    ReadBackgroundWorker.ReportProgress(paramCount + 1);
                                    ReadBackgroundWorker.ReportProgress(paramCount - 1);
                                }

                                RequestAndShowParam((VarId)Convert.ToInt32(UniqueProperTabItems[paramCount].TrackerVarId));
                            }
                            break;
                    }
                    //Если прочёлся последний параметр для заполнения геозон - добавляем геозоны по одной в алгоритмы
                    if (UniqueProperTabItems[paramCount].VarIdObject.Id == GeofenceHelper.LastGeoVarId) FillGeoListAndAddToAlg();
                    // Progress is reported as the absolute count of items passed, paramCount + 1,
                    // and the worker's ProgressChanged handler receives it.
                    ReadBackgroundWorker.ReportProgress(paramCount + 1);
                }
                catch (Exception ex)
                {
                    // Errors are logged per variable and the loop continues, as in ReadAllParams.
                    AddToLog("В процессе чтения с терминала переменной " + UniqueProperTabItems[paramCount].TrackerVarId + " произошла ошибка: " + ex.ToString());
                    CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
                }
                // Reaching the last index clears ReadNotFinished and ContinueOperation and sets
                // DeviceParametersWereReaded, even if that item threw.
                if (paramCount + 1 == UniqueProperTabItems.Count)
                {
                    CurrentInterraction.ReadNotFinished = false;
                    CurrentInterraction.ContinueOperation = false;
                    CurrentInterraction.DeviceParametersWereReaded = true;
                }
            }
            #endregion
        }
        #endregion
    }
}
