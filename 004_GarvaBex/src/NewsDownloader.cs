/*
 * Downloads news from the server whose base address is the NewsServer app setting into the
 * application directory. GetNews fetches news.html and parses the version attribute of its html
 * element into mainForm.NewsFileVersionOnServer. If images are enabled in mainForm.Config, it then
 * queues the distinct img sources and downloads them one at a time, with each async completion
 * starting the next. Images whose local size already equals the server's Content-Length are
 * skipped. GetNewsVersion reads a plain version.txt instead, and DownloadNews saves the PDF and
 * clears the images folder.
 */
using System;
using System.IO;
using System.Net;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using HtmlAgilityPack;
using Path = System.IO.Path;

namespace GarvaBex
{
    public static class NewsDownloader
    {
        /// <summary>
        /// Directory of the running executable; every local path in this class is built from it.
        /// </summary>
        public static string ApplicationDirectory = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
        /// <summary>
        /// Raised once for each image that finishes downloading without error, not once when the
        /// whole queue is done.
        /// </summary>
        public static event DownloadCompleteEventHandler DownloadComplete;
        /// <summary>
        /// Shared by DownloadImages and the completion chain; each DownloadImages call replaces it
        /// with a fresh queue.
        /// </summary>
        static Queue<string> ImgSources;
        
