/*
 * Starts the Windows Forms application and hands the command-line arguments to mainForm.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace GarvaBex
{
    static class Program
    {

        [DllImport("user32.dll")]
        static extern bool SetProcessDPIAware();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // These rendering defaults must be set before the first form is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new mainForm(args));
        }
    }
}
