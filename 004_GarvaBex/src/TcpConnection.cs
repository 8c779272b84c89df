using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using ObvaTro;

namespace GarvaBex
{
    /// <summary>
    /// Подключение к терминалу TEDIX-V2-LTE по TCP (конфигуратор - клиент): спрашивает адрес и порт и подключает терминал.
    /// Yes - подключен, No - подключиться не удалось, Cancel - пользователь отказался
    /// </summary>
    public class TcpConnection : Form
    {
        private readonly TextBox address = new TextBox();
        private readonly NumericUpDown port = new NumericUpDown();
        private readonly Button connect = new Button();

        public TcpConnection()
        {
            Text = "TCP-клиент";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(300, 110);

            address.Text = "127.0.0.1";
            address.Location = new Point(100, 12);
            address.Width = 188;
            port.Minimum = 1;
            port.Maximum = 65535;
            port.Value = mainForm.Config.TcpPort >= 1 && mainForm.Config.TcpPort <= 65535 ? mainForm.Config.TcpPort : 65060;
            port.Location = new Point(100, 42);
            port.Width = 100;
            connect.Text = "Подключиться";
            connect.AutoSize = true;
            connect.Location = new Point(100, 75);
            connect.Click += Connect_Click;
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(213, 75) };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "IP-адрес", Location = new Point(12, 15), AutoSize = true }, address,
                new Label { Text = "Порт", Location = new Point(12, 45), AutoSize = true }, port, connect, cancel
            });
            AcceptButton = connect;
            CancelButton = cancel;
        }

        private async void Connect_Click(object sender, EventArgs e)
        {
            if (!IPAddress.TryParse(address.Text.Trim(), out _))
            {
                MessageBox.Show("Введите корректный IP-адрес.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            connect.Enabled = false;
            try
            {
                mainForm.CurrentInterraction = new Interraction();
                mainForm.CurrentInterraction.CurrentDevice = new Device(new TcpTedixDevice(address.Text.Trim(), (int)port.Value));
                await mainForm.CurrentInterraction.ConnectDeviceAsync();
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При подключении по TCP произошла ошибка: " + ex.ToString());
            }
            DialogResult = mainForm.CurrentInterraction.DeviceConnected ? DialogResult.Yes : DialogResult.No;
        }
    }
}
