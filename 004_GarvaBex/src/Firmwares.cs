/*
 * Fetches firmware release notes for the connected device's hardware version from an update server
 * and shows them to the user. CheckFirmwareUpdates returns false when no device is connected, no
 * internet connection is detected or the download fails. Otherwise it shows each ';'-separated
 * part of the downloaded text in its own message box and returns true.
 */
using VelteVik;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Windows.Forms;

namespace GarvaBex
{
    public static class Firmwares
    {
        public static async Task<bool> CheckFirmwareUpdates()
        {
            if (!mainForm.CurrentInterraction.DeviceConnected || !NewsDownloader.CheckForInternetConnection(5000))
            {
                return false;
            }
            var serverVersion = await GetVersionOnServer(mainForm.CurrentInterraction.GetHW());
            if (!serverVersion.Item1)
            {
                return false;
            }
            // Text with no ';' gives a single part, and an empty download still gives one empty
            // part and so one empty message box.
            string[] notes = serverVersion.Item2.Split(';');
            Encoding utf8 = Encoding.UTF8;
            Encoding win1251 = Encoding.GetEncoding(1251);

            for(int i = 0; i < notes.Length; i++)
            {
                byte[] buf = win1251.GetBytes(notes[i]);
                byte[] convertByte = Encoding.Convert(win1251, utf8, buf);
                MessageBox.Show(utf8.GetString(convertByte));
            }
            
            return true;
        }

        /// <summary>
        /// Returns (true, text) on success, or (false, empty string) after logging the error
        /// message. The hardware string is inserted into the download path as it is.
        /// </summary>
        private static async Task<Tuple<bool, string>> GetVersionOnServer(string hw)
        {
            string ver = string.Empty;
            try
            {
                string releaseVerLink = "https://updates.example/ConfiguratorFirmwares/" + hw + "/ReleaseVersion.txt";
                using (var client = new WebClient())
                {
                    ver = await client.DownloadStringTaskAsync(releaseVerLink);
                }
                return new Tuple<bool, string>(true, ver);
            }
            catch (Exception error)
            {
                mainForm.AddToLog("Произошла ошибка при проверке наличия обновлений: " + error.Message);
                return new Tuple<bool, string>(false, ver);
            }
        }
    }
}
