/*
 * Shows a device status as a coloured lamp image beside a label on a panel row, with the mode
 * taken from the marker attribute of its configuration section. ParseItem stores the marker, and
 * GetControl builds the row with a fresh lamp and fresh tooltips. SetStateValue then picks a
 * per-marker handler that maps the status string to a colour and, for most markers, to new label
 * text. Every colour change goes through ChangeLampImage, which keeps CurrentLampColor in step
 * with the shown image so that repeated values do not reload the resource. ClearParam returns the
 * lamp to grey, and the jamming handler needs GetControl to have run first because the tooltips
 * are only created there.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using GarvaBex.Properties;

namespace GarvaBex {
    /// <summary>
    ///     Класс реализует функционал контролла-лампочки
    /// </summary>
    public class FClamp : FCtabItem {
        /// <summary>
        /// Stays empty until ParseItem finds a non-empty marker attribute; an empty marker sends
        /// every status to the on/off handler in SetStateValue.
        /// </summary>
        public string Marker = string.Empty;    // Маркер контролла
        /// <summary>
        /// Initialised here so that ClearParam can set an image even before GetControl replaces it
        /// with the picture box placed on the panel.
        /// </summary>
        private PictureBox lamp = new PictureBox();
        /// <summary>
        /// Mirrors the colour the lamp currently shows, and ChangeLampImage compares against it.
        /// Any direct assignment to lamp.Image must therefore set this too, as GetControl and
        /// ClearParam do.
        /// </summary>
        private LampColor CurrentLampColor;
        /// <summary>
        /// Attached to the lamp and created in GetControl; only the jamming handler sets text on
        /// it.
        /// </summary>
        private ToolTip lampToolTip;
        /// <summary>
        /// Attached to the label and created in GetControl; SetLampTooltip writes to it only when a
        /// label exists.
        /// </summary>
        private ToolTip labelToolTip;

        /// <summary>
        ///     Метод осуществляет разбор секции, описывающей контролл-лампочку
        /// </summary>
        /// <param name="item">Секция, описывающая контролл</param>
        public override void ParseItem(XmlNode item) {
            // Checks every attribute and keeps the value of the one named exactly marker when that
            // value is non-empty. An empty marker value leaves the field as it was, and other
            // attributes are ignored here.
            for (int i = 0; i < item.Attributes.Count; i++)
                if (!string.IsNullOrEmpty(item.Attributes[i].Value) && item.Attributes[i].Name == "marker")
                    Marker = item.Attributes[i].Value;
        }

        /// <summary>
        ///     Метод формирует контролл в соответствии с данными, полученными при разборе секции в файле конфигурации
        /// </summary>
        /// <param name="hideReadWriteButtons">Флаг для установки видимости кнопок Read/Write</param>
        /// <returns>Контролл</returns>
        public override TableLayoutPanel GetControl(bool hideReadWriteButtons) {
            TableLayoutPanel item = null;

            // Any exception while building the row is logged with the variable id, and the method
            // returns null instead of rethrowing.
            try {
                // When the base returns null, no lamp is added to anything and null is returned
                // without a log entry.
                item = base.GetControl(hideReadWriteButtons);
                // A new lamp and tooltip are made on each call, so the handlers update the
                // instances on the most recently built panel.
                lamp  = new PictureBox();
                lampToolTip = new ToolTip();
                lamp.Image   = Resources.circle_grey;
                // Set together with the grey image so that ChangeLampImage's early return matches
                // what is on screen.
                CurrentLampColor = LampColor.Grey;
                // A square with the panel height as its side, so the centred circle fits the row
                // height.
                lamp.Size    = new Size(PanelHeight, PanelHeight);
                lamp.SizeMode = PictureBoxSizeMode.CenterImage;

                if (item != null) {
                    // The inverted layout, used only when a label exists, puts the lamp before the
                    // label and keeps the label font the base produced.
                    if (ItemPanelInvert == "true" && TrackerVarLabel != null) {
                        item.Controls.Add(lamp);
                        item.Controls.Add(TrackerVarLabel);
                    }
                    else {
                        // The normal order is label then lamp. Here the label is also made bold
                        // and one point larger, so inverted rows and normal rows differ in label
                        // style.
                        if (TrackerVarLabel != null)
                            item.Controls.Add(TrackerVarLabel);
                        item.Controls.Add(lamp);
                        if (TrackerVarLabel != null)
                            TrackerVarLabel.Font = new Font(TrackerVarLabel.Font.Name, TrackerVarLabel.Font.Size + 1, FontStyle.Bold,
                                                            TrackerVarLabel.Font.Unit);
                    }
                    
                    // Created even when there is no label; SetLampTooltip only uses it when the
                    // label is not null.
                    labelToolTip = new ToolTip();

                    // Read and Write buttons are added only for a row bound to a tracker variable,
                    // and only when the caller does not hide them.
                    if (!string.IsNullOrEmpty(TrackerVarId) && !hideReadWriteButtons) {
                        item.Controls.Add(ReadButton);
                        item.Controls.Add(WriteButton);
                    }

                    ItemPanel = item;

                    // A PanelState tag is attached only when the buttons are not hidden.
                    if (!hideReadWriteButtons)
                        item.Tag = new PanelState(item);
                }
            }
            catch (Exception ex) {
                mainForm.AddToLog("Произошла ошибка при формировании контролла-лампочки с id=" + TrackerVarId + ": " + ex.ToString());
                return null;
            }

            return item;
        }

        /// <summary>
        ///     Метод инициализирует контролл-лампочку
        /// </summary>
        public override void ClearParam() {
            // Resets the image and the cached colour together so they stay consistent. Any
            // exception, including one from the base reset, is only logged.
            try {
                lamp.Image   =  Resources.circle_grey;
                CurrentLampColor = LampColor.Grey;

                base.ClearParam();
            }
            catch (Exception ex) {
                mainForm.AddToLog(ex.ToString());
            }
        }


        /// <summary>
        ///     Метод назначает статус контроллу-лампочке
        /// </summary>
        /// <param name="val">Строковое представление статуса</param>
        public override void SetStateValue(string val) {
            try {

                // The marker is lower-cased before matching, so matching is case-insensitive. For
                // example "GPS" becomes "gps" and uses SetLamp. Unknown or empty markers fall
                // through to on/off handling.
                switch (Marker.ToLower()) {
                    case "dashboardsens":
                        SetLampForDashboard(val);
                        break;
                    case "onoffunav":
                        SetLampForOnOffUnavailable(val);
                        break;
                    case "onoff":
                        SetLampForOnOff(val);
                        break;
                    case "gps":
                        SetLamp(val);
                        break;
                    case "jamming":
                        SetJammingLamp(val);
                        break;
                    case "motion_sensor":
                        SetLampForMotionSensor(val);
                        break;
                    case "sharp_acc":
                        SetLampForAcceleration(val);
                        break;
                    case "sharp_braking":
                        SetLampForBraking(val);
                        break;
                    case "sharp_sideacc":
                        SetLampForSideAcceleration(val);
                        break;
                    case "lon_crash":
                        SetLampForCrash(val, CrashType.LonCrash);
                        break;
                    case "lat_crash":
                        SetLampForCrash(val, CrashType.LatCrash);
                        break;
                    case "orientation_sensor":
                        SetLampForOrientationSensor(val);
                        break;
                    case "restart_needed":
                        SetLampForRestartNeeded(val);
                        break;                    
                    default:
                        SetLampForOnOff(val);
                        break;
                }

                // Reached only when the handler did not throw; any exception in a handler instead
                // leads to a log entry and the incorrect-read colour.
                SetBackColor(CorrectReadedColor);
            }
            catch (Exception ex) {
                mainForm.AddToLog("Ошибка при присвоении статуса переменной id=" + TrackerVarId + ": " + ex.ToString());
                SetBackColor(IncorrectReadedColor);
            }
        }


        /// <summary>
        ///     Метод назначает статус контроллу-лампочке для GPS
        /// </summary>
        /// <param name="val">Строковое представление статуса</param>
        private void SetLamp(string val) {
            // Any value other than exactly "0" counts as on, including empty text; for example "5"
            // gives green.
            if (val == "0")
                ChangeLampImage(LampColor.Grey);
            else
                ChangeLampImage(LampColor.Green);
        }

        /// <summary>
        /// Jamming levels 0, 1 and 2 map to green, yellow and red, and each level changes the label
        /// text and the hover text together. Any other value gives grey with an "undetermined"
        /// message.
        /// </summary>
        private void SetJammingLamp(string val) {
            switch (val) {
                case "0":
                    ChangeLampImage(LampColor.Green);
                    ChangeTooltip("Помехи отсутствуют");
                    SetLampTooltip("Помехи отсутствуют");
                    break;
                case "1":
                    ChangeLampImage(LampColor.Yellow);
                    ChangeTooltip("Средние помехи");
                    SetLampTooltip("Присутствуют помехи, не сильно влияющие на приём GNSS");
                    break;
                case "2":
                    ChangeLampImage(LampColor.Red);
                    ChangeTooltip("Сильные помехи");
                    SetLampTooltip("Присутствуют помехи, сильно влияющие на приём GNSS");
                    break;
                default:
                    ChangeLampImage(LampColor.Grey);
                    ChangeTooltip("Jamming не определён");
                    SetLampTooltip("Статус Jamming не определён");
                    break;
            }
        }

        /// <summary>
        /// Puts the same hover text on the lamp and the label, so pointing at either one shows it.
        /// </summary>
        private void SetLampTooltip(string val) {
            lampToolTip.SetToolTip(lamp, val);
            if (TrackerVarLabel != null)
                labelToolTip.SetToolTip(TrackerVarLabel, val);
        }


        /// <summary>
        ///     Метод назначает статус контроллу-лампочке для спидометра
        /// </summary>
        /// <param name="val">Строковое представление статуса</param>
        private void SetLampForDashboard(string val) {
            // Codes map as 0 grey, 1 red, 2 yellow, 3 green and 7 dark grey. Any other value,
            // including 4 to 6, falls back to grey.
            switch (val) {
                case "0":
                    ChangeLampImage(LampColor.Grey);
                    break;
                case "1":
                    ChangeLampImage(LampColor.Red);
                    break;
                case "2":
                    ChangeLampImage(LampColor.Yellow);
                    break;
                case "3":
                    ChangeLampImage(LampColor.Green);
                    break;
                case "7":
                    ChangeLampImage( LampColor.GreyDark);
                    break;
                default:
                    ChangeLampImage(LampColor.Grey);
                    break;
            }
        }

        /// <summary>
        ///     Метод назначает статус контроллу-лампочке для включить/выключить/недоступно
        /// </summary>
        /// <param name="val">Строковое представление статуса</param>
        private void SetLampForOnOffUnavailable(string val) {
            // Here 1 is green and 3 is dark grey for unavailable; 0 and every other value,
            // including 2, give grey.
            switch (val) {
                case "0":
                    ChangeLampImage(LampColor.Grey);
                    break;
                case "1":
                    ChangeLampImage( LampColor.Green);
                    break;
                case "3":
                    ChangeLampImage(LampColor.GreyDark);
                    break;
                default:
                    ChangeLampImage(LampColor.Grey);
                    break;
            }
        }

        /// <summary>
        ///     Метод назначает статус контроллу-лампочке для включить/выключить
        /// </summary>
        /// <param name="val">Строковое представление статуса</param>
        private void SetLampForOnOff(string val) {
            // Only an exact "1" lights green; "0" and all other strings give grey.
            switch (val) {
                case "0":
                    ChangeLampImage(LampColor.Grey);
                    break;
                case "1":
                    ChangeLampImage(LampColor.Green);
                    break;
                default:
                    ChangeLampImage(LampColor.Grey);
                    break;
            }
        }

        private void ChangeLampImage(LampColor color) {
            // Returns early when the colour is unchanged, so repeated identical states do not
            // reassign the image.
            if (CurrentLampColor == color)
                return;

            // Grey is the starting choice, so a colour with no case below shows grey while
            // CurrentLampColor still records the requested colour.
            var lampImage = Resources.circle_grey;
            switch (color) {
                case LampColor.Grey:
                    lampImage = Resources.circle_grey;
                    break;
                case LampColor.Green:
                    lampImage = Resources.circle_green;
                    break;
                case LampColor.Red:
                    lampImage = Resources.circle_red;
                    break;
                case LampColor.Yellow:
                    lampImage = Resources.circle_yellow;
                    break;
                case LampColor.GreyDark:
                    lampImage = Resources.circle_grey_dark;
                    break;
            }

            lamp.Image = lampImage;
            CurrentLampColor = color;
        }

        /// <summary>
        /// Replaces the label's visible text rather than any hover text.
        /// </summary>
        private void ChangeTooltip(string tooltipText) {
            TrackerVarLabel.Text = tooltipText;
        }

        /// <summary>
        ///     Метод назначает статус контроллу-лампочке для "Датчик движения"
        /// </summary>
        /// <param name="val">Строковое представление статуса</param>
        private void SetLampForMotionSensor(string val) {
            // 0 means the sensor is off (grey), 1 means no motion (dark grey) and 2 means moving
            // (green). Other values turn the lamp grey but keep the previous label text.
            switch (val) {
                case "0":
                    ChangeLampImage(LampColor.Grey);
                    ChangeTooltip("Датчик движения выключен");
                    break;
                case "1":
                    ChangeLampImage(LampColor.GreyDark);
                    ChangeTooltip( "Нет движения");
                    break;
                case "2":
                    ChangeLampImage(LampColor.Green);
                    ChangeTooltip( "В движении");
                    break;
                default:
                    ChangeLampImage(LampColor.Grey);
                    break;
            }
        }

        /// <summary>
        ///     Метод назначает статус контроллу-лампочке для "Резкое ускорение"
        /// </summary>
        /// <param name="val">Строковое представление статуса</param>
        private void SetLampForAcceleration(string val) {
            // Uses the same 0/1/2 scheme as the motion sensor, for sharp acceleration; an unknown
            // value greys the lamp and leaves the label text unchanged.
            switch (val) {
                case "0":
                    ChangeLampImage(LampColor.Grey);
                    ChangeTooltip("Контроль резких ускорений выключен");
                    break;
                case "1":
                    ChangeLampImage(LampColor.GreyDark);
                    ChangeTooltip( "Нет резкого ускорения");
                    break;
                case "2":
                    ChangeLampImage(LampColor.Green);
                    ChangeTooltip( "Резкое ускорение");
                    break;
                default:
                    ChangeLampImage(LampColor.Grey);
                    break;
            }
        }

        /// <summary>
        ///     Метод назначает статус контроллу-лампочке для "Резкое торможение"
        /// </summary>
        /// <param name="val">Строковое представление статуса</param>
        private void SetLampForBraking(string val) {
            // Uses the same 0/1/2 scheme for sharp braking; an unknown value greys the lamp and
            // leaves the label text unchanged.
            switch (val) {
                case "0":
                    ChangeLampImage(LampColor.Grey);
                    ChangeTooltip("Контроль резких торможений выключен");
                    break;
                case "1":
                    ChangeLampImage(LampColor.GreyDark);
                    ChangeTooltip( "Нет резкого торможения");
                    break;
                case "2":
                    ChangeLampImage(LampColor.Green);
                    ChangeTooltip( "Резкое торможение");
                    break;
                default:
                    ChangeLampImage(LampColor.Grey);
                    break;
            }
        }

        /// <summary>
        ///     Метод назначает статус контроллу-лампочке для "Резкое боковое ускорение"
        /// </summary>
        /// <param name="val">Строковое представление статуса</param>
        private void SetLampForSideAcceleration(string val) {
            // Uses the same 0/1/2 scheme for sharp side acceleration; an unknown value greys the
            // lamp and leaves the label text unchanged.
            switch (val) {
                case "0":
                    ChangeLampImage(LampColor.Grey);
                    ChangeTooltip("Контроль резких боковых ускорений выключен");
                    break;
                case "1":
                    ChangeLampImage(LampColor.GreyDark);
                    ChangeTooltip( "Нет резкого бокового ускорения");
                    break;
                case "2":
                    ChangeLampImage(LampColor.Green);
                    ChangeTooltip( "Резкое боковое ускорение");
                    break;
                default:
                    ChangeLampImage(LampColor.Grey);
                    break;
            }
        }

        /// <summary>
        /// Selects which wording SetLampForCrash uses; SetStateValue passes LonCrash for lon_crash
        /// and LatCrash for lat_crash.
        /// </summary>
        private enum CrashType { LatCrash, LonCrash };
        /// <summary>
        ///     Метод назначает статус контроллу-лампочке для "Удар"
        /// </summary>
        /// <param name="val">Строковое представление статуса</param>
        /// <param name="crashType">Тип удара</param>
        private void SetLampForCrash(string val, CrashType crashType) {
            // Index 0 is the capitalised form that starts a sentence, and index 1 is the
            // lower-case form used after a leading word. Lateral wording is the default and
            // longitudinal replaces it; for example LonCrash with "2" shows "Произошел продольный
            // удар".
            var tooltips = new[] { "Поперечный удар", "поперечный удар" };
            if (crashType == CrashType.LonCrash)
                tooltips = new[] { "Продольный удар", "продольный удар" };
            // 0 means the impact sensor is off, 1 means no impact and 2 means an impact happened.
            // Other values grey the lamp and keep the old label text.
            switch (val) {
                case "0":
                    ChangeLampImage(LampColor.Grey);
                    ChangeTooltip("Датчик удара выключен");
                    break;
                case "1":
                    ChangeLampImage(LampColor.GreyDark);
                    ChangeTooltip( tooltips[0] + " отсутствует");
                    break;
                case "2":
                    ChangeLampImage(LampColor.Green);
                    ChangeTooltip( "Произошел " + tooltips[1]);
                    break;
                default:
                    ChangeLampImage(LampColor.Grey);
                    break;
            }
        }

        /// <summary>
        ///     Метод назначает статус контроллу-лампочке для "Ошибка датчика ориентации"
        /// </summary>
        /// <param name="val">Строковое представление статуса</param>
        private void SetLampForOrientationSensor(string val) {
            // Here 0 means healthy and is green, while 1 is an orientation or calibration error
            // shown in red. Other values give grey and leave the label text unchanged.
            switch (val) {
                case "0":
                    ChangeLampImage(LampColor.Green);
                    ChangeTooltip("Датчик ориентации в норме");
                    break;
                case "1":
                    ChangeLampImage(LampColor.Red);
                    ChangeTooltip("Ошибка ориентации/калибровки");
                    break;
                default:
                    ChangeLampImage(LampColor.Grey);
                    break;
            }
        }

        /// <summary>
        ///     Метод назначает статус контроллу-лампочке для "Необходима перезагрузка"
        /// </summary>
        /// <param name="val">Строковое представление статуса</param>
        private void SetLampForRestartNeeded(string val) {
            // 0 (green) means no restart is needed, and 1 (red) means a restart is needed to apply
            // settings. Other values give grey without changing the label.
            switch (val) {
                case "0":
                    ChangeLampImage(LampColor.Green);
                    ChangeTooltip("Перезагрузка не требуется");
                    break;
                case "1":
                    ChangeLampImage(LampColor.Red);
                    ChangeTooltip("Требуется перезагрузка для применения настроек");
                    break;
                default:
                    ChangeLampImage(LampColor.Grey);
                    break;
            }
        }
    }
}
