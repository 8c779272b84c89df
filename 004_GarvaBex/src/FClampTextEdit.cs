/*
 * Shows a tracker value as text in a text box next to a lamp that is grey for an empty or "0"
 * status and green otherwise. GetControl discards the row layout the base built and rebuilds it as
 * lamp, label and text box columns, plus a units column when one exists. The SetStateValue
 * overloads then fill the text box and the lamp, either from one string or from separate text and
 * lamp strings. Unlike FClamp, the lamp image is assigned on every call with no colour cache.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GarvaBex.Properties;

namespace GarvaBex {
    /// <summary>
    ///     Класс реализует функционал для текстового поля с лампочкой
    /// </summary>
    public class FClampTextEdit : FCtabItem {
        
        /// <summary>
        /// These field initialisers let ClearParam run before GetControl; GetControl replaces both
        /// with the instances placed on the panel.
        /// </summary>
        private PictureBox lamp = new PictureBox();

        private TextBox textBox = new TextBox();

        /// <summary>
        ///     Метод формирует контролл в соответствии с данными, полученными при разборе секции в файле конфигурации
        /// </summary>
        /// <param name="hideReadWriteButtons">Флаг для установки видимости кнопок Read/Write</param>
        /// <returns>Контролл</returns>
        public override TableLayoutPanel GetControl(bool hideReadWriteButtons) {
            TableLayoutPanel item = null;

            try {
                // A null panel from the base makes the Clear call throw, so that case ends in the
                // catch, which logs and returns null.
                item = base.GetControl(hideReadWriteButtons);
                // Removes the base's controls and column styles so that the controls added below
                // line up with the styles added in the same order.
                item.Controls.Clear();
                item.ColumnCount = 3;
                item.ColumnStyles.Clear();
                // The lamp is twice the panel height wide with a left padding of the panel offset,
                // so it sits indented within its column.
                lamp  = new PictureBox {
                   Image    = Resources.circle_grey,
                   Size     = new Size(PanelHeight * 2, PanelHeight),
                   SizeMode = PictureBoxSizeMode.CenterImage,
                   Padding  = new Padding(ItemPanelOffset, 0, 0, 0)
                };
                // The lamp column width is the panel height plus 5 plus the offset; for example, a
                // height of 20 and an offset of 10 give 35.
                item.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, PanelHeight + 5 + ItemPanelOffset));
                item.Controls.Add(lamp);
                item.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ItemPanelTextWidth));
                item.Controls.Add(TrackerVarLabel);
                textBox = new TextBox();
                textBox.Width = ItemPanelDataWidth;
                textBox.Dock = DockStyle.Left;
                item.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ItemPanelDataWidth + ItemPanelOffset));
                item.Controls.Add(textBox);
                // When a units label exists, it is appended after the text box in its own
                // fixed-width column.
                if (TrackerVarUnits != null) {
                    item.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, UnitsWidth));
                    item.ColumnCount = 5;
                    item.Controls.Add(TrackerVarUnits);
                }

                ItemPanel = item;

                // Only the PanelState tag depends on this flag; no Read or Write buttons are added
                // to this row.
                if (!hideReadWriteButtons)
                    item.Tag = new PanelState(item);
            }
            catch (Exception ex) {
                mainForm.AddToLog("Произошла ошибка при формировании контролла-лампочки с текстом с id="
                                  + TrackerVarId + ": " + ex.ToString());
                return null;
            }

            return item;
        }


        /// <summary>
        ///     Метод инициализирует контролл-лампочку с текстом
        /// </summary>
        public override void ClearParam() {
            lamp.Image = Resources.circle_grey;
            textBox.Text = string.Empty;

            base.ClearParam();
        }

        /// <summary>
        ///     Метод устанавливает значения для контроллов-лампочек с текстом
        /// </summary>
        /// <param name="val">Строковое представление статуса</param>
        public override void SetStateValue(string val) {
            try {
                // The text box shows the raw value. The lamp is grey for null, empty or "0" and
                // green for anything else; for example "12" shows green.
                textBox.Text = val;
                if (string.IsNullOrEmpty(val) || val == "0")
                    lamp.Image = Resources.circle_grey;
                else
                    lamp.Image = Resources.circle_green;

                SetBackColor(CorrectReadedColor);
            }
            catch (Exception ex) {
                mainForm.AddToLog("Ошибка при присвоении статуса переменной id=" + TrackerVarId + ": " + ex.ToString());
                SetBackColor(IncorrectReadedColor);
            }
        }

        /// <summary>
        ///     Метод устанавливает значения для контроллов-лампочек с текстом для различных лампочек будет разный
        /// </summary>
        /// <param name="valText">Текст для текстового поля</param>
        /// <param name="valLamp">Строковое представление статуса лампочки</param>
        public override void SetStateValue(string valText, string valLamp) {
            try {
                // Text and lamp come from separate strings, so a row can show text while its lamp
                // stays grey. On failure the lamp input is logged as well.
                textBox.Text = valText;
                if (string.IsNullOrEmpty(valLamp) || valLamp == "0")
                    lamp.Image = Resources.circle_grey;
                else
                    lamp.Image = Resources.circle_green;

                SetBackColor(CorrectReadedColor);
            }
            catch (Exception ex) {
                mainForm.AddToLog("Ошибка при присвоении статуса переменной id=" + TrackerVarId + ": " + ex.ToString());
                mainForm.AddToLog("valLamp = " + valLamp);
                SetBackColor(IncorrectReadedColor);
            }
        }
    }
}
