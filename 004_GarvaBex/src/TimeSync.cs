/*
 * Decides whether the connected terminal supports setting its clock and, if it does, sends it the
 * current UTC time. Perform requires a connection, a true result from IsAvailable and a USB link
 * before it stops state requests and sends the command.
 */
using System;
using System.Windows.Forms;

namespace GarvaBex
{
    public class TimeSync
    {
        public static bool IsAvailable()
        {
            if (!mainForm.CurrentInterraction.IsFort114Series)
            {
                return false;
            }
            // Non-114m terminals of the series need firmware above 1.69, or 1.69 with beta 57 or
            // later. 114m terminals need firmware above 1.7, or 1.7 with beta 35 or later.
            if (!mainForm.CurrentInterraction.IsFort114mTerminal())
            {
                if ((mainForm.CurrentInterraction.SoftWareVersion.Main > 1.69) || ((mainForm.CurrentInterraction.SoftWareVersion.Main == 1.69)
                    && (mainForm.CurrentInterraction.SoftWareVersion.Beta >= 57)))
                {
                    return true;
                }
            }
            if (mainForm.CurrentInterraction.IsFort114mTerminal())
            {
                if ((mainForm.CurrentInterraction.SoftWareVersion.Main > 1.7) || ((mainForm.CurrentInterraction.SoftWareVersion.Main == 1.7)
                  && (mainForm.CurrentInterraction.SoftWareVersion.Beta >= 35)))
                {
                    return true;
                }
            }
            return false;
        }

        public static void Perform()
        {
            if ((!mainForm.CurrentInterraction.DeviceConnected) || !TimeSync.IsAvailable())
            {
                return;
            }
            if (mainForm.CurrentInterraction.ChannelType != ObvaTro.FortChanneltype.FT_CHANNEL_USB)
            {
                MessageBox.Show("Для синхронизации времени устройство должно быть подключено по USB", "Внимание", MessageBoxButtons.OK);
                return;
            }
            // Clicks the stop button of FCrequestStateButton before the time command is sent.
            GarvaBex.FCrequestStateButton.stopButton.PerformClick();
            DateTime UtcTime = DateTime.UtcNow;
			// The time is formatted as hours:minutes:seconds, then day.month and a two-digit year,
			// giving for example "csettime=14:05:09 " followed by the date part.
			string params2 = string.Format("csettime={0:HH:mm:ss dd.MM.yy}", UtcTime);
            mainForm.CurrentInterraction.fortTerminalManager.GetAtCmdValue(params2);
            MessageBox.Show("Время в терминале успешно обновлено", "Успех!", MessageBoxButtons.OK);
        }
    }
}
