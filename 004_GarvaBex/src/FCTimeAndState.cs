/*
 * Builds one table row for the terminal's time and status: a text box with the device time, a
 * clock picture that starts a PC-to-terminal time sync, and six labelled lamps for external power,
 * battery, GSM, Bluetooth, GNSS and Wi-Fi. GetControl must run first, because it creates the text
 * box and lamps that SetStateValue later fills. SetStateValue writes the time, then passes each
 * string field of the ExtendedState to a per-lamp method. That method maps the code to a colour
 * and tooltip, and to grey with no text for anything it does not recognise. Parts of the row are
 * hidden depending on which device features are available.
 */
using System;
using System.Windows.Forms;

namespace GarvaBex
{
    public class FCTimeAndState : FCtabItem
    {
        /// <summary>
        /// This initial box lets SetStateValue set the time even before GetControl runs; GetControl
        /// then replaces it with the box it places in the row.
        /// </summary>
        private TextBox time = new TextBox();
        /// <summary>
        /// The lamp fields are created only in GetControl and stay null until it runs.
        /// </summary>
        private FCStateLamp ExternalPower;
        private FCStateLamp Battery;
        private FCStateLamp GSM;
        private FCStateLamp BLE;
        private FCStateLamp GNSS;
        private FCStateLamp WIFI;

        public override TableLayoutPanel GetControl(bool hideReadWriteButtons)
        {
            TableLayoutPanel tableRow = null;
            try
            {
                // Passing true means the base row carries no read/write buttons. Its contents and
                // column styles are then cleared so the row can be rebuilt from scratch.
                tableRow = base.GetControl(true); //с отключёнными кнопками
                tableRow.Controls.Clear();
                tableRow.ColumnStyles.Clear();
                // There are fifteen columns, one per control added below: the name label, the time
                // box, the sync picture, then a label and a lamp for each of the six indicators.
                // The index-based hiding further down relies on exactly this order.
                tableRow.ColumnCount = 15;

                TrackerVarLabel.Padding = new Padding(ItemPanelOffset, 0, 0, 0);
                tableRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ItemPanelTextWidth));
                tableRow.Controls.Add(TrackerVarLabel);

