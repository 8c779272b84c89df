using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarvaBex
{
    /// <summary>
    /// Редактирование одной CAN-маски: описание, маска, PGN, смещение и размер данных
    /// </summary>
    public class CANMaskEditor : Form
    {
        private readonly CheckBox active = new CheckBox();
        private readonly TextBox manufacturer = new TextBox();
        private readonly TextBox model = new TextBox();
        private readonly TextBox paramName = new TextBox();
        private readonly TextBox mask = new TextBox();
        private readonly TextBox pgn = new TextBox();
        private readonly NumericUpDown offset = new NumericUpDown();
        private readonly NumericUpDown size = new NumericUpDown();
        private readonly CheckBox bigEndian = new CheckBox();
        private readonly CheckBox additionalPoint = new CheckBox();
        private readonly TextMask hexMask = new TextMask("hex");
        private CANString canString;

        public CANString NewCANString
        {
            get { return canString; }
            set
            {
                canString = value;
                active.Checked = value.Active;
                manufacturer.Text = value.Manufacturer;
                model.Text = value.Model;
                paramName.Text = value.Name;
                mask.Text = value.Mask;
                pgn.Text = value.PGN;
                offset.Value = Math.Min(offset.Maximum, Math.Max(offset.Minimum, ToDecimal(value.Offset)));
                size.Value = Math.Min(size.Maximum, Math.Max(size.Minimum, ToDecimal(value.Size)));
                bigEndian.Checked = value.BigEndian;
                additionalPoint.Checked = value.CreateAdditionalPoint;
            }
        }

        public CANMaskEditor()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(360, 330);

            offset.Maximum = 63;
            size.Minimum = 1;
            size.Maximum = 64;
            mask.MaxLength = 8;
            pgn.MaxLength = 8;
            mask.CharacterCasing = CharacterCasing.Upper;
            pgn.CharacterCasing = CharacterCasing.Upper;
            mask.TextChanged += Hex_TextChanged;
            pgn.TextChanged += Hex_TextChanged;
            active.Text = "Активна";
            bigEndian.Text = "Big endian";
            additionalPoint.Text = "Создавать дополнительную точку";

            var table = new TableLayoutPanel { Location = new Point(12, 12), Size = new Size(336, 270), ColumnCount = 2 };
            table.Controls.Add(active);
            table.SetColumnSpan(active, 2);
            AddRow(table, "Производитель", manufacturer);
            AddRow(table, "Модель", model);
            AddRow(table, "Название", paramName);
            AddRow(table, "Маска (hex)", mask);
            AddRow(table, "PGN (hex)", pgn);
            AddRow(table, "Смещение, бит", offset);
            AddRow(table, "Размер, бит", size);
            foreach (CheckBox box in new[] { bigEndian, additionalPoint })
            {
                box.AutoSize = true;
                table.Controls.Add(box);
                table.SetColumnSpan(box, 2);
            }

            var ok = new Button { Text = "OK", Location = new Point(192, 295) };
            ok.Click += Ok_Click;
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(273, 295) };
            Controls.AddRange(new Control[] { table, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private static void AddRow(TableLayoutPanel table, string name, Control control)
        {
            control.Width = 180;
            table.Controls.Add(new Label { Text = name, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
        }

        private static decimal ToDecimal(string value)
        {
            decimal result;
            return decimal.TryParse(value, out result) ? result : 0;
        }

        private void Hex_TextChanged(object sender, EventArgs e)
        {
            var box = (TextBox)sender;
            string filtered = hexMask.FilterText(box.Text);
            if (filtered != box.Text)
            {
                box.Text = filtered;
                box.SelectionStart = box.Text.Length;
            }
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            if (mask.Text.Length != 8 || pgn.Text.Length != 8)
            {
                MessageBox.Show("Маска и PGN задаются 8 шестнадцатеричными символами.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            canString = new CANString(canString.Type, active.Checked, manufacturer.Text, model.Text, paramName.Text,
                mask.Text, pgn.Text, offset.Value.ToString(), size.Value.ToString(), bigEndian.Checked, additionalPoint.Checked,
                canString.PassEnabled);
            DialogResult = DialogResult.OK;
        }
    }
}
