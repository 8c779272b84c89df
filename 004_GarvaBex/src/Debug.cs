using System;
using System.Drawing;
using System.Windows.Forms;
using VelteVik;
using VelteVik.FortPacket;

namespace GarvaBex
{
    /// <summary>
    /// Отладочное окно подключенного терминала: отладочные сообщения терминала, AT-команды и отладочные запросы
    /// </summary>
    public class Debug : Form
    {
        private readonly ListBox messages = new ListBox();
        private readonly TextBox command = new TextBox();
        private readonly CheckBox gnssToUsb = new CheckBox();
        private readonly ComboBox task = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
        private readonly NumericUpDown level = new NumericUpDown { Maximum = 5, Width = 45 };
        private readonly FortManager manager;

        /// <summary>
        /// Включена передача данных GNSS в USB: окно не закрывается при отключении второго разъёма
        /// </summary>
        public bool GNSSToUSBActivated
        {
            get { return gnssToUsb.Checked; }
        }

        public Debug()
        {
            Text = "Отладка";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(1020, 560);

            var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 64 };
            command.Width = 300;
            var send = new Button { Text = "AT-команда", AutoSize = true };
            send.Click += Send_Click;
            top.Controls.Add(command);
            top.Controls.Add(send);
            foreach (DebugCommands cmd in Enum.GetValues(typeof(DebugCommands)))
            {
                var button = new Button { Text = cmd.ToString(), AutoSize = true, Tag = cmd };
                button.Click += DebugCommand_Click;
                top.Controls.Add(button);
            }
            task.DataSource = Enum.GetValues(typeof(DebugTaskId));
            var setLevel = new Button { Text = "Уровень отладки", AutoSize = true };
            setLevel.Click += SetLevel_Click;
            top.Controls.AddRange(new Control[] { task, level, setLevel });
            gnssToUsb.Text = "GNSS → USB";
            gnssToUsb.AutoSize = true;
            top.Controls.Add(gnssToUsb);
            var clear = new Button { Text = "Очистить", AutoSize = true };
            clear.Click += (s, e) => messages.Items.Clear();
            top.Controls.Add(clear);

            messages.Dock = DockStyle.Fill;
            messages.HorizontalScrollbar = true;
            Controls.Add(messages);
            Controls.Add(top);

            manager = mainForm.CurrentInterraction.fortTerminalManager;
            manager.DebugPacketReceived += Manager_DebugPacketReceived;
            FormClosed += Debug_FormClosed;
        }

        private void Manager_DebugPacketReceived(DebugPacket debugPacket)
        {
            AddLine(string.Format("{0} {1} {2} {3} {4}", debugPacket.TaskId, debugPacket.MsgId, debugPacket.SigId, debugPacket.Comment, debugPacket.Message));
        }

        private void AddLine(string line)
        {
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => AddLine(line)));
                return;
            }
            messages.Items.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " " + line);
            messages.TopIndex = messages.Items.Count - 1;
        }

        private void Send_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(command.Text))
            {
                return;
            }
            try
            {
                AddLine("> " + command.Text);
                manager.GetAtCmdValue(command.Text);
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При отправке AT-команды произошла ошибка: " + ex.ToString());
            }
        }

        private void DebugCommand_Click(object sender, EventArgs e)
        {
            try
            {
                var cmd = (DebugCommands)((Button)sender).Tag;
                AddLine(cmd + ": " + manager.GetAtCmdValue(cmd));
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При отладочном запросе произошла ошибка: " + ex.ToString());
            }
        }

        private void SetLevel_Click(object sender, EventArgs e)
        {
            try
            {
                var debugTask = (DebugTaskId)task.SelectedItem;
                AddLine(string.Format("{0} = {1}: {2}", debugTask, level.Value, manager.ChangeDebugLevel(debugTask, (byte)level.Value) ? "OK" : "нет ответа"));
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При установке уровня отладки произошла ошибка: " + ex.ToString());
            }
        }

        private void Debug_FormClosed(object sender, FormClosedEventArgs e)
        {
            manager.DebugPacketReceived -= Manager_DebugPacketReceived;
            mainForm.CurrentInterraction.DebugWindowOpened = false;
        }
    }
}
