using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>Runs the built update programs from out/ against an HTTP server on 127.0.0.1.</summary>
    public class UpdaterTests : IDisposable
    {
        static readonly string OutDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "out"));
        readonly System.Collections.Generic.List<string> dirs = new System.Collections.Generic.List<string>();

        string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "fort-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            dirs.Add(dir);
            return dir;
        }

        public void Dispose() => dirs.ForEach(d => Directory.Delete(d, true));

        /// <summary>Copies a program from out/ with a .config whose UpdateServer points at url, runs it with mono, returns its exit code.</summary>
        int Run(string exe, string url, string args)
        {
            var bin = TempDir();
            File.Copy(Path.Combine(OutDir, exe), Path.Combine(bin, exe));
            var config = File.ReadAllText(Path.Combine(OutDir, exe + ".config")).Replace("https://updates.example/ConfiguratorUpdater/", url);
            File.WriteAllText(Path.Combine(bin, exe + ".config"), config);
            using (var p = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(bin, exe)}\" {args}") { UseShellExecute = false }))
            {
                if (!p.WaitForExit(60000))
                {
                    p.Kill();
                    p.WaitForExit(10000);
                    Assert.Fail(exe + " did not exit");
                }
                return p.ExitCode;
            }
        }

        [Fact]
        public void UpdaterDownloadsAndUnpacksLatestBuildIntoAppDir()
        {
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (var name in new[] { "one.txt", "two.txt" })
                    using (var w = new StreamWriter(archive.CreateEntry(name).Open())) w.Write(name);
                // a console program that exits at once stands for the new GarvaBex.exe that the updater starts last
                archive.CreateEntryFromFile(Path.Combine(OutDir, "Update.exe"), "GarvaBex.exe");
            }
            var app = TempDir();
            using (var server = new HttpFiles(new System.Collections.Generic.Dictionary<string, byte[]> { ["/LatestBuild.zip"] = zip.ToArray() }))
                Run("Updater.exe", server.Url, $"\"{app}\""); // Mono may crash as the window closes after the start: the exit code says nothing
            Assert.Equal("one.txt", File.ReadAllText(Path.Combine(app, "one.txt")));
            Assert.Equal("two.txt", File.ReadAllText(Path.Combine(app, "two.txt")));
            Assert.False(File.Exists(Path.Combine(app, "LatestBuild.zip")));
            Assert.False(Directory.Exists(Path.Combine(app, "temp")));
        }

        [Fact]
        public void UpdateDownloadsReleaseUpdaterAndIgnoresAMissingOne()
        {
            var app = TempDir();
            var updater = new byte[] { 1, 2, 3 };
            using (var server = new HttpFiles(new System.Collections.Generic.Dictionary<string, byte[]> { ["/Updater.exe"] = updater }))
            {
                Assert.Equal(0, Run("Update.exe", server.Url, $"\"{app}\" Release"));
                Assert.Equal(updater, File.ReadAllBytes(Path.Combine(app, "Updater.exe")));
                // without Release it asks for UpdaterDebug.exe, which the server lacks: nothing is left and the exit code stays 0
                Assert.Equal(0, Run("Update.exe", server.Url, $"\"{app}\""));
                Assert.False(File.Exists(Path.Combine(app, "UpdaterDebug.exe")));
            }
        }
    }
}
