using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarvaBex
{
    /// <summary>
    /// Сообщает о новой версии конфигуратора на сервере: Yes - обновить, No - не обновлять (можно пропустить эту версию)
    /// </summary>
    public class UpdateAvailable : Form
    {
        private readonly CheckBox skipVersion = new CheckBox();

        public UpdateAvailable()
        {
            Text = "Доступно обновление";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(380, 120);

            var label = new Label
            {
                Text = string.Format("Доступна новая версия конфигуратора: {0}. Установить обновление?", mainForm.VersionOnServer.GetVersion()),
                Location = new Point(12, 9),
                Size = new Size(356, 36)
            };
            skipVersion.Text = "Не напоминать об этой версии";
            skipVersion.Location = new Point(12, 50);
            skipVersion.AutoSize = true;
            var update = new Button { Text = "Обновить", DialogResult = DialogResult.Yes, Location = new Point(212, 85) };
            var later = new Button { Text = "Не сейчас", DialogResult = DialogResult.No, Location = new Point(293, 85) };
            Controls.AddRange(new Control[] { label, skipVersion, update, later });
            AcceptButton = update;
            CancelButton = later;
            FormClosing += UpdateAvailable_FormClosing;
        }

        private void UpdateAvailable_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.Yes)
            {
                DialogResult = DialogResult.No;
                if (skipVersion.Checked)
                {
                    mainForm.Config.SkipVersion = mainForm.VersionOnServer;
                }
            }
        }
    }
}