        /// <summary>
        /// Returns true only when a response arrives within timeoutMs. Timeouts, error status codes
        /// and a missing ConnectionCheckUrl setting all raise exceptions, which are caught and
        /// become false.
        /// </summary>
        public static bool CheckForInternetConnection(int timeoutMs = 5000)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["ConnectionCheckUrl"]);
                request.KeepAlive = false;
                request.Timeout = timeoutMs;
                using (var response = (HttpWebResponse)request.GetResponse())
                    return true;
            } 
            catch 
            { 
                return false; 
            }
        }
        
        public static bool GetNewsVersion()
        {
            try
            {
                WebClient client = new WebClient();
                string uri = System.Configuration.ConfigurationManager.AppSettings["NewsServer"] + "version.txt";
                // The number goes through a temporary local file named version, which is read and
                // then deleted.
                client.DownloadFile(uri, ApplicationDirectory + $"/version");
                string data = File.ReadAllText(ApplicationDirectory + $"/version");
                File.Delete(ApplicationDirectory + $"/version");
                // The parse writes straight into mainForm.NewsFileVersionOnServer and sets it to 0
                // on failure. Trailing whitespace is allowed, so "12\n" gives 12.
                return int.TryParse(data, out mainForm.NewsFileVersionOnServer);
            }
            catch (Exception)
            {
                return false;
            }
        }
          
        public static bool DownloadNews()
        {
            try
            {
                WebClient client = new WebClient();
                string uri = System.Configuration.ConfigurationManager.AppSettings["NewsServer"] + "news.pdf";
                // Overwrites any earlier copy under the same fixed name in mainForm.DocsDirectory.
                client.DownloadFile(uri, Path.Combine(mainForm.DocsDirectory, "Новости TalriVo.pdf"));
                // Removes all images cached by GetNews once the PDF has been saved.
                if (Directory.Exists(ApplicationDirectory + "/images"))
                    Directory.Delete(ApplicationDirectory + "/images", true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
       
        public static GetNewsResult GetNews()
        {
            // Short-circuits, so images are attempted only after news.html has downloaded and its
            // version has parsed. Success means the first image download has started, not that all
            // images are on disk.
            if (DownloadFile() && DownloadImages())
                return GetNewsResult.Success;
            else
                return GetNewsResult.UnknownError;
        }
        
        static bool DownloadFile()
        {
            try
            {
                WebClient client = new WebClient();
                string uri = System.Configuration.ConfigurationManager.AppSettings["NewsServer"] + "news.html";

                client.DownloadFile(uri, ApplicationDirectory + "/news.html");
                // The throw turns a version that will not parse into false through the catch
                // below; news.html stays on disk.
                if (!GetFileVersion())
                    throw new Exception();
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        static bool GetFileVersion()
        {
            // Uses the first non-empty version attribute on any html element. For example, <html
            // version="7"> gives 7. If there is none, FirstOrDefault yields null, TryParse returns
            // false and the version becomes 0.
            return int.TryParse(new HtmlWeb()
                                  .Load(ApplicationDirectory + $"/news.html")
                                  .DocumentNode
                                  .Descendants("html")
                                  .Select(e => e.GetAttributeValue("version", null))
                                  .Where(s => !String.IsNullOrEmpty(s))
                                  .Distinct()
                                  .FirstOrDefault(), out mainForm.NewsFileVersionOnServer);
        }
        
        /// <summary>
        /// Parses the downloaded file again; the query is lazy and is only run when the Queue
        /// constructor enumerates it.
        /// </summary>
        static IEnumerable<string> GetImageSources()
        {
            return new HtmlWeb()
                         .Load(ApplicationDirectory + $"/news.html")
                         .DocumentNode
                         .Descendants("img")
                         .Select(e => e.GetAttributeValue("src", null))
                         .Where(s => !String.IsNullOrEmpty(s))
                         .Distinct();
        }
        
        static bool DownloadImages()
        {
            try
            {
                if (mainForm.Config.LoadImages)
                {
                    ImgSources = new Queue<string>(GetImageSources());
                    Directory.CreateDirectory(ApplicationDirectory + "/images");
                    DownloadImage();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        private static string LastFileName = "";
        private static void DownloadImage()
        {
            if (ImgSources.Any())
            {
                // Only the last path segment is kept, and the file is fetched from NewsServer +
                // "images/". For example, "img/logo.png" is fetched as images/logo.png.
                // LastFileName tells the completion handler which file to delete on error.
                string fileName = LastFileName = ImgSources.Dequeue().Split('/').Last();
                // A matching local file is skipped by recursing to the next entry, so a long run
                // of cached files deepens the call stack.
                if (File.Exists(ApplicationDirectory + "/images/" + fileName) && FilesAreEqual(fileName))
                {
                    DownloadImage();
                    return;
                }

                WebClient client = new WebClient();
                client.DownloadFileCompleted += Client_DownloadFileCompleted;
                // Only one download is in flight at a time, because the next one starts from the
                // completion handler.
                client.DownloadFileAsync(new Uri(System.Configuration.ConfigurationManager.AppSettings["NewsServer"] + "images/" + fileName),
                                         ApplicationDirectory + "/images/" + fileName);
            }
        }
        
        static bool FilesAreEqual(string fileName)
        {
            FileInfo fi = new FileInfo(ApplicationDirectory + "/images/" + fileName);
            // Only the byte length is compared. A -1 from GetFileSize never matches a real file
            // length, so the image is downloaded again. A failing HEAD request throws to the
            // caller.
            return fi.Length == GetFileSize(System.Configuration.ConfigurationManager.AppSettings["NewsServer"] + "images/" + fileName);
        }
        
        public static long GetFileSize(string url)
        {
            // Stays -1 when the Content-Length header is absent or not a number.
            long result = -1;
            System.Net.WebRequest req = System.Net.WebRequest.Create(url);
            req.Method = "HEAD";
            using (System.Net.WebResponse resp = req.GetResponse())
            {
                if (long.TryParse(resp.Headers.Get("Content-Length"), out long ContentLength))
                {
                    result = ContentLength;
                }
            }
            return result;
        }
        
        private static void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Deletes the partly written file of the failed download.
            if (e.Error != null)
                File.Delete(ApplicationDirectory + "/images/" + LastFileName);
            else
                DownloadComplete?.Invoke();
            // An exception while starting the next download is discarded, and the images still
            // queued are then not fetched.
            try
            {
                DownloadImage();
            }
            catch
            {
            }
        }
    }
}
