using System;
using System.Drawing;
using System.Windows.Forms;
using VelteVik;

namespace GarvaBex
{
    /// <summary>
    /// Калибровка датчика ускорения для стиля вождения: терминал неподвижен и закреплён, затем команда калибровки гироскопа
    /// </summary>
    public class Calibration : Form
    {
        private readonly Button start = new Button();

        public Calibration()
        {
            Text = "Калибровка";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(380, 120);

            var label = new Label
            {
                Text = "Закрепите терминал в транспортном средстве в рабочем положении. Транспортное средство должно стоять " +
                       "на ровной площадке. Нажмите \"Калибровать\".",
                Location = new Point(12, 9),
                Size = new Size(356, 60)
            };
            start.Text = "Калибровать";
            start.AutoSize = true;
            start.Location = new Point(180, 82);
            start.Click += Start_Click;
            var close = new Button { Text = "Закрыть", DialogResult = DialogResult.Cancel, Location = new Point(293, 82) };
            Controls.AddRange(new Control[] { label, start, close });
            CancelButton = close;
        }

        private void Start_Click(object sender, EventArgs e)
        {
            try
            {
                var resetGyro = new VarIdClass(VarId.CALIBRATE_GYRO);
                resetGyro.SetUShortData(0);
                if (mainForm.CurrentInterraction.SetParamValue(resetGyro, true))
                {
                    MessageBox.Show("Калибровка успешно завершена.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    MessageBox.Show("При калибровке произошла ошибка.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При калибровке произошла ошибка: " + ex.ToString());
            }
        }
    }
}
