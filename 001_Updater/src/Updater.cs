/*
 * Updates an installed application in place from a server archive while a small window shows
 * progress. The constructor takes the install directory from the first argument. The archive size
 * is read for a free-space check, running GarvaBex processes are ended, and the download starts on
 * a new thread. On success the archive is unpacked, copied over the install directory and deleted;
 * after any download outcome GarvaBex.exe is started and the updater exits.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Updater
{
    public class Updater : Form
    {
        public static string LogsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Contoso Labs", "Contoso Configurator Logs");

        private string ApplicationDirectory = "";
        private WebClient webClient;

        /// <summary>
        /// Set by GetFileSizeAsync to four times the archive size and read by the space check.
        /// </summary>
        private long totalSpaceNeeded;

        private IContainer components;
        private ProgressBar ProgressBar;
        private Label CurrentTask;
        private Label PercentCompleted;

        public Updater(string[] args)
        {
            InitializeComponent();
            ApplicationDirectory = args[0];
            // StartDownload is async void, so the constructor returns at its first await and its
            // errors are handled only inside it.
            StartDownload();

        }

        /// <summary>
        /// Called before the download so no GarvaBex process is running when the new files are
        /// copied and RunNewVersion starts it again.
        /// </summary>
        private void CloseConfigurator()
        {
            foreach(var process in System.Diagnostics.Process.GetProcesses())
            {
                if(process.ProcessName == "GarvaBex")
                {
                    process.Kill();
                }
            }
        }

        private async void StartDownload()
        {
            try
            {
                string url = System.Configuration.ConfigurationManager.AppSettings["UpdateServer"];
                string latestBuildPath = Path.Combine(url, "LatestBuild.zip");
                string downloadPath = Path.Combine(ApplicationDirectory, "LatestBuild.zip");

                if (File.Exists(downloadPath))
                {
                    File.Delete(downloadPath);
                }

                // Must finish before the space check, because it sets totalSpaceNeeded.
                await GetFileSizeAsync(latestBuildPath);

                DriveInfo diskInfo = new DriveInfo(new Uri(ApplicationDirectory).LocalPath);

                // With an 80 MB archive, 320 MB must be free; otherwise the process exits with
                // code 5 before anything is closed or downloaded.
                if (diskInfo.AvailableFreeSpace < totalSpaceNeeded)
                {
                    MessageBox.Show("Недостаточно свободного места, обновление невозможно", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    Environment.Exit(5);
                    return;
                }
                else
                {
                    PercentCompleted.Visible = true;
                }

                CloseConfigurator();

                // The download runs from another thread, so the event handlers change controls
                // only through BeginInvoke.
                Thread thread = new Thread(() =>
                {
                    webClient = new WebClient();
                    webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
                    webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
                    webClient.DownloadFileAsync(new Uri(latestBuildPath), downloadPath);
                });

                thread.Start();
                
                
            }
            catch (Exception ex)
            {
                // Failures before the download starts are logged, shown and followed by
                // Application.Exit, without starting GarvaBex.exe.
                AddToLog($"Error - {ex}");
                MessageBox.Show(ex.Message, "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                Application.Exit();
            }
        }

        /// <summary>
        /// Opens the archive URL only to read its Content-Length header, then closes the stream
        /// unread; it also replaces the shared webClient field.
        /// </summary>
        private async System.Threading.Tasks.Task GetFileSizeAsync(string latestBuildPath)
        {
            webClient = new WebClient();
            Stream stream = await webClient.OpenReadTaskAsync(new Uri(latestBuildPath));
            Int64 fileSize = Convert.ToInt64(webClient.ResponseHeaders["Content-Length"]);
            // A missing header converts to 0, so no free space is then required.
            totalSpaceNeeded = (fileSize * 3) + fileSize;
            stream.Close();
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.BeginInvoke(new MethodInvoker(() =>
            {
                double receive = double.Parse(e.BytesReceived.ToString());
                double total = double.Parse(e.TotalBytesToReceive.ToString());
                double percentage = receive / total * 100;
                // The bar's Maximum is 1000, so the whole percentage is scaled by ten: 37.85 %
                // becomes 370, while the label shows 37.9 %.
                ProgressBar.Value = (int)Math.Truncate(percentage)*10;
                PercentCompleted.Text = $"{Math.Round(percentage, 1):F1} %";
            }));
        }

        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            this.BeginInvoke(new MethodInvoker(() =>
            {
                ProgressBar.Value = 0;
                PercentCompleted.Text = "";
                if (e.Cancelled)
                {
                    CurrentTask.Text = "Отменено";
                }
                else
                {
                    CurrentTask.Text = "Распаковка...";
                }
            }));
            // A failed or cancelled download skips unpacking, logs any error and still restarts
            // the application.
            if (e.Error != null || e.Cancelled)
            {
                if (e.Error != null) AddToLog($"Error - {e.Error}");
                RunNewVersion();
                return;
            }
            ExtractZIP();
            this.BeginInvoke(new MethodInvoker(() => CurrentTask.Text = "Готово."));
            RunNewVersion();

        }

        /// <summary>
        /// Unpacks into a temp subfolder, copies that over the install directory, then deletes the
        /// subfolder and the archive; exceptions are not caught here.
        /// </summary>
        private void ExtractZIP()
        {
            //распаковать архив
            string zipPath = Path.Combine(ApplicationDirectory, "LatestBuild.zip");

            string extractPath = Path.Combine(ApplicationDirectory, "temp");

            //создать временную папку
            Directory.CreateDirectory(extractPath);

            // Entry names are decoded with the current culture's OEM code page.
            ZipFile.ExtractToDirectory(zipPath, extractPath, Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage));

            Copy(extractPath, ApplicationDirectory);

            Directory.Delete(extractPath, true);
            File.Delete(zipPath);
        }

        /// <summary>
        /// Copies a tree recursively, overwriting same-named files; a file that fails is logged and
        /// skipped, and any other error is logged and ends only that folder's copy.
        /// </summary>
        public static void Copy(string sourceDir, string targetDir)
        {
            try
            {
                Directory.CreateDirectory(targetDir);

                foreach (var file in Directory.GetFiles(sourceDir))
                {
                    try
                    {
                        File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), true);
                    }
                    catch (Exception ex) { AddToLog("Error copy " + file + ": " + ex.Message); }
                }

                foreach (var folder in Directory.GetDirectories(sourceDir))
                    Copy(folder, Path.Combine(targetDir, new DirectoryInfo(folder).Name));
            }
            catch (Exception ex)
            {
                AddToLog(ex.Message);
            }
        }

        /// <summary>
        /// Starts GarvaBex.exe from the install directory, then ends the updater's message loop.
        /// </summary>
        private void RunNewVersion()
        {
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = Path.Combine(ApplicationDirectory, "GarvaBex.exe"),
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal,
                CreateNoWindow = false
            };
            System.Diagnostics.Process.Start(startInfo);
            Application.Exit();
        }

        /// <summary>
        /// Appends a timestamped line to a log named after today's date as yyyy_MM_dd; every
        /// failure is swallowed so logging never throws.
        /// </summary>
        public static void AddToLog(string msg)
        {
            try
            {
                string fileName = DateTime.Now.ToString("yyyy_MM_dd") + ".log";
                string fullFileName = Path.Combine(LogsDirectory, fileName);
                string line = $"[{DateTime.Now}] {msg}\r\n";
                File.AppendAllText(fullFileName, line);
            }
            catch { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a fixed, centered window without a control box; the percent label stays hidden
        /// until the space check passes.
        /// </summary>
        private void InitializeComponent()
        {
            this.ProgressBar = new ProgressBar();
            this.CurrentTask = new Label();
            this.PercentCompleted = new Label();
            this.SuspendLayout();
            // 
            // ProgressBar
            // 
            this.ProgressBar.Location = new Point(12, 60);
            this.ProgressBar.Maximum = 1000;
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Size = new Size(661, 31);
            this.ProgressBar.TabIndex = 3;
            // 
            // CurrentTask
            // 
            this.CurrentTask.AutoSize = true;
            this.CurrentTask.Font = new Font("Microsoft Sans Serif", 16.2F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.CurrentTask.Location = new Point(12, 10);
            this.CurrentTask.Name = "CurrentTask";
            this.CurrentTask.Size = new Size(204, 32);
            this.CurrentTask.TabIndex = 5;
            this.CurrentTask.Text = "Обновление...";
            // 
            // PercentCompleted
            // 
            this.PercentCompleted.AutoSize = true;
            this.PercentCompleted.Font = new Font("Microsoft Sans Serif", 16.2F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.PercentCompleted.Location = new Point(222, 10);
            this.PercentCompleted.Name = "PercentCompleted";
            this.PercentCompleted.Size = new Size(40, 32);
            this.PercentCompleted.TabIndex = 6;
            this.PercentCompleted.Text = "%";
            this.PercentCompleted.Visible = false;
            // 
            // Updater
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(700, 146);
            this.ControlBox = false;
            this.Controls.Add(this.PercentCompleted);
            this.Controls.Add(this.CurrentTask);
            this.Controls.Add(this.ProgressBar);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Updater";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Обновление Contoso Configurator";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
