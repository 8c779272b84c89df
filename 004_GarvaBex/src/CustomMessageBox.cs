using System.Drawing;
using System.Windows.Forms;

namespace GarvaBex
{
    /// <summary>
    /// Сообщение об ошибке чтения/записи параметра: OK - пропустить, Retry - повторить, Cancel - прервать операцию,
    /// Ignore - пропускать такие сообщения до конца операции
    /// </summary>
    public class CustomMessageBox : Form
    {
        public enum Buttons { OKRetry, OKRetryCancel, RetryCancel }

        public CustomMessageBox(string caption, string text, Buttons buttons)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ControlBox = false;
            ClientSize = new Size(440, 110);

            Controls.Add(new Label { Text = text, Location = new Point(12, 9), Size = new Size(416, 50) });

            var flow = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, Height = 40 };
            if (buttons != Buttons.OKRetry)
            {
                flow.Controls.Add(new Button { Text = "Отменить", DialogResult = DialogResult.Cancel, AutoSize = true });
            }
            flow.Controls.Add(new Button { Text = "Повторить", DialogResult = DialogResult.Retry, AutoSize = true });
            if (buttons != Buttons.RetryCancel)
            {
                flow.Controls.Add(new Button { Text = "Пропустить все", DialogResult = DialogResult.Ignore, AutoSize = true });
                flow.Controls.Add(new Button { Text = "Пропустить", DialogResult = DialogResult.OK, AutoSize = true });
            }
            Controls.Add(flow);
        }
    }
}
