/*
 * Runs the updater window with the given arguments; with none it exits, as the window reads the
 * first.
 */
using System;
using System.Windows.Forms;

namespace Updater
{
    public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length==0)return;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Updater(args));
        }
    }
}
