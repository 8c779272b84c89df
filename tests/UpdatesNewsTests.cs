using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using GarvaBex;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Update check, news and the start-up chain against an HTTP server on 127.0.0.1. Each job runs in its own
    /// AppDomain whose config is GarvaBex.exe.config with the servers pointed at the local one (the program reads them from appSettings).
    /// </summary>
    public class UpdatesNewsTests
    {
        /// <summary>Runs job in a new AppDomain configured by GarvaBex.exe.config with every server moved to url.</summary>
        static T InDomain<T>(string url, Func<Job, T> job)
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var config = Path.GetTempFileName();
            File.WriteAllText(config, File.ReadAllText(Path.Combine(bin, "GarvaBex.exe.config"))
                .Replace("https://updates.example/", url).Replace("https://news.example/", url).Replace("http://www.gstatic.com/", url));
            var domain = AppDomain.CreateDomain("updates-news", null, new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = config });
            try
            {
                return job((Job)domain.CreateInstanceAndUnwrap(typeof(Job).Assembly.FullName, typeof(Job).FullName));
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        /// <summary>The program's side, run inside the configured AppDomain.</summary>
        public class Job : MarshalByRefObject
        {
            readonly mainForm form;

            public Job()
            {
                Directory.CreateDirectory(mainForm.LogsDirectory);
                form = new mainForm(new string[0]);
            }

            static object Call(object target, string name, params object[] args) =>
                target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);

            /// <summary>CheckUpdates(true) as timer1_Tick awaits it; an offered update is answered No with "don't remind" ticked.</summary>
            public string CheckUpdatesAnsweringNo()
            {
                string offered = null;
                var answer = new System.Windows.Forms.Timer { Interval = 50 };
                answer.Tick += (s, e) =>
                {
                    var dialog = Application.OpenForms.OfType<UpdateAvailable>().FirstOrDefault();
                    if (dialog == null) return;
                    offered = dialog.Controls.OfType<Label>().First().Text;
                    dialog.Controls.OfType<CheckBox>().First().Checked = true;
                    dialog.Controls.OfType<Button>().First(b => b.DialogResult == DialogResult.No).PerformClick();
                };
                answer.Start();
                var task = form.CheckUpdates(true);
                WindowThread.PumpUntil(() => task.IsCompleted, 20);
                answer.Stop();
                return $"{task.Result}|{offered}|{mainForm.Config.SkipVersion.GetVersion()}";
            }

            /// <summary>The news worker's DoWork with the documents folder in dir; answers the file the button opens and the Config marks.</summary>
            public string DownloadNews(string dir)
            {
                mainForm.DocsDirectory = NewsDownloader.ApplicationDirectory = dir;
                Call(form, "newsDownloaderWorker_DoWork", null, null);
                var opened = Path.Combine(dir, "Новости TalriVo.pdf");   // the name NewsButton_Click opens
                return $"{(File.Exists(opened) ? File.ReadAllText(opened) : "no file")}|{mainForm.Config.NewsFileVer}|{mainForm.Config.NewsUnread}";
            }

            /// <summary>timer1_Tick (interface, update check, news worker) until device watching has started; answers
            /// whether it started, FormReady and how many windows other than the main one came up (each is closed).</summary>
            public string StartUp()
            {
                int dialogs = 0;
                var close = new System.Windows.Forms.Timer { Interval = 50 };
                close.Tick += (s, e) => { foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList()) { dialogs++; f.Close(); } };
                close.Start();
                Call(form, "timer1_Tick", null, EventArgs.Empty);
                WindowThread.PumpUntil(() => WindowThread.WatcherPoll(form) != null, 20);
                close.Stop();
                var started = WindowThread.WatcherPoll(form);
                started?.Dispose();
                form.Dispose();
                return $"{started != null}|{mainForm.CurrentInterraction.FormReady}|{dialogs}";
            }
        }

        [Fact]
        public void NewerVersionIsOfferedAndNoSkipsItUntilANewerOne()
        {
            var files = new Dictionary<string, byte[]>
            {
                ["/generate_204"] = new byte[0],
                ["/ConfiguratorUpdater/ConfiguratorVersion.txt"] = Encoding.ASCII.GetBytes("9.1.0.0"),
            };
            using (var server = new HttpFiles(files))
                Assert.Equal(new[] { "UserCancelled|Доступна новая версия конфигуратора: 9.1.0.0. Установить обновление?|9.1.0.0", "UpdateNotAvailable||9.1.0.0" },
                             InDomain(server.Url, job => new[] { job.CheckUpdatesAnsweringNo(), job.CheckUpdatesAnsweringNo() }));
        }

        [Fact]
        public void NewerNewsVersionDownloadsTheFileTheButtonOpensAndMarksItUnread()
        {
            var dir = Path.Combine(Path.GetTempPath(), "fort-news-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var files = new Dictionary<string, byte[]>
            {
                ["/generate_204"] = new byte[0],
                ["/ConfiguratorNews/version.txt"] = Encoding.ASCII.GetBytes("3"),
                ["/ConfiguratorNews/news.pdf"] = Encoding.ASCII.GetBytes("%PDF news 3"),
            };
            try
            {
                using (var server = new HttpFiles(files))
                    Assert.Equal("%PDF news 3|3|True", InDomain(server.Url, job => job.DownloadNews(dir)));
                Assert.False(File.Exists(Path.Combine(dir, "version")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void WithNoServerTheStartUpChainEndsQuietlyAndDeviceWatchingStarts()
        {
            // the state after the first start (the news were shown once), restored afterwards
            var key = Registry.CurrentUser.CreateSubKey(@"Software\TalriVo\GarvaBex");
            var before = key.GetValue("NewsWasShowed");
            key.SetValue("NewsWasShowed", 1, RegistryValueKind.DWord);
            key.Flush();                                        // Mono: the job's AppDomain reads the registry from disk
            try
            {
                Assert.Equal("True|True|0", InDomain($"http://127.0.0.1:{WindowThread.FreePort()}/", job => job.StartUp()));
            }
            finally
            {
                if (before == null) key.DeleteValue("NewsWasShowed");
                else key.SetValue("NewsWasShowed", before, RegistryValueKind.DWord);
                key.Close();
            }
        }
    }
}
