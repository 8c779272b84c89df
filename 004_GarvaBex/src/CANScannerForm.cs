using System.Drawing;
using System.Windows.Forms;
using VelteVik;

namespace GarvaBex
{
    /// <summary>
    /// Окно CAN Scanner текущего подключения
    /// </summary>
    public class CANScannerForm : Form
    {
        public CanScannerPanel canScannerTest1;

        public CANScannerForm(FortManager manager)
        {
            Text = "CAN Scanner";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(760, 480);
            canScannerTest1 = new CanScannerPanel(manager) { Dock = DockStyle.Fill };
            Controls.Add(canScannerTest1);
            FormClosing += (s, e) => canScannerTest1.ForceStop();
        }
    }
}
