using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarvaBex
{
    /// <summary>
    /// Ввод VIN-кода (17 символов без I, O, Q) в поле конфигурации VIN
    /// </summary>
    public class VINCodeEditor : Form
    {
        public const int VinLength = 17;
        private readonly TextBox vin = new TextBox();
        private readonly TextMask vinMask = new TextMask("vin");
        private readonly FCtextEdit vinItem;

        public VINCodeEditor()
        {
            vinItem = mainForm.MainTabControl.FindItemInProperTabItems("637") as FCtextEdit;

            Text = "VIN-код";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(320, 100);

            vin.Location = new Point(12, 32);
            vin.Width = 296;
            vin.MaxLength = VinLength;
            vin.CharacterCasing = CharacterCasing.Upper;
            vin.Text = vinItem?.GetText() ?? string.Empty;
            vin.TextChanged += Vin_TextChanged;
            var ok = new Button { Text = "OK", Location = new Point(152, 65) };
            ok.Click += Ok_Click;
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(233, 65) };
            Controls.AddRange(new Control[] { new Label { Text = "VIN-код транспортного средства:", Location = new Point(12, 9), AutoSize = true }, vin, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void Vin_TextChanged(object sender, EventArgs e)
        {
            string filtered = vinMask.FilterText(vin.Text);
            if (filtered != vin.Text)
            {
                vin.Text = filtered;
                vin.SelectionStart = vin.Text.Length;
            }
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            if (vin.Text.Length != VinLength)
            {
                MessageBox.Show("VIN-код должен содержать " + VinLength + " символов.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (vinItem == null)
            {
                MessageBox.Show("В конфигурации нет поля VIN-кода.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            vinItem.SetText(vin.Text);
            vinItem.SetBackColor(FCtabItem.ChangedColor);
            DialogResult = DialogResult.OK;
        }
    }
}
