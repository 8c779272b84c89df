/*
 * Fetches version text files from the address in the "UpdateServer" app setting and compares them
 * with the running program's version and with the file version of Updater.exe beside it. Each
 * public method runs two steps: a fetch that stores the server version in a static field, then a
 * check that reads that field. The check runs only after a successful fetch. A failed download is
 * logged and reported as false, the same result as "no update".
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GarvaBex
{
    public static class UpdateChecker
    {
        /// <summary>
        /// Used to find Updater.exe next to the running executable.
        /// </summary>
        public static string ApplicationDirectory = Path.GetDirectoryName(Application.ExecutablePath);

        static ApplicationVersion ConfiguratorVerOnServer;
        static ApplicationVersion UpdaterVerOnServer;

        /// <summary>
        /// Возвращает true, если есть обновление и флаг пропуска is false
        /// </summary>
        /// <param name="checkSkipFlag">Проверять флаг пропуска обновления?</param>
        public static async Task<bool> UpdateAvailableAsync(bool checkSkipFlag = true)
        {
            if (!await GetVersionOnServerAsync())
                return false;

            return CheckIfUpdateAvailable(checkSkipFlag);
        }

        /// <summary>
        /// Получает версию последней версии конфигуратора, опубликованной на сервере
        /// </summary>
        static async Task<bool> GetVersionOnServerAsync()
        {
            try
            {
                // The file name is appended by plain concatenation, so the setting must end with a
                // path separator.
                string VersionFilePath = System.Configuration.ConfigurationManager.AppSettings["UpdateServer"] + "ConfiguratorVersion.txt";

                // The field is set only after the download completes. An exception from the
                // download or from building the ApplicationVersion goes to the catch below.
                using (WebClient client = new WebClient())
                    ConfiguratorVerOnServer = new ApplicationVersion(await client.DownloadStringTaskAsync(VersionFilePath));
                return true;
            }
            catch (Exception ex)
            {
                // The error does not propagate; the caller just gets false.
                mainForm.AddToLog("Произошла ошибка при проверке наличия обновлений: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Проверяет наличие обновления и возвращает true, если доступна более новая версия
        /// </summary>
        static bool CheckIfUpdateAvailable(bool checkSkipFlag = true)
        {
            // The server version is handed to mainForm before the skip test, so it is published
            // even when the result is suppressed.
            mainForm.VersionOnServer = ConfiguratorVerOnServer;

            // A skipped version returns false even if it is newer than the running one; passing
            // false ignores the skip setting.
            if (checkSkipFlag &&
                (mainForm.Config.SkipVersion == ConfiguratorVerOnServer))
                return false;

            ApplicationVersion currentVer = new ApplicationVersion(Application.ProductVersion);
            return ConfiguratorVerOnServer > currentVer;
        }

        public static async Task<bool> UpdaterUpdateAvailableAsync()
        {
            if (!await GetUpdaterVerOnServer())
                return false;

            return CheckIfUpdaterUpdateAvailable();
        }

        static async Task<bool> GetUpdaterVerOnServer()
        {
            try
            {
                string VersionFilePath = System.Configuration.ConfigurationManager.AppSettings["UpdateServer"] + "UpdaterVersion.txt";

                using (WebClient client = new WebClient())
                    UpdaterVerOnServer = new ApplicationVersion(await client.DownloadStringTaskAsync(VersionFilePath));
                return true;
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Произошла ошибка при проверке наличия обновлений: " + ex.Message);
                return false;
            }
        }

        static bool CheckIfUpdaterUpdateAvailable()
        {
            // This step is outside any try block, so a missing Updater.exe makes GetVersionInfo
            // throw to the caller of UpdaterUpdateAvailableAsync.
            string updaterPath = Path.Combine(ApplicationDirectory, "Updater.exe");
            ApplicationVersion currentVer = new ApplicationVersion(FileVersionInfo.GetVersionInfo(updaterPath).FileVersion);
            return UpdaterVerOnServer > currentVer;
        }
    }
}
