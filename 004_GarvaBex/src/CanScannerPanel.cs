using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VelteVik;
using VelteVik.Can;

namespace GarvaBex
{
    /// <summary>
    /// Сканер CAN-шины: показывает принятые терминалом CAN-сообщения и задаёт по выбранному сообщению CAN-маску
    /// </summary>
    public class CanScannerPanel : UserControl
    {
        private readonly FortManager manager;
        private readonly ListBox messages = new ListBox();
        private readonly Button startStop = new Button();
        private readonly NumericUpDown maskNumber = new NumericUpDown();
        private readonly TextBox canId = new TextBox();
        private readonly NumericUpDown offset = new NumericUpDown();
        private readonly NumericUpDown bitCount = new NumericUpDown();
        private readonly CheckBox bigEndian = new CheckBox();
        private bool running;

        public CanScannerPanel(FortManager fortManager)
        {
            manager = fortManager;

            var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            startStop.Text = "Старт";
            startStop.AutoSize = true;
            startStop.Click += StartStop_Click;
            top.Controls.Add(startStop);

            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34 };
            maskNumber.Minimum = 1;
            maskNumber.Maximum = CANMaskHelper.MaskCount;
            maskNumber.Width = 50;
            canId.Width = 90;
            offset.Maximum = 63;
            offset.Width = 50;
            bitCount.Minimum = 1;
            bitCount.Maximum = 32;
            bitCount.Value = 8;
            bitCount.Width = 50;
            bigEndian.Text = "Big endian";
            bigEndian.AutoSize = true;
            var setMask = new Button { Text = "Задать маску", AutoSize = true };
            setMask.Click += SetMask_Click;
            bottom.Controls.AddRange(new Control[]
            {
                new Label { Text = "Маска №", AutoSize = true }, maskNumber, new Label { Text = "CAN ID (hex)", AutoSize = true }, canId,
                new Label { Text = "Смещение", AutoSize = true }, offset, new Label { Text = "Бит", AutoSize = true }, bitCount, bigEndian, setMask
            });

            messages.Dock = DockStyle.Fill;
            messages.SelectedIndexChanged += Messages_SelectedIndexChanged;
            Controls.Add(messages);
            Controls.Add(top);
            Controls.Add(bottom);
        }

        private void StartStop_Click(object sender, EventArgs e)
        {
            if (running)
            {
                ForceStop();
                return;
            }
            if (manager == null)
            {
                return;
            }
            try
            {
                manager.CanDbgReceived += Manager_CanDbgReceived;
                manager.StartCanCaptcher(false);
                running = true;
                startStop.Text = "Стоп";
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При запуске CAN Scanner произошла ошибка: " + ex.ToString());
            }
        }

        /// <summary>
        /// Останавливает приём CAN-сообщений (закрытие окна, отключение терминала)
        /// </summary>
        public void ForceStop()
        {
            if (!running)
            {
                return;
            }
            running = false;
            try
            {
                manager.CanDbgReceived -= Manager_CanDbgReceived;
                manager.StopCanCaptcher(false);
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При остановке CAN Scanner произошла ошибка: " + ex.ToString());
            }
            if (!IsDisposed)
            {
                startStop.Text = "Старт";
            }
        }

        private void Manager_CanDbgReceived(CanMsgClass canMsg)
        {
            if (IsDisposed || canMsg == null)
            {
                return;
            }
            BeginInvoke((MethodInvoker)(() =>
            {
                messages.Items.Add(canMsg.RcvTime.ToString("HH:mm:ss.fff") + "  " + BitConverter.ToString(canMsg.Bin).Replace("-", " "));
                messages.TopIndex = messages.Items.Count - 1;
            }));
        }

        private void Messages_SelectedIndexChanged(object sender, EventArgs e)
        {
            // первые 4 байта сообщения - идентификатор CAN (little endian)
            string[] bytes = messages.SelectedItem?.ToString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();
            if (bytes != null && bytes.Length >= 4)
            {
                canId.Text = bytes[3] + bytes[2] + bytes[1] + bytes[0];
            }
        }

        private void SetMask_Click(object sender, EventArgs e)
        {
            uint id;
            if (!uint.TryParse(canId.Text, System.Globalization.NumberStyles.HexNumber, null, out id))
            {
                MessageBox.Show("Введите идентификатор CAN в шестнадцатеричном виде.", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            manager?.SetupTerminalCanMask((int)maskNumber.Value, id, (int)offset.Value, (int)bitCount.Value, bigEndian.Checked);
        }
    }
}
