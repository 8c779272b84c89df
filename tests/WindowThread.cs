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
    }
}
