/*
 * Builds a settings row that asks the connected device for its state, either once or repeatedly at
 * an interval given in seconds, and can stop the repeated requests. ParseItem reads the interval
 * limits, default and step, the button captions and the button widths from XML attributes.
 * GetControl then builds the row, and SetName/SetButtonsLang swap the captions by language. With
 * the checkbox ticked, a request click locks the row, requests at once and starts a
 * System.Threading.Timer whose ticks are re-posted to the UI thread, and the stop button halts it
 * and unlocks the row. Each request fetches the main state and, when ExtendedStateExists allows
 * it, the extended state, then hands both to DeviceState.SetDeviceState. stopButton and
 * requestTimer are static, so every instance shares one of each, and the latest GetControl call
 * decides which button the field holds.
 */
using VelteVik;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Threading;

namespace GarvaBex
{
    public class FCrequestStateButton : FCtabItem
    {
        //чекбокс
        CheckBox checkBox = new CheckBox();
        /// <summary>
        /// Repeat mode starts off, so a fresh row sends single requests until the user ticks the
        /// checkbox.
        /// </summary>
        private bool defaultCheckBoxValue = false;
        int checkBoxWidth = 20;

        NumericUpDown numericUpDown = new NumericUpDown();
        /// <summary>
        /// Interval in seconds; RequestButtonClicked multiplies it by 1000 for the timer.
        /// </summary>
        decimal defaultNumericValue = 5;
        decimal numericMinValue = 0;
        decimal numericMaxValue = 6000;
        /// <summary>
        /// Kept as raw text rather than a number so GetControl can count the digits after '.' and
        /// use them as DecimalPlaces.
        /// </summary>
        string incrementNumericValue = string.Empty;

        //кнопка для запроса
        Button requestButton = new Button();
        string ruRequestButtonText = string.Empty;
        string enRequestButtonText = string.Empty;
        int requestButtonWidth = 100;

        //кнопка для остановки запросов
        public static Button stopButton = new Button();
        string ruStopButtonText = string.Empty;
        string enStopButtonText = string.Empty;
        int stopButtonWidth = 100;

        /// <summary>
        /// Shared by all instances; StopTimer pauses it by setting both due time and period to
        /// infinite, and each repeat start assigns a new timer to this field.
        /// </summary>
        public static System.Threading.Timer requestTimer;

        public FCrequestStateButton() : base()
        {
            
        }
        public override void SetName()
        {
            base.SetName();

            SetButtonsLang();
            ItemPanel.BackColor = ItemPanel.BackColor; //сделал так, т.к. это как-то связано со сменой цвета панели при языке
        }
        private void SetButtonsLang()
        {
            if (mainForm.Config.Language == CurrentLanguage.Ru)
            {
                requestButton.Text = ruRequestButtonText;
                stopButton.Text = ruStopButtonText;
            }
            else
            {
                requestButton.Text = enRequestButtonText;
                stopButton.Text = enStopButtonText;
            }
        }

        /// <summary>
        /// Attributes with empty values are skipped, so the field defaults stay; numeric values go
        /// through mainForm.StringToDouble and a decimal cast, widths through Convert.ToInt32,
        /// which throws on non-integer text, and unknown attribute names are ignored.
        /// </summary>
        public override void ParseItem(XmlNode item)
        {
            for (int i = 0; i < item.Attributes.Count; i++)
            {
                if (!string.IsNullOrEmpty(item.Attributes[i].Value))
                {
                    switch (item.Attributes[i].Name)
                    {
                        case "defval":
                            defaultNumericValue = (decimal)mainForm.StringToDouble(item.Attributes[i].Value);
                            break;
                        case "minval":
                            numericMinValue = (decimal)mainForm.StringToDouble(item.Attributes[i].Value);
                            break;
                        case "maxval":
                            numericMaxValue = (decimal)mainForm.StringToDouble(item.Attributes[i].Value);
                            break;
                        case "inc":
                            incrementNumericValue = item.Attributes[i].Value;
                            break;
                        case "ru_btn_request":
                            ruRequestButtonText = item.Attributes[i].Value;
                            break;
                        case "en_btn_request":
                            enRequestButtonText = item.Attributes[i].Value;
                            break;
                        case "btn_request_width":
                            requestButtonWidth = Convert.ToInt32(item.Attributes[i].Value);
                            break;
                        case "ru_btn_stop":
                            ruStopButtonText = item.Attributes[i].Value;
                            break;
                        case "en_btn_stop":
                            enStopButtonText = item.Attributes[i].Value;
                            break;
                        case "btn_stop_width":
                            stopButtonWidth = Convert.ToInt32(item.Attributes[i].Value);
                            break;
                    }
                }
            }
        }

