using System;
using System.Drawing;
using System.Windows.Forms;
using VelteVik;

namespace GarvaBex
{
    /// <summary>
    /// Запрашивает пароль доступа к терминалу и передаёт его в терминал; статус авторизации вызывающий перечитывает сам
    /// </summary>
    public class AuthRequest : Form
    {
        private readonly TextBox password = new TextBox();

        public AuthRequest()
        {
            Text = "Авторизация";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(320, 110);

            var label = new Label { Text = "Для доступа к конфигурации введите пароль терминала:", Location = new Point(12, 9), Size = new Size(296, 30) };
            password.Location = new Point(12, 42);
            password.Width = 296;
            password.UseSystemPasswordChar = true;
            var ok = new Button { Text = "OK", Location = new Point(152, 75) };
            ok.Click += Ok_Click;
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(233, 75) };
            Controls.AddRange(new Control[] { label, password, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            try
            {
                var pass = new VarIdClass(VarId.VAR_PASSWORD);
                pass.SetStringData(password.Text);
                if (!mainForm.CurrentInterraction.SetParamValue(pass, true))
                {
                    MessageBox.Show("Не удалось передать пароль в терминал.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При передаче пароля в терминал произошла ошибка: " + ex.ToString());
            }
        }
    }
}