                time = new TextBox
                {
                    Name = "time" + TrackerVarId,
                    Height = PanelHeight,
                    Width = 150,
                    Dock = DockStyle.Left
                };
                // Each ColumnStyle is added right before its control, so the style index always
                // equals the control index; index 2 is the sync picture.
                tableRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150));
                tableRow.Controls.Add(time);

                // This tooltip serves only the sync picture and stays up 4 s, against 3 s for the
                // lamps' own tooltips.
                ToolTip infoTip = new ToolTip();
                infoTip.AutoPopDelay = 4000;
                infoTip.InitialDelay = 300;
                infoTip.ReshowDelay = 500;
                tableRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 23));
                var syncTimePicture = new PictureBox
                {
                    Image = Properties.Resources.time_sync,
                    Width = 22,
                    Height = 22,
                    Anchor = AnchorStyles.Left,
                    SizeMode = PictureBoxSizeMode.CenterImage,
                    Margin = new Padding(2,0,0,0)
                };
                tableRow.Controls.Add(syncTimePicture);
                infoTip.SetToolTip(syncTimePicture, "Синхронизировать время в терминале с помощью времени на ПК");
                // A click calls TimeSync.Perform directly; nothing in this class refreshes the
                // time box afterwards.
                syncTimePicture.Click += SyncTimePicture_Click;

                // Each label column is one pixel wider than the label's Width. Each lamp column is
                // 22 px for a 16 px lamp box.
                tableRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 41));
                tableRow.Controls.Add(new Label
                {
                    Text = "PWR:",
                    AutoSize = true,
                    Name = "PwrLabel" + TrackerVarId,
                    Width = 40,
                    Dock = DockStyle.Left,
                    TextAlign = System.Drawing.ContentAlignment.MiddleRight,
                    Margin = new Padding(5,0,0,0)
                });
                ExternalPower = new FCStateLamp();
                tableRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
                tableRow.Controls.Add(ExternalPower.Lamp);

                tableRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 36));
                tableRow.Controls.Add(new Label
                {
                    Text = "BAT:",
                    AutoSize = true,
                    Name = "BatLabel" + TrackerVarId,
                    Width = 35,
                    Dock = DockStyle.Left,
                    TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                    Margin = new Padding(5,0,0,0)
                });
                Battery = new FCStateLamp();
                tableRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
                tableRow.Controls.Add(Battery.Lamp);

                tableRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 39));
                tableRow.Controls.Add(new Label
                {
                    Text = "GSM:",
                    AutoSize = true,
                    Name = "GsmLabel" + TrackerVarId,
                    Width = 38,
                    Dock = DockStyle.Left,
                    TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                    Margin = new Padding(5,0,0,0)
                });
                GSM = new FCStateLamp();
                tableRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
                tableRow.Controls.Add(GSM.Lamp);

                tableRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 36));
                tableRow.Controls.Add(new Label
                {
                    Text = "BLE:",
                    AutoSize = true,
                    Name = "BleLabel" + TrackerVarId,
                    Width = 35,
                    Dock = DockStyle.Left,
                    TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                    Margin = new Padding(5,0,0,0)
                });
                BLE = new FCStateLamp();
                tableRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
                tableRow.Controls.Add(BLE.Lamp);
                tableRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 46));
                tableRow.Controls.Add(new Label
                {
                    Text = "GNSS:",
                    AutoSize = true,
                    Name = "GnssLabel" + TrackerVarId,
                    Width = 45,
                    Dock = DockStyle.Left,
                    TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                    Margin = new Padding(5,0,0,0)
                });
                GNSS = new FCStateLamp();
                tableRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
                tableRow.Controls.Add(GNSS.Lamp);

                tableRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 38));
                tableRow.Controls.Add(new Label
                {
                    Text = "WIFI:",
                    AutoSize = true,
                    Name = "WifiLabel" + TrackerVarId,
                    Width = 37,
                    Dock = DockStyle.Left,
                    TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                    Margin = new Padding(5,0,0,0)
                });
                WIFI = new FCStateLamp();
                tableRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
                tableRow.Controls.Add(WIFI.Lamp);

                // Without extended state support, every control from index 2 on is hidden: the
                // sync picture and all 12 indicator labels and lamps. Only the name label and the
                // time box remain.
                if (!FCrequestStateButton.ExtendedStateExists())
                {
                    for (int i = 2; i < tableRow.Controls.Count; i++)
                    {
                        tableRow.Controls[i].Visible = false;
                    }
                }

                // When time sync is unavailable, the sync column and its picture are shrunk to
                // zero width rather than removed, so the indices of the later columns stay the
                // same.
                if (!TimeSync.IsAvailable())
                {
                    tableRow.ColumnStyles[2].Width = 0;
                    tableRow.Controls[2].Width = 0;
                }

                // For any hardware string other than "05.30", the last two controls (the WIFI
                // label and its lamp) are hidden. Their absolute columns keep their 38 + 22 px.
                if (mainForm.CurrentInterraction.GetHW() != "05.30")
                {
                    for (int i = tableRow.Controls.Count - 2; i < tableRow.Controls.Count; i++)
                    {
                        tableRow.Controls[i].Visible = false;
                    }
                }

                // ItemPanel is set only when the whole row was built. On an exception the error is
                // logged and null is returned, and ItemPanel keeps its previous value.
                this.ItemPanel = tableRow;
            }
            catch (Exception e)
            {
                mainForm.AddToLog(string.Format("Произошла ошибка при формировании строки тестов: {0}", e.ToString()));
                return null;
            }
            return tableRow;
        }

        private void SyncTimePicture_Click(object sender, EventArgs e)
        {
            TimeSync.Perform();
        }

        /// <summary>
        /// The date always goes into the time box, while a null exState leaves every lamp as it
        /// was. Any exception, for example a lamp field still null because GetControl never ran, is
        /// logged and the row is tinted IncorrectReadedColor.
        /// </summary>
        public override void SetStateValue(string date, ExtendedState exState)
        {
            try
            {
                time.Text = date;
                if (exState == null)
                {
                    return;
                }
               
                // Both power lamps read LedPWR but react to different codes: external power turns
                // red for 1 or 3, the battery turns red for 2 or 3. For example, "2" gives a green
                // power lamp and a red battery lamp, while "3" turns both red.
                SetLampForExternalPower(exState.LedPWR);
                SetLampForBattery(exState.LedPWR);
                SetLampForGSM(exState.LedCOMGSM);
                SetLampForWifi(exState.LedCOMWIFI);
                SetLampForBluetooth(exState.LedCOMBLE);
                SetLampForGPS(exState.LedGNSS);
               
            }
            catch (Exception error)
            {
                mainForm.AddToLog(string.Format("Ошибка при присвоении статуса переменной id={0}: {1}", TrackerVarId, error.ToString()));
                SetBackColor(IncorrectReadedColor);
            }

        }

        /// <summary>
        /// Codes 0 and 2 show external power present (green), 1 and 3 show it absent (red).
        /// Anything else, null included, since a switch on a null string goes to default, gives a
        /// grey lamp with an empty tooltip.
        /// </summary>
        private void SetLampForExternalPower(string val)
        {
            switch (val)
            {

                case "0":
                case "2":
                    ExternalPower.ChangeLampState("Внешнее питание", LampColor.Green);
                    break;
                case "1":
                case "3":
                    ExternalPower.ChangeLampState("Внешнее питание отсутствует", LampColor.Red);
                    break;
                default:
                    ExternalPower.ChangeLampState("", LampColor.Grey);
                    break;
            }
        }

        /// <summary>
        /// Codes 0 and 1 show a healthy battery in green, and 2 and 3 show a faulty, missing or
        /// unchecked battery in red; any other value is grey.
        /// </summary>
        private void SetLampForBattery(string val)
        {
            switch (val)
            {
                case "0":
                case "1":
                    Battery.ChangeLampState("Батарея исправна", LampColor.Green);
                    break;
                case "2":
                case "3":
                    Battery.ChangeLampState("Батарея неисправна, отсутствует или не проверена", LampColor.Red);
                    break;
                default:
                    Battery.ChangeLampState("", LampColor.Grey);
                    break;
            }
        }

        /// <summary>
        /// Codes 0 to 5 map as follows: off is grey, data sent is green, registered is yellow,
        /// registration lost is dark grey, and both a missing SIM and an unresponsive module are
        /// red. Unknown codes are also grey but carry an empty tooltip, so only hovering tells them
        /// apart from "0".
        /// </summary>
        private void SetLampForGSM(string val)
        {
            switch (val)
            {
                case "0":
                    GSM.ChangeLampState("GSM выключен", LampColor.Grey);
                    break;
                case "1":
                    GSM.ChangeLampState("Данные успешно переданы по GSM", LampColor.Green);
                    break;
                case "2":
                    GSM.ChangeLampState("Успешная регистрация в GSM сети", LampColor.Yellow);
                    break;
                case "3":
                    GSM.ChangeLampState("Регистрация в GSM сети потеряна", LampColor.GreyDark);
                    break;
                case "4":
                    GSM.ChangeLampState("SIM-карта не установлена", LampColor.Red);
                    break;
                case "5":
                    GSM.ChangeLampState("GSM модуль не отвечает", LampColor.Red);
                    break;
                default:
                    GSM.ChangeLampState("", LampColor.Grey);
                    break;
            }
        }

        /// <summary>
        /// Code 0 means off (grey), 1 connected (green) and 2 switched on without a connection
        /// (yellow); other codes give grey with no tooltip.
        /// </summary>
        private void SetLampForWifi(string val)
        {
            switch (val)
            {
                case "0":
                    WIFI.ChangeLampState("WIFI выключен", LampColor.Grey);
                    break;
                case "1":
                    WIFI.ChangeLampState("Установлено WIFI соединение", LampColor.Green);
                    break;
                case "2":
                    WIFI.ChangeLampState("WIFI включен", LampColor.Yellow);
                    break;
                default:
                    WIFI.ChangeLampState("", LampColor.Grey);
                    break;
            }
        }

        /// <summary>
        /// Besides 0 to 2, the string "16" is accepted: a link to the mobile configurator shows
        /// green, like a connected BLE device, but with its own tooltip. Codes 3 to 15 fall to the
        /// default grey.
        /// </summary>
        private void SetLampForBluetooth(string val)
        {
            switch (val)
            {
                case "0":
                    BLE.ChangeLampState("Bluetooth выключен", LampColor.Grey);
                    break;
                case "1":
                    BLE.ChangeLampState("Подключено хотя бы одно сконфигурированное BLE-устройство", LampColor.Green);
                    break;
                case "2":
                    BLE.ChangeLampState("Не подключено ни одного BLE-устройства", LampColor.Yellow);
                    break;
                case "16":
                    BLE.ChangeLampState("Установлено соединение с мобильным конфигуратором", LampColor.Green);
                    break;
                default:
                    BLE.ChangeLampState("", LampColor.Grey);
                    break;
            }
        }

        /// <summary>
        /// Code 0 is off (grey) and 1 a valid fix (green). Code 2 (invalid coordinates) and 3
        /// (coordinates and time both invalid) are yellow, and 4 (no reply from the module) is red.
        /// </summary>
        private void SetLampForGPS(string val)
        {
            switch (val)
            {
                case "0":
                    GNSS.ChangeLampState("GPS выключен", LampColor.Grey);
                    break;
                case "1":
                    GNSS.ChangeLampState("Координаты GPS валидны", LampColor.Green);
                    break;
                case "2":
                    GNSS.ChangeLampState("Координаты GPS не валидны", LampColor.Yellow);
                    break;
                case "3":
                    GNSS.ChangeLampState("Координаты GPS и время в терминале не валидны", LampColor.Yellow);
                    break;
                case "4":
                    GNSS.ChangeLampState("GPS модуль не отвечает", LampColor.Red);
                    break;
                default:
                    GNSS.ChangeLampState("", LampColor.Grey);
                    break;
            }
        }
    }
}
