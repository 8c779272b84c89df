/*
 * Splits a Wi-Fi module version string such as "6.0.1-2" into numeric Major, Minor, Patch and a
 * suffix Version, then decides whether the module needs updating. Without a usable string the
 * defaults stay 1.0.0 with Version 1. Empty input gives 0.0.0. A parse error is logged and also
 * gives 0.0.0.
 */
using System;

namespace GarvaBex
{
    public class WifiSWVersion
    {
        public string fullString = string.Empty;
        public uint Major { get; private set; } = 1;
        public uint Minor { get; private set; } = 0;
        public uint Patch { get; private set; } = 0;
        public uint Version { get; private set; } = 1;

        /// <summary>
        /// Minor is ignored: "6.3.0" gives true, "6.0.1" false, "5.9.9" true, and an empty string
        /// always false.
        /// </summary>
        public bool VersionShouldBeUpdated { get { return !string.IsNullOrEmpty(fullString) && ((Major < 6) || ((Major == 6) && (Patch < 1))); } }

        public WifiSWVersion(string full)
        {
            fullString = full;
            if (string.IsNullOrEmpty(fullString))
            {
                Major = 0;
                Minor = 0;
                Patch = 0;   
            }
            
            try
            {
                //Отсекаем -V, если есть
                if (fullString.IndexOf("-") != -1)
                {
                    // "6.0.1-2" sets Version to 2 and leaves fullString as "6.0.1"; any text after
                    // a second dash is dropped.
                    Version = Convert.ToUInt32(fullString.Split('-')[1]);
                    fullString = fullString.Split('-')[0];
                }                                   //Присваиваем старшие версии/патч/подверсию
                string[] numbers = fullString.Split('.');
                // Strings without exactly three parts keep the current values, so "6.1" stays
                // 1.0.0 and reports an update is needed.
                if (numbers.Length == 3)
                {
                    Major = Convert.ToUInt32(numbers[0]);
                    Minor = Convert.ToUInt32(numbers[1]);
                    Patch = Convert.ToUInt32(numbers[2]);
                }
            }
            catch (Exception ex)
            {
                // A null string fails on IndexOf and ends here. Version keeps any value already
                // parsed.
                mainForm.AddToLog($"Ошибка при получении цифр из версии Wifi-модуля: {ex}");
                //Если что-то пошло не так. Хотя все равно ничего не сделаем :)
                Major = 0;
                Minor = 0;
                Patch = 0;
            }
        }

    }
}
