using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Mono's WindowsFormsSynchronizationContext posts, for the whole process, to one control made on the first thread that used it;
    /// xunit runs each test on a pool thread of its own, so completions and continuations would wait for a thread that no longer pumps.
    /// A window test makes its own thread the one they come back to, as the program's single UI thread is under Application.Run.
    /// </summary>
    static class WindowThread
    {
        public static void Use()
        {
            var control = new Control();
            control.CreateControl();
            typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, control);
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        /// <summary>Pumps the thread's window messages until done or the seconds are over; answers done().</summary>
        public static bool PumpUntil(Func<bool> done, int seconds)
        {
            for (var until = DateTime.Now.AddSeconds(seconds); !done() && DateTime.Now < until; Thread.Sleep(10))
                Application.DoEvents();
            return done();
        }

        /// <summary>A port on 127.0.0.1 that was free a moment ago (bound to 0, then let go).</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>The window's FortWatcher USB poll (a System.Threading.Timer once FortWatcherSettings ran), for the test to stop.</summary>
        public static IDisposable WatcherPoll(GarvaBex.mainForm form)
        {
            var watcher = typeof(GarvaBex.mainForm).GetField("fortWatcher", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            return (IDisposable)watcher.GetType().GetField("pollTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(watcher);
        }
    }
}
