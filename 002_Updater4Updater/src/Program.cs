/*
 * Downloads an updater executable from the server named in the UpdateServer app setting into the
 * directory given as the first argument, using the release or debug file name according to the
 * second argument.
 */
using System;
using System.Linq;
using System.Net;

namespace Updater4Updater
{
    public class Program
    {
        private static string ApplicationDirectory = "";
        private static bool IsReleaseVersion = false;

        private static WebClient webClient;
        static void Main(string[] args)
        {
            // Without arguments there is no target directory, so nothing is downloaded.
            if (args.Length == 0)
            {
                return;
            }
            ApplicationDirectory = args[0];
            // Only an exact second argument "Release" selects Updater.exe; anything else picks
            // UpdaterDebug.exe.
            IsReleaseVersion = args.Length > 1 && args[1] == "Release";

            UpdateUpdater();
        }

        static private bool UpdateUpdater()
        {
            try
            {
                string baseFrom = System.Configuration.ConfigurationManager.AppSettings["UpdateServer"];
                string from;
                string to;

                if (!IsReleaseVersion)
                {
                    from = System.IO.Path.Combine(baseFrom, "UpdaterDebug.exe");
                    to = System.IO.Path.Combine(ApplicationDirectory, "UpdaterDebug.exe");
                }
                else
                {
                    from = System.IO.Path.Combine(baseFrom, "Updater.exe");
                    to = System.IO.Path.Combine(ApplicationDirectory, "Updater.exe");
                }

                webClient = new WebClient();

                webClient.DownloadFile(new Uri(from), to);

                return true;
            }
            catch
            {
                // Any error, whether from a missing setting, a bad URI or the download, returns
                // false, which Main ignores.
                return false;
            }
        }
    }
}