        public override TableLayoutPanel GetControl(bool hideReadWriteButtons)
        {
            //получим панель с необходимыми полями ввода
            TableLayoutPanel panel = null;
            try
            {
                // Always passes true whatever hideReadWriteButtons is, then clears the base
                // panel's controls and column styles so the row is rebuilt from scratch.
                panel = base.GetControl(true);
                panel.Controls.Clear();
                panel.ColumnStyles.Clear();
                // Columns in order: checkbox, label, interval field, units (only when
                // TrackerVarUnits is set), request button, stop button.
                panel.ColumnCount = 6;

                //checkBox
                checkBox = new CheckBox()
                {
                    Name = "check" + TrackerVarId,
                    Height = PanelHeight,
                    Width = checkBoxWidth,
                    Checked = defaultCheckBoxValue,
                    AutoCheck = true,
                    Dock = DockStyle.Left,
                    Margin = new Padding(ItemPanelOffset, 0, 0, 0)
                };
                checkBox.CheckedChanged += CheckBox_CheckedChanged;
                // The column is widened by ItemPanelOffset because the checkbox carries that much
                // left margin.
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, checkBoxWidth + ItemPanelOffset));
                panel.Controls.Add(checkBox);
                //Название
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ItemPanelTextWidth));
                panel.Controls.Add(TrackerVarLabel);
                //numericUpDown
                numericUpDown = new NumericUpDown()
                {
                    Name = "numeric" + TrackerVarId,
                    Width = ItemPanelDataWidth,
                    Minimum = numericMinValue,
                    Maximum = numericMaxValue,
                    Value = defaultNumericValue,
                    Dock = DockStyle.Left
                };
                if (!string.IsNullOrEmpty(incrementNumericValue))
                {
                    numericUpDown.Increment = (decimal)mainForm.StringToDouble(incrementNumericValue);

                    // Example: an increment of "0.25" gives DecimalPlaces 2 and "0.5" gives 1;
                    // only a '.' separator is recognised here.
                    if (incrementNumericValue.Contains(".")) //сделаем число знаков после запятой равными тому, что в инкременте
                    {
                        numericUpDown.DecimalPlaces = incrementNumericValue.Substring(incrementNumericValue.IndexOf(".") + 1).Length;
                    }
                }
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ItemPanelDataWidth));
                panel.Controls.Add(numericUpDown);
                //units
                if (TrackerVarUnits != null)
                {
                    panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, UnitsWidth));
                    panel.Controls.Add(TrackerVarUnits);
                }
                //requestButton
                requestButton = new Button()
                {
                    Name = "button" + TrackerVarId,
                    Width = requestButtonWidth,
                    Dock = DockStyle.Left,
                    BackColor = mainForm.FortMonitorColor,
                    ForeColor = Color.White,
                    FlatStyle = FlatStyle.Flat
                };
                requestButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(48, 173, 209);
                requestButton.FlatAppearance.BorderSize = 0;
                requestButton.Click += RequestButtonClicked;


                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, requestButtonWidth));
                panel.Controls.Add(requestButton);
                //stopButton
                stopButton = new Button()
                {
                    Name = "button2" + TrackerVarId,
                    Width = stopButtonWidth,
                    Dock = DockStyle.Left,
                    ForeColor = Color.White, 
                    FlatStyle = FlatStyle.Flat
                };
                stopButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(48, 173, 209);
                stopButton.FlatAppearance.BorderSize = 0;
                stopButton.Click += StopButtonClicked; //на это событие назначим остановку запросов

                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, stopButtonWidth));
                panel.Controls.Add(stopButton);

                // Captions are applied only now, because the buttons were just recreated with
                // empty text.
                SetButtonsLang();

                // Initial state: the interval can't be edited until the checkbox is ticked, and
                // stop stays disabled and grey until a repeat run starts.
                numericUpDown.Enabled = false;
                stopButton.Enabled = false;
                stopButton.BackColor = Color.Gainsboro;

                ItemPanel = panel;
            }
            catch (Exception e)
            {
                // Any failure while building is logged and the caller gets null instead of a
                // panel.
                mainForm.AddToLog("Произошла ошибка при формировании кнопки запроса состояния: " + e.ToString());
                return null;
            }

            return panel;
        }

        /// <summary>
        /// Refuses to start when no device is connected or when the interaction object reports any
        /// activity other than DoingNothing.
        /// </summary>
        private void RequestButtonClicked(object sender, EventArgs e)
        {
            if (!mainForm.CurrentInterraction.DeviceConnected)
            {
                mainForm.CurrentInterraction.ShowNotConnected();
                return;
            }

            if (mainForm.CurrentInterraction.ConfiguratorActivity != FCinterractionType.DoingNothing)
            {
                System.Windows.Forms.MessageBox.Show("Программа занята, повторите попытку позже.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            try
            {
                bool temp = mainForm.CurrentInterraction.UnsavedChangesExists; //тут мы запомним, были ли изменения - ведь сейчас они еще не были

                if (checkBox.Checked)
                {
                    // Repeat mode locks every input except stop, so the interval and mode can't
                    // change while the timer runs.
                    checkBox.Enabled = false;
                    TrackerVarLabel.Enabled = false;
                    numericUpDown.Enabled = false;
                    requestButton.Enabled = false;
                    requestButton.BackColor = Color.Gainsboro;
                    stopButton.Enabled = true;
                    stopButton.BackColor = mainForm.FortMonitorColor;

                    RequestStateButton(); //мы в этом случае не будем ждать первого переданного пакета, а сразу попробуем
                    // Example: an interval of 1.5 gives 1500 ms for both the first delay and the
                    // period; an interval of 0 gives due time 0 and period 0, so the timer fires
                    // once at once and doesn't repeat.
                    int countMs = Convert.ToInt32(numericUpDown.Value * 1000);
                    requestTimer = new System.Threading.Timer(TickTimer, null, countMs, countMs);
                }
                else
                {
                    // Single mode keeps the button disabled only for the duration of the
                    // synchronous request.
                    requestButton.Enabled = false;
                    RequestStateButton();
                    requestButton.Enabled = true;
                }
                mainForm.CurrentInterraction.UnsavedChangesExists = temp; //такой костыль запоминает галочку, были ибо изменения до запроса состояния
            }
            catch (Exception moreException)
            {
                mainForm.AddToLog(string.Format("При запуске запроса состояния терминала произошла ошибка: {0}", moreException));
            }
        }

        /// <summary>
        /// Timer callbacks arrive on a thread-pool thread, so the method re-posts itself through
        /// BeginInvoke and does its work on the UI thread.
        /// </summary>
        private void TickTimer(object state)
        {
            if (requestButton.InvokeRequired)
            {
                requestButton.BeginInvoke(new Action<object>(TickTimer), state);
                return;
            }
            if (mainForm.CurrentInterraction.DeviceConnected)
            {
                RequestStateButton();
            }
            else
            {
                // Losing the connection ends repeat mode through the stop button's click handler,
                // which also unlocks the row.
                stopButton.PerformClick();
            }
        }

        /// <summary>
        /// Sets Checked to false, which also fires CheckBox_CheckedChanged, and that handler
        /// disables and greys the stop button and the interval field, so that isn't repeated here.
        /// </summary>
        public void StopButtonClicked(object sender, EventArgs e)
        {
            StopTimer();

            checkBox.Enabled = true;
            checkBox.Checked = false;
            TrackerVarLabel.Enabled = true;
            requestButton.Enabled = true;
            requestButton.BackColor = mainForm.FortMonitorColor;
        }

        /// <summary>
        /// The null-conditional call lets this static method run before any timer was ever created.
        /// </summary>
        public static void StopTimer()
        {
            requestTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        }
        /// <summary>
        /// Synchronous request: a null reply is logged and stops repeat mode only when the device
        /// is also disconnected, and exceptions are logged rather than rethrown so a timer tick
        /// never surfaces them.
        /// </summary>
        private void RequestStateButton()
        {
            try
            {
                FortProtocols.MTInfo mti = mainForm.CurrentInterraction.GetState();

                if (mti != null)
                {
                    byte[] extended = null;
                    if (ExtendedStateExists())
                    {
                        extended = mainForm.CurrentInterraction.GetExtendedState();
                    }
                    DeviceState.SetDeviceState(mti, extended);
                }
                else
                {
                    mainForm.AddToLog("При запросе состояния терминала произошла ошибка: пришел нулевой пакет.");
                    if (!mainForm.CurrentInterraction.DeviceConnected)
                    {
                        stopButton.PerformClick();
                    }
                }
            }
            catch (Exception moreException)
            {
                mainForm.AddToLog("При запросе состояния терминала произошла ошибка: " + moreException.ToString());
            }
        }

        private async Task RequestStateButtonAsync()
        {
            try
            {
                FortProtocols.MTInfo mti = await mainForm.CurrentInterraction.GetStateAsync();

                if (mti != null)
                {
                    byte[] extended = null;
                    if (ExtendedStateExists())
                    {
                        extended = await mainForm.CurrentInterraction.GetExtendedStateAsync();
                    }
                    DeviceState.SetDeviceState(mti, extended);
                }
                else
                {
                    mainForm.AddToLog("При запросе состояния терминала произошла ошибка: пришел нулевой пакет.");
                    if (!mainForm.CurrentInterraction.DeviceConnected)
                    {
                        stopButton.PerformClick();
                    }
                }
            }
            catch (Exception moreException)
            {
                mainForm.AddToLog("При запросе состояния терминала произошла ошибка: " + moreException.ToString());
            }
        }

        /// <summary>
        /// Hardware "05.25" always qualifies; "05.20", "05.30", "05.40" and "05.50" qualify with
        /// main SW exactly 1.67 and beta 17 or more, or with main SW 1.68 or higher; any other
        /// hardware string returns false.
        /// </summary>
        public static bool ExtendedStateExists()
        {
            Interraction ii = mainForm.CurrentInterraction;

            string hw = ii.GetHW(); //нужно именно главное ПО и бету
            double sw = ii.GetMainSW();

            switch (hw)
            {
                case "05.25":
                    return true;
                case "05.20":
                case "05.30":
                case "05.40":
                case "05.50":
                    // && binds tighter than ||. Example: SW 1.67 with beta 16 gives false, and SW
                    // 1.68 gives true whatever the beta.
                    if (sw == 1.67 && ii.GetBetaSW() >= 17 || sw >= 1.68)
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Unticking also turns the stop button off, so StopButtonClicked relies on this handler to
        /// finish resetting the row.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox.Checked)
            {
                numericUpDown.Enabled = true;
            }
            else
            {
                numericUpDown.Enabled = false;
                stopButton.Enabled = false;
                stopButton.BackColor = Color.Gainsboro;
            }
        }
    }
}
