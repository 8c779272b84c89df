/*
 * Builds a one-button panel for a settings tab and, on click, runs a device or UI action chosen by
 * the item's variable id and by the lowercase marker read from the XML item. ParseItem fills the
 * marker, and GetControl and every click branch read it: firmware channel, calibration kind,
 * orientation step direction, CAN editor number and button styling. A click first handles actions
 * that work without a connection, then requires a connected device for the rest. The CAN helpers
 * write fields from the NewCAN subtab into a 30-byte, low-byte-first record for a CAN_VALUE_CFG_n
 * parameter, and parse such a record back into the same fields. Road-accident calibration writes
 * two command parameters, waits, and range-checks the values it reads back before showing them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using ObvaTro;
using VelteVik;
using static System.Windows.Forms.AutoSizeMode;

// ReSharper disable TooManyArguments

namespace GarvaBex
{
	/// <summary>
	/// Tab item shown as a single button; what a click does depends on VarIdObject.Id and on
	/// marker, not on a value held by the item.
	/// </summary>
	public class FCbutton : FCtabItem
	{
		#region PublicData

		/// <summary>
		/// Replaced by each GetControl call that finds a name, so GetVarDataControl returns the
		/// Button created here until a panel is first built.
		/// </summary>
		public Button button = new Button();

		/// <summary>
		/// Lowercased value of the XML marker attribute, empty when absent. Branches compare it
		/// exactly (loadfw_tcp, loadfw_usb, loadfw_tcpclient, prev, next, driving_style,
		/// road_accident) or by substring (editcan, can_scanner).
		/// </summary>
		private string marker = string.Empty;

		public override void ParseItem(XmlNode item)
		{
			// Every attribute is visited, but only a non-empty one named marker is kept,
			// lowercased, so EditCAN2 becomes editcan2; all other attributes are ignored here.
			for (var j = 0; j < item.Attributes.Count; j++)
			{
				if (!string.IsNullOrEmpty(item.Attributes[j].Value))
				{
					if (item.Attributes[j].Name == "marker")
					{
						marker = item.Attributes[j].Value.ToLower();
					}
				}
			}
		}

		#endregion

		#region Overridden

		public override void SetValue(List<byte> val, string trmVarId)
		{
			if (TrackerVarId != trmVarId)
			{
				return;
			}
		}

		/// <summary>
		/// Устанавливает на панель элементы управления для записи значений и чтения в соответствии со своим типом
		/// </summary>
		/// <returns>Tablelayoutpanel &lt;Panel&gt; with controls</returns>
		public override TableLayoutPanel GetControl(bool hideReadWriteButtons)
		{
			// Stays null for hidden items, so callers receive null instead of an empty panel.
			TableLayoutPanel itemControl = null;
			// Отображение терминала Эра-ГЛОНАСС с выбранной настройкой
			if(!IsVisible
				|| (ForInternalBuild && !mainForm.CurrentInterraction.ShowInternalParamEra)
				|| (ForInternalBuild114m && !mainForm.CurrentInterraction.ShowInternalParam114m)
				|| (ForInternalBuild114plus && !mainForm.CurrentInterraction.ShowInternalParam114plus))
			{
				// Hidden when the item is not visible, or when it is flagged for one of three
				// internal builds and the matching show switch on the current interaction is off.
				return itemControl;
			}

			try
			{
				// One-cell panel that sizes itself around the button; if GetName returns an empty
				// name, no button is added, but the empty panel is still stored and returned.
				itemControl = new TableLayoutPanel();
				itemControl.RowCount = 1;
				itemControl.ColumnCount = 1;
				itemControl.AutoSize = true;
				// GrowAndShrink comes from the static import of AutoSizeMode, so the panel can
				// shrink back to the button's size as well as grow.
				itemControl.AutoSizeMode = GrowAndShrink;
				itemControl.ColumnStyles.Clear();

				var name = GetName();
				if (!string.IsNullOrEmpty(name))
				{
					// A new Button replaces the field each time, and the click handler below is
					// attached to this new instance only.
					button = new Button
					{
						Text = name,
						Name = "button" + TrackerVarId,
						Width = ItemPanelTextWidth,
						Dock = DockStyle.Left,
						FlatStyle = FlatStyle.Flat,
					};

					// Markers containing editcan get the full panel height, a bold font and a
					// tooltip. Substring(7) removes the seven letters of editcan, so editcan3
					// shows 3 in the tooltip; this only works when editcan starts the marker.
					if (this.marker.Contains("editcan"))
					{
						button.Height = PanelHeight;
						button.Font = new System.Drawing.Font("Arial Black", 8, System.Drawing.FontStyle.Bold);

						var toolTip = new ToolTip();
                        toolTip.AutoPopDelay = 3000;
                        toolTip.InitialDelay = 300;
                        toolTip.ReshowDelay = 500;
                        toolTip.SetToolTip(button, "Нажмите для настройки " + marker.Substring(7) + " параметра");
					}

					// Every button shares ButtonClicked; the handler tells buttons apart through
					// VarIdObject.Id and marker.
					button.Click += ButtonClicked;
					button.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(48, 173, 209);
					button.FlatAppearance.BorderSize = 0;
					button.BackColor = mainForm.FortMonitorColor;
					button.ForeColor = System.Drawing.Color.White;
					// The can_scanner marker drops the top margin from 3 to 0; every other button
					// keeps 3 above and below and 6 on the right.
					if (this.marker.Contains("can_scanner"))
					{
						button.Margin = new Padding(ItemPanelOffset, 0, 6, 3);
					}
					else
					{
						button.Margin = new Padding(ItemPanelOffset, 3, 6, 3);
					}

					itemControl.Controls.Add(button);
				}

				// Set only when the panel was built without an exception; the catch path returns
				// null and leaves ItemPanel as it was.
				ItemPanel = itemControl;
			}
			catch (Exception ex)
			{
				mainForm.AddToLog("Произошла ошибка при формировании контролла с id=" + base.TrackerVarId + ": " + ex.ToString());
				return null;
			}

			return itemControl;
		}

        // ReSharper disable once CyclomaticComplexity
		private void ButtonClicked(object sender, EventArgs e)
		{
            // First switch: actions that do not need a connected device, each ending in return.
            // Any id not listed falls through to the connection check and the second switch.
            switch (VarIdObject.Id)
            {
                case VarId.EditCan1:
                    // Only editcan markers open the editor. The tail after the prefix is parsed
                    // with Convert.ToInt32, so editcan12 opens editor 12; a non-numeric tail
                    // throws FormatException, which this branch does not catch.
                    if (marker.Contains("editcan"))
                    {
                        CANMaskHelper.StartCANMaskEditor(Convert.ToInt32(marker.Substring(7)));
                    }
                    return;
                case VarId.OpenGeoEditor:
                    try
                    {
                        // Confirmation is asked only when a device is connected but neither a
                        // device read nor a file load happened this session; No is the default
                        // button and any answer but Yes cancels. With no device connected the
                        // editor opens without asking.
                        if (mainForm.CurrentInterraction.DeviceConnected
                            && !mainForm.CurrentInterraction.DeviceParametersWereReaded
                            && !mainForm.CurrentInterraction.ConfigurationFromFileWasLoaded
                            && MessageBox.Show("Чтение конфигурации из устройства/файла в текущей сессии не производилось. Вы уверены, что хотите открыть редактор геозон?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                        {
                            return;
                        }

                        // Only the DoingNothing state lets the editor start; any running activity
                        // shows a busy message instead.
                        if (mainForm.CurrentInterraction.ConfiguratorActivity != FCinterractionType.DoingNothing)
                        {
                            MessageBox.Show("Программа занята, повторите попытку позже.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        GeofenceHelper.StartGeoEditor();
                    }
                    catch (Exception ex)
                    {
                        mainForm.AddToLog("При запуске Geofence Editor на вкладке Geofences произошла ошибка: " + ex.ToString());
                    }
                    return;
                // Same busy rule as the geofence editor; failures while starting the scanner are
                // logged and not shown to the user.
                case VarId.CanScannerStart:
                    try
                    {
                        if (mainForm.CurrentInterraction.ConfiguratorActivity != FCinterractionType.DoingNothing)
                        {
                            MessageBox.Show("Программа занята, повторите попытку позже.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        mainForm.CurrentInterraction.StartCANScanner();
                    }
                    catch (Exception ex)
                    {
                        mainForm.AddToLog("При запуске CAN Scanner на вкладке CAN MASK произошла ошибка: " + ex.ToString());
                    }
                    return;
                // Orientation stepping, resetting acceleration fields, pasting the date and the
                // CAN config read and write all return here, before the connection check below;
                // WriteCANCFG and ReadCANCFG check the connection themselves.
                case VarId.SwitchImage:
                    ChangeDeviceOrientation();
                    return;
                case VarId.DrStyleResetAccValues:
                    ResetAccValues();
                    return;
                case VarId.PasteCurrentDate:
                    PasteCurrentDate();
                    return;
                case VarId.WriteCanCfg:
                    WriteCANCFG();
                    return;
                case VarId.ReadCanCfg:
                    ReadCANCFG();
                    return;
                case VarId.OpenVinEditor:
                    // The VIN editor is blocked while the interaction is busy and opens as a modal
                    // dialog even without a connected device.
                    if (mainForm.CurrentInterraction.ConfiguratorActivity != FCinterractionType.DoingNothing)
                    {
                        MessageBox.Show("Программа занята, повторите попытку позже.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    var vinEditor = new VINCodeEditor();
                    vinEditor.ShowDialog();
                    return;
            }
            // Only ids not handled by the first switch reach this point, and all of them go to the
            // device, so a missing connection shows the notice and stops.
            if (!mainForm.CurrentInterraction.DeviceConnected)
            {
                mainForm.CurrentInterraction.ShowNotConnected();
                return;
            }
            // An id matching neither switch does nothing once the connection check has passed.
            switch (VarIdObject.Id)
            {
                case VarId.FormatBB:
                    FormatBlackBoxButton();
                    break;

                case VarId.LoadFw:
                    LoadFirmware();
                    break;

                case VarId.Calibrate:
                    Calibrate();
                    break;

                case VarId.BleScan:
                    RequestBluetoothParameters();
                    break;

                case VarId.ResetMAcc:
                    ResetMaxAccelerations();
                    break;

                case VarId.ApplyAccParams:
                    ApplyAccParams();
                    break;
            }
		}

		private void FormatBlackBoxButton()
		{
			try
			{
				// When read-write authorization is required, the auth dialog is shown, the status
				// is requested again, and the operation stops if authorization is still required
				// afterwards.
				if (mainForm.CurrentInterraction.AuthRequired(AuthState.RW))
				{
					var authRequest = new AuthRequest();
					authRequest.ShowDialog();
					mainForm.CurrentInterraction.RequestAuthStatus(true);
					if (mainForm.CurrentInterraction.AuthRequired(AuthState.RW))
					{
						return;
					}
				}

				// Writes a zero value to the parameter named by TrackerVarId, replacing
				// VarIdObject with a new VarIdClass for it; exceptions from the write are logged
				// by the catch below.
				VarIdObject = new VarIdClass(TrackerVarId);
				VarIdObject.SetUIntData(0);
				mainForm.CurrentInterraction.SetParamValue(VarIdObject);
			}
			catch (Exception ex)
			{
				mainForm.AddToLog("При форматировании черного ящика произошла ошибка: " + ex.ToString());
			}
		}
        private void LoadFirmware()
        {
            try
            {
                // Without a marker there is no way to tell which channel the upload is meant for,
                // so nothing is uploaded.
                if (marker == string.Empty)
                {
                    mainForm.AddToLog("Маркер на загрузку ПО в файле интерфейса пуст: не ясно, какая кнопка загрузки прошивки нажата");
                    return;
                }

                // Each known marker must match the open channel type, otherwise an error box ends
                // the upload. A marker not listed here passes with no channel check.
                switch (marker)
                {
                    case "loadfw_tcp":
                        if (mainForm.CurrentInterraction.ChannelType != FortChanneltype.Tcp)
                        {
                            MessageBox.Show("Необходимо подключить терминал по TCP", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        break;
                    case "loadfw_usb":
                        if (mainForm.CurrentInterraction.ChannelType != FortChanneltype.Usb)
                        {
                            MessageBox.Show("Необходимо подключить терминал по USB", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        break;
                    case "loadfw_tcpclient":
                        if (mainForm.CurrentInterraction.ChannelType != FortChanneltype.TcpClient)
                        {
                            MessageBox.Show("Необходимо подключить терминал по TCP", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        break;
                }

                var openFileDialog = new OpenFileDialog();

                // The Era-GLONASS check and the three secured-model checks choose *.sbin files;
                // every other terminal gets *.bin.
                if (mainForm.CurrentInterraction.IsEraGlonassTerminal)
                {
                    openFileDialog.Filter = "Device Firmware|*.sbin";
                }
                else if (mainForm.CurrentInterraction.IsFort114sTerminal())
                {
                    openFileDialog.Filter = "Device Secured Firmware|*.sbin";
                }
                else if (mainForm.CurrentInterraction.IsFort114mTerminal())
                {
                    openFileDialog.Filter = "Device Secured Firmware|*.sbin";
                }
                else if (mainForm.CurrentInterraction.IsFort114plusTerminal())
                {
                    openFileDialog.Filter = "Device Secured Firmware|*.sbin";
                }
                else
                {
                    openFileDialog.Filter = "Device Firmware|*.bin";
                }

                openFileDialog.Title = "Выберите файл с прошивкой терминала";
                // Cancel or an empty file name ends the operation before any file is read.
                if (openFileDialog.ShowDialog() != DialogResult.OK || openFileDialog.FileName == string.Empty)
                {
                    return;
                }

                // The whole image is read into memory and passed with its path; a false result
                // from the upload ends the method without a message from this method.
                var firmWareContents = File.ReadAllBytes(openFileDialog.FileName);
                if (!mainForm.CurrentInterraction.UploadFirmWare(firmWareContents, openFileDialog.FileName))
                {
                    return;
                }

                // After a successful upload, USB tells the user to power-cycle the terminal and
                // wait before reconnecting, while both TCP markers send a reset command and log
                // the device IMEI.
                switch (marker)
                {
                    case "loadfw_usb":
                        MessageBox.Show("Обновление прошивки завершено успешно." + Environment.NewLine + "Необходимо отключить USB, выключить внешнее питание и отсоединить батарею." + Environment.NewLine + "Подключить USB снова можно только спустя 15-20 секунд после подачи питания.", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                    case "loadfw_tcp":
                        MessageBox.Show("Обновление прошивки завершено успешно." + Environment.NewLine + "На терминал будет отправлена команда перезапуска.", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        mainForm.CurrentInterraction.Reset();
                        mainForm.AddToLog("На терминал " + mainForm.CurrentInterraction.CurrentDevice.GetIMEI() + " отправлена команда перезапуска.");
                        break;
                    case "loadfw_tcpclient":
                        MessageBox.Show("Обновление прошивки завершено успешно." + Environment.NewLine + "На терминал будет отправлена команда перезапуска.", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        mainForm.CurrentInterraction.Reset();
                        mainForm.AddToLog("На терминал " + mainForm.CurrentInterraction.CurrentDevice.GetIMEI() + " отправлена команда перезапуска.");
                        break;
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При заливке прошивки произошла ошибка: " + ex.ToString());
            }
        }

        /// <summary>
        /// Same flow as LoadFirmware, but awaits UploadFirmWareAsync. Its marker check covers only
        /// loadfw_tcp and loadfw_usb, so any other non-empty marker, loadfw_tcpclient included,
        /// uploads without a channel check and gets no completion message. Exceptions raised before
        /// or after the await are logged by the catch.
        /// </summary>
        private async void LoadFirmwareAsync()
        {
            try
            {
                if (marker == string.Empty)
                {
                    mainForm.AddToLog("Маркер на загрузку ПО в файле интерфейса пуст: не ясно, какая кнопка загрузки прошивки нажата");
                    return;
                }

                switch (marker)
                {
                    case "loadfw_tcp":
                        if (mainForm.CurrentInterraction.ChannelType != FortChanneltype.Tcp)
                        {
                            MessageBox.Show("Необходимо подключить терминал по TCP", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        break;
                    case "loadfw_usb":
                        if (mainForm.CurrentInterraction.ChannelType != FortChanneltype.Usb)
                        {
                            MessageBox.Show("Необходимо подключить терминал по USB", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        break;
                }

                var openFileDialog = new OpenFileDialog();

                if (mainForm.CurrentInterraction.IsEraGlonassTerminal)
                {
                    openFileDialog.Filter = "Device Firmware|*.sbin";
                }
                else if (mainForm.CurrentInterraction.IsFort114sTerminal())
                {
                    openFileDialog.Filter = "Device Secured Firmware|*.sbin";
                }
                else if (mainForm.CurrentInterraction.IsFort114mTerminal())
                {
                    openFileDialog.Filter = "Device Secured Firmware|*.sbin";
                }
                else if (mainForm.CurrentInterraction.IsFort114plusTerminal())
                {
                    openFileDialog.Filter = "Device Secured Firmware|*.sbin";
                }
                else
                {
                    openFileDialog.Filter = "Device Firmware|*.bin";
                }

                openFileDialog.Title = "Выберите файл с прошивкой терминала";
                if (openFileDialog.ShowDialog() != DialogResult.OK || openFileDialog.FileName == string.Empty)
                {
                    return;
                }

                var firmWareContents = File.ReadAllBytes(openFileDialog.FileName);

                if (!await mainForm.CurrentInterraction.UploadFirmWareAsync(firmWareContents, openFileDialog.FileName))
                {
                    return;
                }

                switch (marker)
                {
                    case "loadfw_usb":
                        MessageBox.Show("Обновление прошивки завершено успешно." + Environment.NewLine + "Необходимо отключить USB, выключить внешнее питание и отсоединить батарею." + Environment.NewLine + "Подключить USB снова можно только спустя 15-20 секунд после подачи питания.", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                    case "loadfw_tcp":
                        MessageBox.Show("Обновление прошивки завершено успешно." + Environment.NewLine + "На терминал будет отправлена команда перезапуска.", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        mainForm.CurrentInterraction.Reset();
                        mainForm.AddToLog("На терминал " + mainForm.CurrentInterraction.CurrentDevice.GetIMEI() + " отправлена команда перезапуска.");
                        break;
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При заливке прошивки произошла ошибка: " + ex.ToString());
            }
        }

        private void RequestBluetoothParameters()
        {
            try
            {
                // Clears the Bluetooth scanner boxes first, so no earlier results stay on screen
                // whether the new request succeeds or fails.
                mainForm.MainTabControl.ClearGroupBoxes(TypeEnums.GroupBoxType.BluetoothScanner, false);

                // Success returns silently; every other result shows a box and logs its own
                // reason. The flag, flag-writing, display-box and unknown cases share one generic
                // message, so only the log tells them apart.
                switch (mainForm.MainTabControl.RequestAndShowBluetoothParams())
                {
                    case TypeEnums.BleScanRequestResult.Success:
                        return;
                    case TypeEnums.BleScanRequestResult.FlagNotFound:
                        MessageBox.Show("При запросе списка ближайших устройств с Bluetooth произошла внутренняя ошибка.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        mainForm.AddToLog("При запросе параметров Bluetooth-сканера произошла ошибка: не обнаружен 312 параметр.");
                        break;
                    case TypeEnums.BleScanRequestResult.DeviceNotFound:
                        MessageBox.Show("Потеряно устройство, подключенное к конфигуратору! Пожалуйста, проверьте наличие соединения с терминалом.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        mainForm.AddToLog("При запросе параметров Bluetooth-сканера произошла ошибка: не обнаружен терминал.");
                        break;
                    case TypeEnums.BleScanRequestResult.BluetoothParamNotFound:
                        MessageBox.Show("Не удалось получить информацию о состоянии Bluetooth. Пожалуйста, перезапустите терминал и попробуйте снова.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        mainForm.AddToLog("При запросе параметров Bluetooth-сканера произошла ошибка: параметр с состоянием Bluetooth не найден.");
                        break;
                    case TypeEnums.BleScanRequestResult.BluetoothOff:
                        MessageBox.Show("Bluetooth выключен. Пожалуйста, включите Bluetooth на соответствующей вкладке и запишите этот параметр в терминал. После этого данная операция будет доступна.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        mainForm.AddToLog("При запросе параметров Bluetooth-сканера произошла ошибка: Bluetooth выключен.");
                        break;
                    case TypeEnums.BleScanRequestResult.FlagWritingFailed:
                        MessageBox.Show("При запросе списка ближайших устройств с Bluetooth произошла внутренняя ошибка.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        mainForm.AddToLog("При запросе параметров Bluetooth-сканера произошла ошибка: не удалось записать 312 параметр.");
                        break;
                    case TypeEnums.BleScanRequestResult.DisplayBoxesNotFound:
                        MessageBox.Show("При запросе списка ближайших устройств с Bluetooth произошла внутренняя ошибка.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        mainForm.AddToLog("При запросе параметров Bluetooth-сканера произошла ошибка: не найдены поля для вывода информации.");
                        break;
                    case TypeEnums.BleScanRequestResult.Unknown:
                        MessageBox.Show("При запросе списка ближайших устройств с Bluetooth произошла внутренняя ошибка.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        mainForm.AddToLog("При запросе параметров Bluetooth-сканера произошла внутренняя ошибка, лог выведен выше.");
                        break;
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При запросе параметров Bluetooth-сканера произошла непредвиденная ошибка: " + ex.ToString());
                MessageBox.Show("При запросе параметров Bluetooth-сканера произошла непредвиденная ошибка.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ChangeDeviceOrientation()
        {
            try
            {
                // Needs a prev or next marker; an empty marker returns here and any other marker
                // returns in the switch, both without changing anything.
                if (marker == string.Empty) return;

                // Acts on the orientation item found by this button's TrackerVarId, not on the
                // button; if none is found the resulting exception is caught and logged.
                var tabItem = mainForm.MainTabControl.FindItemInProperTabItems(TrackerVarId, true);
                var val = tabItem.GetValue().GetUIntData();

                // Keeps the index within 0 to OrientationImagesCount - 1. With four images: prev
                // at 0 stays 0, next at 1 gives 2, next at 3 stays 3.
                switch (marker)
                {
                    case "prev":
                        if (val > 0)
                        {
                            val--;
                        }
                        break;
                    case "next":
                        if (val < FCorientationPicture.OrientationImagesCount - 1)
                        {
                            val++;
                        }
                        break;
                    default:
                        return;
                }

                var bytes = new List<byte>();
                // The index is sent as the two bytes of a ushort, e.g. 2 becomes 02 00 on a
                // little-endian machine, and the item is colored as changed so the new value
                // stands out as not yet written.
                bytes.AddRange(BitConverter.GetBytes((ushort)val));
                tabItem.SetValue(bytes, TrackerVarId);
                tabItem.SetBackColor(ChangedColor);
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При изменении ориентации терминала произошла ошибка: " + ex.ToString());
            }
        }

		private void Calibrate()
		{
			// Only driving_style and road_accident do anything; any other marker returns with no
			// feedback.
			switch (marker)
			{
				case "driving_style":
					try
					{
						var calibaration = new Calibration();
						calibaration.ShowDialog();
					}
					catch (Exception ex)
					{
						mainForm.AddToLog("При калибровке в стиле вождения произошла ошибка: " + ex.ToString());
					}

					break;

				case "road_accident":
					try
					{
						// Reset and set up for this run; a full successful run calls Increment
						// nineteen times before the final Clear, and every early exit clears the
						// bar as well.
						mainForm.MainProgressBar.Clear();
						mainForm.MainProgressBar.SetMinMaxAndValue(0, 20);
						mainForm.MainProgressBar.Increment();

						// The flag parameter is zeroed first; if that write fails, the run stops
						// with an error box and a log entry before the calibration command is
						// sent.
						var varId = new VarIdClass(VarId.RdCalibrFlag);
						varId.SetUShortData(0);
						if (!mainForm.CurrentInterraction.SetParamValue(varId))
						{
							MessageBox.Show("При калибровке произошла ошибка: не удалось задать " + varId.Id + " параметр.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
							mainForm.AddToLog("Ошибка при калибровке: не удалось задать " + varId.Id + " параметр.");
							mainForm.MainProgressBar.Clear();
                            return;
						}

						mainForm.MainProgressBar.Increment();

						// The calibration command itself; a failed write is logged and the bar
						// cleared, but unlike the flag write no message box is shown.
						var calibrVarId = new VarIdClass(VarId.RoadAccidentCalibration);
						calibrVarId.SetUShortData(0);
						if (!mainForm.CurrentInterraction.SetParamValue(calibrVarId))
						{
							mainForm.AddToLog("Ошибка при калибровке: не удалось задать " + calibrVarId.Id + " команду.");
							mainForm.MainProgressBar.Clear();
                            return;
						}

							// About eight seconds of waiting, one progress step per second;
							// Thread.Sleep blocks the calling thread for the whole time.
							for (var i = 0; i < 8; i++)
							{
								mainForm.MainProgressBar.Increment();
								System.Threading.Thread.Sleep(1000);
							}

							mainForm.MainProgressBar.Increment();
                            // Checks run in the order g-force, roll, pitch, yaw; the first failure
                            // clears the bar and stops, and each check has already shown its own
                            // message.
                            if (!RequestAndCheckGForce(VarId.RdCalibrFlag))
                            {
                                mainForm.MainProgressBar.Clear();
                                return;
                            }

							mainForm.MainProgressBar.Increment();
							if (!RequestAndCheckAngle(VarId.CalibratedRollAngle))
                            {
                                mainForm.MainProgressBar.Clear();
                                return;
                            }

							mainForm.MainProgressBar.Increment();
                            if (!RequestAndCheckAngle(VarId.CalibratedPitchAngle))
                            {
                                mainForm.MainProgressBar.Clear();
                                return;
                            }

							mainForm.MainProgressBar.Increment();
							mainForm.MainProgressBar.Increment();
                            if (!RequestAndCheckAngle(VarId.YawCalibratedValue))
                            {
                                mainForm.MainProgressBar.Clear();
                                return;
                            }

							mainForm.MainProgressBar.Increment();
							// After validation the four values are requested again to display
							// them; each call's success flag is kept separately.
							bool resRoll = mainForm.RequestAndShowParam(VarId.CalibratedRollAngle);
							mainForm.MainProgressBar.Increment();
							bool resPitch = mainForm.RequestAndShowParam(VarId.CalibratedPitchAngle);
							mainForm.MainProgressBar.Increment();
							bool resGForce = mainForm.RequestAndShowParam(VarId.RdCalibrFlag);
							mainForm.MainProgressBar.Increment();
                            bool resYaw = mainForm.RequestAndShowParam(VarId.YawCalibratedValue);
							mainForm.MainProgressBar.Clear();

							// All four display requests have already run, so the success message
							// needs every one of them to have succeeded; any single false shows
							// the error box.
							if (resRoll & resPitch & resGForce & resYaw)
							{
								MessageBox.Show("Калибровка успешно завершена.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Information);
							}
							else
							{
								MessageBox.Show("При калибровке произошла ошибка: не удалось запросить результаты калибровки.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
					}
					catch (Exception ex)
					{
						// Exceptions anywhere in the sequence are logged, the bar is cleared and a
						// generic error box is shown.
						mainForm.AddToLog("При калибровке в регистрации ДТП произошла ошибка: " + ex.ToString());
						mainForm.MainProgressBar.Clear();
						MessageBox.Show("При калибровке произошла ошибка.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}

					break;
			}
		}

		/// <summary>
		/// Same sequences as Calibrate, with the checks and display requests awaited; the
		/// eight-second wait still uses Thread.Sleep. The calibration command is stored in the
		/// VarIdObject field, which ButtonClicked reads for its switches on later clicks. The
		/// checks pass true and the display requests pass false as their second argument.
		/// </summary>
		private async void CalibrateAsync()
		{
			switch (marker)
			{
				case "driving_style":
					try
					{
						var calibration = new Calibration();
						calibration.ShowDialog();
					}
					catch (Exception ex)
					{
						mainForm.AddToLog("При калибровке в стиле вождения произошла ошибка: " + ex.ToString());
					}

					break;

				case "road_accident":
					try
					{
						mainForm.MainProgressBar.Clear();
						mainForm.MainProgressBar.SetMinMaxAndValue(0, 20);
						mainForm.MainProgressBar.Increment();

						var flagVarId = new VarIdClass(VarId.RdCalibrFlag);
						flagVarId.SetUShortData(0);
						if (!mainForm.CurrentInterraction.SetParamValue(flagVarId))
						{
							MessageBox.Show("При калибровке произошла ошибка: не удалось задать " + flagVarId.Id + " параметр.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
							mainForm.AddToLog("Ошибка при калибровке: не удалось задать " + flagVarId.Id + " параметр.");
							mainForm.MainProgressBar.Clear();
							return;
						}

						mainForm.MainProgressBar.Increment();

						VarIdObject = new VarIdClass(VarId.RoadAccidentCalibration);
						VarIdObject.SetUShortData(0);
						if (!mainForm.CurrentInterraction.SetParamValue(VarIdObject))
						{
							mainForm.AddToLog("Ошибка при калибровке: не удалось задать " + VarIdObject.Id + " команду.");
							mainForm.MainProgressBar.Clear();
							return;
						}

						for (var step = 0; step < 8; step++)
						{
							mainForm.MainProgressBar.Increment();
							System.Threading.Thread.Sleep(1000);
						}

						mainForm.MainProgressBar.Increment();
						if (!await RequestAndCheckGForceAsync(VarId.RdCalibrFlag))
						{
							mainForm.MainProgressBar.Clear();
							return;
						}

						mainForm.MainProgressBar.Increment();
						if (!await RequestAndCheckAngleAsync(VarId.CalibratedRollAngle))
						{
							mainForm.MainProgressBar.Clear();
							return;
						}

						mainForm.MainProgressBar.Increment();
						if (!await RequestAndCheckAngleAsync(VarId.CalibratedPitchAngle))
						{
							mainForm.MainProgressBar.Clear();
							return;
						}

						mainForm.MainProgressBar.Increment();
						mainForm.MainProgressBar.Increment();
						if (!await RequestAndCheckAngleAsync(VarId.YawCalibratedValue))
						{
							mainForm.MainProgressBar.Clear();
							return;
						}

						mainForm.MainProgressBar.Increment();
						bool rollShown = await mainForm.RequestAndShowParamAsync(VarId.CalibratedRollAngle, false);
						mainForm.MainProgressBar.Increment();
						bool pitchShown = await mainForm.RequestAndShowParamAsync(VarId.CalibratedPitchAngle, false);
						mainForm.MainProgressBar.Increment();
						bool gForceShown = await mainForm.RequestAndShowParamAsync(VarId.RdCalibrFlag, false);
						mainForm.MainProgressBar.Increment();
						bool yawShown = await mainForm.RequestAndShowParamAsync(VarId.YawCalibratedValue, false);
						mainForm.MainProgressBar.Clear();

						if (rollShown & pitchShown & gForceShown & yawShown)
						{
							MessageBox.Show("Калибровка успешно завершена.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Information);
						}
						else
						{
							MessageBox.Show("При калибровке произошла ошибка: не удалось запросить результаты калибровки.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
					catch (Exception ex)
					{
						mainForm.AddToLog("При калибровке в регистрации ДТП произошла ошибка: " + ex.ToString());
						mainForm.MainProgressBar.Clear();
						MessageBox.Show("При калибровке произошла ошибка.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}

					break;
			}
		}

        /// <summary>
        /// Shown for any g-force check failure; the message points to a missing ignition as a
        /// possible cause.
        /// </summary>
        private void ShowCalibrationErrorGForce()
        {
            MessageBox.Show("При калибровке произошла ошибка. Возможно, нет зажигания. Пожалуйста, проверьте его наличие и повторите попытку.", "Ошибка");
        }
        /// <summary>
        /// Accepts the reading only within 6% of 980 on either side, bounds excluded: 980 / 100 =
        /// 9.8, 6 × 9.8 = 58.8, so the open range is 921.2 to 1038.8. A reading of 1000 passes; 921
        /// and 1040 fail.
        /// </summary>
        private bool RequestAndCheckGForce(VarId id)
        {
            try
            {
                var resGforce = mainForm.CurrentInterraction.RequestParamValue(id);
                // No response counts as a failed check and shows the g-force message.
                if (resGforce == null)
                {
                    ShowCalibrationErrorGForce();
                    return false;
                }

                var gforce = resGforce.GetUIntData();
                double egPattern = 980;
                double egPattern1Percent = egPattern / 100;
                double egActual = Convert.ToDouble(gforce);
                if (egPattern + 6 * egPattern1Percent > egActual && egPattern - 6 * egPattern1Percent < egActual)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // After an exception, a generic error box is shown and execution still falls
                // through to the g-force message below, so the user sees two boxes.
                mainForm.AddToLog("При калибровке ускорения свободного падения в регистрации ДТП  произошла ошибка: " + ex.ToString());
                MessageBox.Show("При калибровке произошла ошибка.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Out-of-range readings reach this point too.
            ShowCalibrationErrorGForce();
            return false;
        }

        /// <summary>
        /// Same test and messages as RequestAndCheckGForce, using the awaited request with true as
        /// its second argument.
        /// </summary>
        private async Task<bool> RequestAndCheckGForceAsync(VarId id)
        {
            try
            {
                var gforceParam = await mainForm.CurrentInterraction.RequestParamValueAsync(id, true);
                if (gforceParam == null)
                {
                    ShowCalibrationErrorGForce();
                    return false;
                }

                var gforce = gforceParam.GetUIntData();
                double egPattern = 980;
                double egPattern1Percent = egPattern / 100;
                double egActual = Convert.ToDouble(gforce);
                if (egPattern + 6 * egPattern1Percent > egActual && egPattern - 6 * egPattern1Percent < egActual)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При калибровке ускорения свободного падения в регистрации ДТП  произошла ошибка: " + ex.ToString());
                MessageBox.Show("При калибровке произошла ошибка.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            ShowCalibrationErrorGForce();
            return false;
        }

        /// <summary>
        /// Requests an angle and passes it to CheckInterval. No response and an out-of-range angle
        /// each show their own box, while an exception is only logged; every path except a passing
        /// check returns false.
        /// </summary>
        private bool RequestAndCheckAngle(VarId id)
        {
            try
            {
                var resAngle = mainForm.CurrentInterraction.RequestParamValue(id);
                if (resAngle == null)
                {
                    MessageBox.Show("При калибровке не удалось запросить угол для проверки рассчитанных значений.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                if (CheckInterval(resAngle.GetUIntData()))
                {
                    return true;
                }
                MessageBox.Show("При калибровке полученный угол вышел за пределы допустимых значений.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                mainForm.AddToLog($"При калибровке угла {id} в регистрации ДТП произошла ошибка: " + ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Same test and messages as RequestAndCheckAngle, using the awaited request with true as
        /// its second argument.
        /// </summary>
        private async Task<bool> RequestAndCheckAngleAsync(VarId id)
        {
            try
            {
                var angleParam = await mainForm.CurrentInterraction.RequestParamValueAsync(id, true);
                if (angleParam == null)
                {
                    MessageBox.Show("При калибровке не удалось запросить угол для проверки рассчитанных значений.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                if (CheckInterval(angleParam.GetUIntData()))
                {
                    return true;
                }
                MessageBox.Show("При калибровке полученный угол вышел за пределы допустимых значений.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                mainForm.AddToLog($"При калибровке угла {id} в регистрации ДТП произошла ошибка: " + ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Accepts angles close to zero on either side of the 360 wrap: 0 to 15 or 345 to 360,
        /// bounds included. For example 10 and 350 pass, 16 and 180 fail.
        /// </summary>
        private bool CheckInterval(uint value)
		{
            if (value >= 0 && value <= 15 || value >= 345 && value <= 360)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Writes the value 7 to DrStyleResetAcc; a failed write shows an error box, a successful
		/// one shows nothing.
		/// </summary>
		private void ResetMaxAccelerations()
		{
			var varId = new VarIdClass(VarId.DrStyleResetAcc);
			varId.SetUShortData(7);
			if (!mainForm.CurrentInterraction.SetParamValue(varId))
			{
				MessageBox.Show("При сбросе максимальных ускорений произошла ошибка", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
			}
		}

		/// <summary>
		/// Writes the value 8 to DrStyleApplyAcc; unlike ResetMaxAccelerations, success is
		/// confirmed with an information box.
		/// </summary>
		private void ApplyAccParams()
		{
			var varId = new VarIdClass(VarId.DrStyleApplyAcc);
			varId.SetUShortData(8);
			if (!mainForm.CurrentInterraction.SetParamValue(varId))
			{
				MessageBox.Show("При применении настроек стиля вождения произошла ошибка", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
			}
            MessageBox.Show("Настройки ориентации, стиля вождения и режима обучения были успешно применены.", "Успех", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Returns whatever Button the field holds, which after GetControl is the one placed on the
		/// panel.
		/// </summary>
		public override Control GetVarDataControl()
		{
			return button;
		}

		#endregion

		#region PrivateMethods

		private void ResetAccValues()
		{
			// Collects every NumericUpDown item on the driving-style tab and clears each one;
			// other item types on that tab are left untouched.
			var items = mainForm.GetTabPage(TabPages.DrivingStyle)?.GetProperTabItems().FindAll(x => x.Type == TypeEnums.ItemType.NumericUpDown);

			foreach (var item in items)
			{
				item.ClearParam();
			}
		}

		private void PasteCurrentDate()
		{
			// Finds the item with id RFrameLen on the Common tab, uses it as a rich text box and
			// pastes the current local time as day.month.year and a 24-hour time with seconds,
			// under Russian labels.
			var varIdItem = mainForm.GetTabPage(TabPages.Common)?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.RFrameLen);
			(varIdItem as FCrichTextBox).Paste(DateTime.Now.ToString("Дата: dd.MM.yyyy Время: HH:mm:ss"));
		}

		private void WriteCANCFG()
		{
			// Checked here because this action is dispatched from the first switch in
			// ButtonClicked, which skips the general connection check.
			if (!mainForm.CurrentInterraction.DeviceConnected)
			{
				mainForm.CurrentInterraction.ShowNotConnected();
				return;
			}

			/**
			 typedef struct {
			 uint32_t  atr_id;
			 uint32_t  atr_mask;
			 uint8_t   period_ticks;
			 uint8_t   save_period_s;
			 uint32_t  options;
			 uint32_t  reserved;
			 uint32_t  vendor_options;
			 uint16_t  vendor_options_ex;
			 uint8_t   reserved1;
			 uint8_t   reserved2[5];
			 } car_atr_cfg_t;
			 */

			var curPage = mainForm.GetSubtabPage(TabPages.InOuts, SubtabPages.NewCAN);

			// The selected example number picks the target parameter at the end: number 2 writes
			// CAN_VALUE_CFG_2.
			var number = ((FCnumericUpDown)curPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.CanExampleNumber)).GetNumericUpDownValue();
			// The record is 30 bytes in the struct order above: id 4, mask 4, period 1, save
			// period 1, options 4, reserved 4, vendor options 4, then 8 trailing bytes. Each
			// insert is at start = list.Count, the end of the list, so every step simply appends.
			var list = new List<byte>(30);
			var start = 0;
			// Id and mask arrive low byte first, matching the uint32 fields.
			var atrIdBytes = GetIDorMaskBytes(VarId.CanAttrId);
			list.InsertRange(start, atrIdBytes);

			start = list.Count;
			var atrMaskBytes = GetIDorMaskBytes(VarId.CanAttrMask);
			list.InsertRange(start, atrMaskBytes);

			start = list.Count;
			var periodTicksVal = ((FCnumericUpDown) curPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.CanRetranslPeriod)).GetNumericUpDownValue();
			// Cast to one byte to fill the uint8 period_ticks field; save_period_s below is
			// handled the same way.
			list.Insert(start, (byte)periodTicksVal);

			start = list.Count;
			var savePeriodVal = ((FCnumericUpDown) curPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.CanSavingPeriod)).GetNumericUpDownValue();
			list.Insert(start, (byte)savePeriodVal);

			start = list.Count;
			// Four option bytes built from the NewCAN checkboxes and combo box.
			var optionsBytes = GetOptionsBytes();
			list.InsertRange(start, optionsBytes);

			start = list.Count;
			// reserved and vendor_options are both written as zero, four bytes each from
			// BitConverter.
			var reservedBytes = BitConverter.GetBytes((UInt32)0);
			list.InsertRange(start, reservedBytes);

			start = list.Count;
			var vendorOptionsBytes = BitConverter.GetBytes((UInt32)0);
			list.InsertRange(start, vendorOptionsBytes);

			start = list.Count;
			byte val = 0;
			// Eight zero bytes fill vendor_options_ex, reserved1 and reserved2, taking the count
			// from 22 to 30.
			for (var i = 0; i < 8; i++)//vendorOptionsEx[2], reserved1[1], reserved2[5]).
			{
				list.Insert(start, val);
				start = list.Count;
			}

			// Enum.Parse throws ArgumentException if VarId has no member for this number, and
			// nothing in this method catches it.
			var writeVarId = new VarIdClass((VarId)Enum.Parse(typeof(VarId), $"CAN_VALUE_CFG_{number}"));
			writeVarId.SetByteArrayData(list);
			mainForm.CurrentInterraction.SetParamValue(writeVarId);
		}

		/// <summary>
		/// Получение части последовательности байтов для CAN из CanAttrId или CanAttrMask из строки
		/// </summary>
		/// <param name="varId"></param>
		/// <returns></returns>
		private byte[] GetIDorMaskBytes(VarId varId)
		{
			var curPage = mainForm.GetSubtabPage(TabPages.InOuts, SubtabPages.NewCAN);
			var text = ((FCtextEdit)curPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == varId)).GetText();
			var bytes = new List<byte>();

			// Empty text is treated as zero. Shorter text is left-padded to eight hex digits and
			// only the first eight characters are read: 1A2B becomes 00001A2B, giving 00 00 1A 2B,
			// while a nine-digit text loses its last digit.
			if (string.IsNullOrEmpty(text))
			{
				text = "00000000";
			}

			text = text.PadLeft(8, '0');
			for (var i = 0; i < 8; i += 2)
			{
				var byteHalf = text.Substring(i, 2);
				// Each pair of characters is parsed as hex; a non-hex character makes
				// Convert.ToByte throw FormatException.
				bytes.Add(Convert.ToByte(byteHalf, 16));
			}

			// Reversing puts the lowest byte first: 00 00 1A 2B becomes 2B 1A 00 00, the in-memory
			// order of a little-endian uint32.
			bytes.Reverse();
			return bytes.ToArray();
		}

		private byte[] GetOptionsBytes()
		{
			var curPage = mainForm.GetSubtabPage(TabPages.InOuts, SubtabPages.NewCAN);
			// 32 bits for the four-byte options field; byteIndex counts bits, not bytes, and
			// advances once per bit written.
			var bits = new System.Collections.BitArray(32);
			var byteIndex = 0;

			// 0й бит активен - вкл. передачу в CAN
			var isOperable = ((FCcheckBox)curPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.CanIsOperable)).IsChecked();
			// Bit 0 mirrors the operable checkbox.
			bits[byteIndex++] = isOperable;

			// 1й бит выбор нетипового протокола
			var isUntypical = ((FCcomboBox) curPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.CanUntypicalProtocol)).GetSelectedValue() == 1;
			// Combo value 1 sets the bit; any other value clears it.
			bits[byteIndex++] = isUntypical;

			// 2й-4й биты (3 бита) 
			byte firstThreeBits = 0x00;
			// Bits 2 to 10 are copied from zero bytes in three groups of three, so they are always
			// written as false.
			System.Collections.BitArray ba = new System.Collections.BitArray(new[] { firstThreeBits });
			for (int i = 0; i < 3; i++)
			{
				bits[byteIndex++] = ba[i];
			}

			// 5й-7й биты (3 бита) зарезервированы 
			byte reservedFirstThreeBits = 0x00;
			ba = new System.Collections.BitArray(new[] { reservedFirstThreeBits });
			for (int i = 0; i < 3; i++)
            {
				bits[byteIndex++] = ba[i];
			}

			// 8й-10й биты (3 бита) зарезервированы 
			byte reservedSecondThreeBits = 0x00;
			ba = new System.Collections.BitArray(new[] { reservedSecondThreeBits });
			for (int i = 0; i < 3; i++)
			{
				bits[byteIndex++] = ba[i];
			}

			// 11й бит - индивидуальная проверка атрибутов
			var atrCheck = ((FCcheckBox)curPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.CanAttrsCheckIndividually)).IsChecked();
			// Bit 11 mirrors the individual attribute check box.
			bits[byteIndex++] = atrCheck;

			// 12й бит - поддержка реакции на ДТП
			var crashReactSupport = ((FCcheckBox)curPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.CrashReactionSupportValue)).IsChecked();
			// Bits 13 to 31 are never set and stay false. Example: operable, untypical and
			// individual check on give bytes 03 08 00 00, since bit 11 is bit 3 of the second
			// byte.
			bits[byteIndex++] = crashReactSupport;

			// 13й бит зарезервирован

			// 14й бит зарезервирован

			return GetBytesFromBitArray(bits);
		}

		/// <summary>
		/// BitArray.CopyTo packs bit 0 into the lowest bit of the first byte, so the 32-bit options
		/// array yields four bytes; a bit count that is not a multiple of 8 throws.
		/// </summary>
		private byte[] GetBytesFromBitArray(System.Collections.BitArray bitArray)
		{
			byte[] bytes = new byte[bitArray.Count / 8];
			if (bitArray.Count % 8 != 0)
			{
				throw new Exception("Bits to bytes convert error");
			}
			bitArray.CopyTo(bytes, 0);
			return bytes;
		}

		/// <summary>
		/// Fills the NewCAN subtab from a CAN_VALUE_CFG_n record, requested from the device when
		/// readedBytes is null and taken from the given bytes otherwise. Offsets follow the same
		/// 30-byte layout that WriteCANCFG builds.
		/// </summary>
		private void ReadCANCFG(List<byte> readedBytes = null)
		{
			// The connection is required even when bytes are passed in.
			if (!mainForm.CurrentInterraction.DeviceConnected)
			{
				mainForm.CurrentInterraction.ShowNotConnected();
				return;
			}
			/**
			typedef struct {
			uint32_t  atr_id;
			uint32_t  atr_mask;
			uint8_t   period_ticks;
			uint8_t   save_period_s;
			uint32_t  options;
			uint32_t  reserved;
			uint32_t  vendor_options;
			uint16_t  vendor_options_ex;
			uint8_t   reserved1;
			uint8_t   reserved2[5];
			} car_atr_cfg_t;
			*/

			var curPage = mainForm.GetSubtabPage(TabPages.InOuts, SubtabPages.NewCAN);
			// The same example number used for writing selects which record to read; Enum.Parse
			// throws if no matching member exists.
			var number = ((FCnumericUpDown)curPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.CanExampleNumber)).GetNumericUpDownValue();
			var varId = (VarId)Enum.Parse(typeof(VarId), $"CAN_VALUE_CFG_{number}");
			List<byte> result;
			byte[] arr;
			if (readedBytes == null)
            {
                // A missing response leaves result null; arr copies the bytes so single fields can
                // be read by index.
                result = mainForm.CurrentInterraction.RequestParamValue(varId)?.GetBytes();
				arr = result?.ToArray();
            }
            else
            {
				result = readedBytes;
				arr = readedBytes.ToArray();
            }

			// Fewer than 30 bytes would run past the fixed offsets below, so such a record is only
			// logged and nothing in the UI changes.
			if (result == null || result.Count < 30)
			{
				mainForm.AddToLog("Не удалось прочитать конфигурацию CAN: ответ терминала пуст или неполон.");
				return;
			}

			var i = 0;
			// Offsets used: id 0-3, mask 4-7, period 8, save period 9, options 10-13, reserved
			// 14-17, vendor options 18-21, trailing bytes 22-29.
			var listAtrId = result.GetRange(i, 4);
			i += 4;
			SetIDorMask(VarId.CanAttrId, listAtrId);

			var listAtrMask = result.GetRange(i, 4);
			i += 4;
			SetIDorMask(VarId.CanAttrMask, listAtrMask);

			// Single-byte fields go straight into their numeric boxes.
			byte periodTicks = arr[i++];
            ((FCnumericUpDown) curPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.CanRetranslPeriod)).SetNumericValue(periodTicks);
			byte savePeriod = arr[i++];
            ((FCnumericUpDown) curPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.CanSavingPeriod)).SetNumericValue(savePeriod);

			var options = result.GetRange(i, 4);
			i += 4;
			// The options bytes drive the checkboxes and the combo box.
			ParseOptions(options);

			var reserved = result.GetRange(i, 4);
			i += 4;

			var vendorOptions = result.GetRange(i, 4);
			i += 4;

			byte vendorOptionsExLeft = arr[i++];
			byte vendorOptionsExRight = arr[i++];
			byte reserved1 = arr[i++];
			byte reserved2a = arr[i++];
			byte reserved2b = arr[i++];
			byte reserved2c = arr[i++];
			byte reserved2d = arr[i++];
			byte reserved2e = arr[i++];
		}

		private void SetIDorMask(VarId varId, List<byte> val)
		{
			// GetRange hands over a copy, so this in-place reversal leaves the caller's record
			// unchanged. It restores text order: 2B 1A 00 00 becomes 00 00 1A 2B.
			val.Reverse();
			var str = FM.Digy.ByteConverter.GetHexString(val.ToArray());
			if (string.IsNullOrEmpty(str))
			{
				// An empty hex string is shown as FFFFFFFF.
				str = "FFFFFFFF";
			}
			var curPage = mainForm.GetSubtabPage(TabPages.InOuts, SubtabPages.NewCAN);
			((FCtextEdit)curPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == varId)).SetText(str);
		}

		private void ParseOptions(List<byte> bytes)
		{
			var curPage = mainForm.GetSubtabPage(TabPages.InOuts, SubtabPages.NewCAN);
			// BitArray reads bit 0 from the lowest bit of the first byte, matching
			// GetOptionsBytes, so 03 08 00 00 sets bits 0, 1 and 11.
			var bits = new System.Collections.BitArray(bytes.ToArray());
			// byteIndex skips bits 2 to 10 without reading them, then reads bits 11 and 12; higher
			// bits are ignored.
			var byteIndex = 0;

			// 0й бит
			((FCcheckBox)curPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.CanIsOperable)).SetChecked(bits[byteIndex++]);

			// 1й бит выбор нетипового протокола
			((FCcomboBox)curPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.CanUntypicalProtocol)).SetSelectedVal(bits[byteIndex++] ? "1" : "0");

			// 2й-4й биты 3 бита 
			byteIndex++; byteIndex++; byteIndex++;
			// 5й-7й биты 3 бита зарезервированы 
			byteIndex++; byteIndex++; byteIndex++;
			// 8й-10й биты 3 бита зарезервированы 
			byteIndex++; byteIndex++; byteIndex++;
			// 11й бит - индивидуальная проверка атрибутов
			((FCcheckBox)curPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.CanAttrsCheckIndividually)).SetChecked(bits[byteIndex++]);

			// 12й бит - поддержка реакции на ДТП
			((FCcheckBox)curPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.CrashReactionSupportValue)).SetChecked(bits[byteIndex++]);
			// 13й бит зарезервирован
			// 14й бит зарезервирован
		}

		#endregion
	}
}
