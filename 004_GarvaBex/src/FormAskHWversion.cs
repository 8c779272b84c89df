using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VelteVik;

namespace GarvaBex
{
    /// <summary>
    /// Спрашивает модель терминала (аппаратную версию) из списка поддерживаемых конфигуратором
    /// </summary>
    public class FormAskHWversion : Form
    {
        private readonly ComboBox hwList = new ComboBox();
        private readonly string[] hwVersions;

        public FormAskHWversion(string supportedHWversions, string prompt)
        {
            hwVersions = supportedHWversions.Split(';');

            Text = "Выбор модели терминала";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(460, 150);

            var label = new Label { Text = prompt, Location = new Point(12, 9), Size = new Size(436, 52) };
            hwList.DropDownStyle = ComboBoxStyle.DropDownList;
            hwList.Location = new Point(12, 70);
            hwList.Width = 436;
            foreach (string hw in hwVersions)
            {
                hwList.Items.Add(GetModelName(hw));
            }
            if (hwList.Items.Count > 0)
            {
                hwList.SelectedIndex = 0;
            }

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(292, 110), Enabled = hwList.Items.Count > 0 };
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(373, 110) };
            Controls.AddRange(new Control[] { label, hwList, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Название модели для версии железа "NN.NN" (с суффиксом asn - вариант с прошивкой АСН)
        /// </summary>
        private static string GetModelName(string hw)
        {
            bool asn = hw.EndsWith("asn");
            string names = string.Join(" / ", FortType.GetFortTypesByHW(hw.Replace("asn", "")).Select(x => x.ProductName));
            return string.Format("{0}{1} ({2})", string.IsNullOrEmpty(names) ? hw : names, asn ? " АСН" : string.Empty, hw.Replace("asn", ""));
        }

        /// <summary>
        /// Выбранная версия железа ("05.20", "09.30asn"), пусто - ничего не выбрано
        /// </summary>
        public string GetUserHWversion()
        {
            return hwList.SelectedIndex < 0 ? string.Empty : hwVersions[hwList.SelectedIndex];
        }
    }
}
