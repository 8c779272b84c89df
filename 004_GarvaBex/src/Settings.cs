using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarvaBex
{
    /// <summary>
    /// Настройки программы: язык, подсказки, единицы ускорения, карта, сообщения; сохраняются в config.cfg при закрытии программы
    /// </summary>
    public class Settings : Form
    {
        private readonly ComboBox language = new ComboBox();
        private readonly ComboBox units = new ComboBox();
        private readonly ComboBox mapProvider = new ComboBox();
        private readonly CheckBox mapCache = new CheckBox();
        private readonly CheckBox tooltips = new CheckBox();
        private readonly CheckBox showNews = new CheckBox();
        private readonly CheckBox deviceConnectedMessage = new CheckBox();
        private readonly NumericUpDown tcpPort = new NumericUpDown { Maximum = 65535 };

        public Settings()
        {
            Text = "Настройки";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(400, 330);

            var table = new TableLayoutPanel { Location = new Point(12, 12), Size = new Size(376, 240), ColumnCount = 2 };
            AddRow(table, "Язык интерфейса", language, new object[] { "Русский", "English" }, mainForm.Config.Language == CurrentLanguage.En ? 1 : 0);
            AddRow(table, "Единицы ускорения", units, new object[] { "м/с²", "g" }, (int)mainForm.Units);
            AddRow(table, "Карта", mapProvider, Enum.GetNames(typeof(MapProvider)), (int)mainForm.MapProvider);
            tcpPort.Value = mainForm.Config.TcpPort;
            table.Controls.Add(new Label { Text = "TCP-порт", AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(tcpPort);
            AddCheck(table, mapCache, "Кэшировать карту", mainForm.EnableCache);
            AddCheck(table, tooltips, "Показывать подсказки", mainForm.ShowTooltips);
            AddCheck(table, showNews, "Показывать новости при запуске", mainForm.Config.ShowNews);
            AddCheck(table, deviceConnectedMessage, "Предлагать подключить обнаруженный терминал", mainForm.Config.ShowDeviceConnectedMessage);

            var checkUpdates = new Button { Text = "Проверить обновления", Location = new Point(12, 260), AutoSize = true };
            checkUpdates.Click += CheckUpdates_Click;
            var ok = new Button { Text = "OK", Location = new Point(232, 295) };
            ok.Click += Ok_Click;
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(313, 295) };
            Controls.AddRange(new Control[] { table, checkUpdates, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private static void AddRow(TableLayoutPanel table, string name, ComboBox box, object[] items, int selected)
        {
            box.DropDownStyle = ComboBoxStyle.DropDownList;
            box.Items.AddRange(items);
            box.SelectedIndex = selected >= 0 && selected < items.Length ? selected : 0;
            table.Controls.Add(new Label { Text = name, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(box);
        }

        private static void AddCheck(TableLayoutPanel table, CheckBox box, string name, bool value)
        {
            box.Text = name;
            box.Checked = value;
            box.AutoSize = true;
            table.Controls.Add(box);
            table.SetColumnSpan(box, 2);
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            mainForm.EnableCache = mapCache.Checked;
            mainForm.ShowTooltips = tooltips.Checked;
            mainForm.MapProvider = (MapProvider)mapProvider.SelectedIndex;
            mainForm.Config.ShowNews = showNews.Checked;
            mainForm.Config.ShowDeviceConnectedMessage = deviceConnectedMessage.Checked;
            mainForm.Config.TcpPort = (int)tcpPort.Value;

            if ((AccUnits)units.SelectedIndex != mainForm.Units)
            {
                AccelerationUnits.SetAccUnits(new AccelerationUnits((AccUnits)units.SelectedIndex), true);
            }

            var newLanguage = language.SelectedIndex == 1 ? CurrentLanguage.En : CurrentLanguage.Ru;
            if (newLanguage != mainForm.Config.Language)
            {
                mainForm.MainFormObj.change_language_Click(this, EventArgs.Empty);
            }

            DialogResult = DialogResult.OK;
        }

        private async void CheckUpdates_Click(object sender, EventArgs e)
        {
            try
            {
                if (mainForm.MainFormObj == null)
                {
                    return;
                }
                UpdateResult result = await mainForm.MainFormObj.CheckUpdates(false);
                if (result == UpdateResult.UpdateNotAvailable)
                {
                    MessageBox.Show("Установлена последняя версия конфигуратора.", "Обновление", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При проверке обновлений произошла ошибка: " + ex.ToString());
            }
        }
    }
}
