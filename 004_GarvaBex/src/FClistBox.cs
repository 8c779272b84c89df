/*
 * Shows a list of six-digit numbers read from a tracker variable and writes the list back as one
 * string. SetValue accepts data only for its own variable id and only once the panel exists; it
 * converts the bytes to ASCII and splits them into six-character chunks. GetValue joins the items
 * again and ends them with a carriage return, so a list that is read and written back keeps the
 * same layout. One ListBox instance is reused across GetControl calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using VelteVik;

namespace GarvaBex {
    /// <summary>
    ///     Класс реализует функционал списка
    /// </summary>
    public class FClistBox : FCtabItem {
        /// <summary>
        /// Readonly and created once, so repeated GetControl calls reconfigure and re-add this same
        /// list box.
        /// </summary>
        private readonly ListBox listBox = new ListBox();

        /// <summary>
        ///     Метод используется для присваивания значения контроллу для чтения
        /// </summary>
        /// <param name="val">Значение</param>
        /// <param name="trmVarId">Идентификатор переменной трекера</param>
        public override void SetValue(List<byte> val, string trmVarId) {
            // Data for another variable, or data arriving before GetControl has stored the panel,
            // is ignored.
            if (TrackerVarId != trmVarId) return;

            if (ItemPanel == null) return;
            
            // Logs the decoded length; the bytes are decoded again inside the try block.
            mainForm.AddToLog("По простому списку сетей " + TrackerVarId + ". Длина пакета с данными: " + GetASCIIStringFromBytes(val).Count());
            try {
                var str = GetASCIIStringFromBytes(val);
                mainForm.AddToLog(str);
                // Old items are dropped before the refill, so after a failure the list holds only
                // the chunks added before it.
                listBox.Items.Clear();
                // Steps six characters at a time up to the trimmed length; for example
                // "123456654321" gives 123456 and 654321. The first chunk that is not all digits
                // ends the list, and a chunk running past the end of the string throws into the
                // catch.
                for (int i = 0; i < str.Trim().Length; i += 6) {
                    var smsNumber = str.Substring(i, 6);
                    Regex rgx = new Regex("\\d{6}");
                    if (!rgx.Match(smsNumber).Success)
                        break;
                    listBox.Items.Add(smsNumber);
                }
            }
            catch (Exception ex) {
                mainForm.AddToLog("Ошибка при присвоении значения переменной id=" + TrackerVarId + ": " + ex.ToString());
                SetBackColor(IncorrectReadedColor);
            }
        }


        /// <summary>
        ///     Метод формирует контролл в соответствии с данными, полученными при разборе секции в файле конфигурации
        /// </summary>
        /// <param name="hideReadWriteButtons">Флаг для установки видимости кнопок Read/Write</param>
        /// <returns>Контролл</returns>
        public override TableLayoutPanel GetControl(bool hideReadWriteButtons) {
            TableLayoutPanel item = null;

            try {
                item = base.GetControl(hideReadWriteButtons);

                if (item != null) {
                    listBox.Name = "listBox" + TrackerVarId;
                    listBox.Width = ItemPanelDataWidth;
                    listBox.Dock = DockStyle.Left;

                    // The inverted layout places the list before the label; otherwise the label,
                    // when present, comes first.
                    if (ItemPanelInvert == "true" && TrackerVarLabel != null) {
                        item.Controls.Add(listBox);
                        item.Controls.Add(TrackerVarLabel);
                    }
                    else {
                        if (TrackerVarLabel != null)
                            item.Controls.Add(TrackerVarLabel);

                        item.Controls.Add(listBox);
                    }

                    // Read and Write buttons are added only when the row has a variable id and the
                    // caller does not hide them.
                    if (!string.IsNullOrEmpty(TrackerVarId) && !hideReadWriteButtons) {
                        item.Controls.Add(ReadButton);
                        item.Controls.Add(WriteButton);
                    }

                    ItemPanel = item;
                }
            }
            catch (Exception ex) {
                mainForm.AddToLog("Произошла ошибка при формировании контролла с id=" + TrackerVarId + ": " + ex.ToString());
                return null;
            }

            return item;
        }

        /// <summary>
        ///     Метод используется для получения значения контролла для записи
        /// </summary>
        /// <returns></returns>
        public override VarIdClass GetValue() {
            try {
                var stringForSend = new StringBuilder();

                // Items are joined with no separator and a trailing '\r'; for example 123456 and
                // 654321 become "123456654321\r", and an empty list sends just "\r".
                foreach (string value in listBox.Items)
                    stringForSend.Append(value);
                stringForSend.Append('\r');

                VarIdObject = new VarIdClass(TrackerVarId);
                VarIdObject.SetStringData(stringForSend.ToString());
            }
            catch (Exception ex) {
                // A failure only adds a log entry, and whatever VarIdObject holds at that point is
                // returned.
                mainForm.AddToLog("Произошла ошибка при формировании переменной id=" + TrackerVarId + " типа " + TvarDataType +
                                  " для записи: " + ex.ToString());
            }

            return VarIdObject;
        }
    }
}
