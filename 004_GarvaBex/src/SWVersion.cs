/*
 * Parses a firmware version string into a numeric main version and a beta number. Either part
 * falls back to zero, with a log entry, when it cannot be extracted. The parameterless constructor
 * keeps the preset defaults.
 */
using System;

namespace GarvaBex
{
    public class SWVersion
    {
        public string fullString = string.Empty;
        public double Main {get; private set;} = 1.69;
        public uint Beta {get; private set;} = 99;

        public SWVersion()
        {}

        public SWVersion(string full)
        {
            fullString = full;
            if (string.IsNullOrEmpty(fullString)) { Main = 0; Beta = 0;}

            try
            {
                // Keeps everything up to two characters past the first dot, so "1.69b05 rel"
                // yields "1.69".
                string main = fullString.Substring(0,fullString.IndexOf(".")+3);
                Main = mainForm.StringToDouble(main);
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Ошибка при получении цифр из версии прошивки: " + ex.ToString());
                Main = 0;
            }

            try
            {
                if (fullString.IndexOf("b") == -1) { Beta = 0; return; }

                var arr1 = fullString.Split(' ');
                // The beta number comes from the first space-separated token, after its first 'b'.
                // For "1.69b05 rel" this gives "05", which is trimmed to "5", so Beta is 5.
                string beta = arr1[0].Substring(arr1[0].IndexOf("b")+1);
                beta = beta.TrimStart(new Char[] { '0' });
                Beta = Convert.ToUInt32(beta);
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При получении бета-версии прошивки произошла ошибка: " + ex.ToString());
                Beta = 0;
            }
        }
    }
}
