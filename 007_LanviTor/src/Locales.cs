/*
 * Loads plain-text translation tables from "locale.<code>.txt" files in a Locales folder beside
 * the assembly and uses them to translate strings and the text of WinForms controls. SetLocale
 * fills two static tables: one for the chosen language and one for English as a fallback.
 * GetTranslate and the Apply methods look a key up in the chosen table, then in English, and
 * otherwise keep the key itself. The Fill methods walk a form the same way as the Apply methods
 * but append "Form.Control=Text" lines to the current locale file. Both walks set the shared
 * componentName, which prefixes every key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace LanviTor
{
    /// <summary>
    /// The Locale values map to file codes in SetLocale: ru, en, zh and it.
    /// </summary>
    public enum Locale
    {
        Russian, English, Chinese, Italian
    }

    public static class Translator
    {
        /// <summary>
        /// Holds keys for the selected locale; it keeps its previous contents if that locale's file
        /// is absent.
        /// </summary>
        static Hashtable hashCurrentLang = new Hashtable();
        /// <summary>
        /// Holds the English fallback table, which is only reloaded when a non-English locale is
        /// set.
        /// </summary>
        static Hashtable hashEng = new Hashtable();
        static Locale currLocale = Locale.English;
        static string localesDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Locales");
        /// <summary>
        /// This is the file that AddTranslateStringToFile appends to; it stays empty until
        /// SetLocale finds at least one matching file.
        /// </summary>
        static string localeFile = string.Empty;
        /// <summary>
        /// This flag lets GetTranslate set up English on first use if SetLocale was never called.
        /// </summary>
        static bool initialized = false;

        public static void SetLocale(Locale locale)
        {
            currLocale = locale;
            string localeFlag = string.Empty;

            var existsLocales = GetExistsLocales();

            switch (locale)
            {
                case Locale.Russian: localeFlag = "ru"; break;
                case Locale.English: localeFlag = "en"; break;
                case Locale.Chinese: localeFlag = "zh"; break;
                case Locale.Italian: localeFlag = "it"; break;
            }

            // If there is no "locale.ru.txt" but there is a "locale.ru-RU.txt", Russian uses the
            // regional file.
            if (localeFlag == "ru" && !existsLocales.Contains(localeFlag) && existsLocales.Contains("ru-RU"))
                localeFlag = "ru-RU";

            if(existsLocales.Contains(localeFlag))
            {
                localeFile = Path.Combine(localesDir, string.Format("locale.{0}.txt", localeFlag));
                hashCurrentLang = GetLocaleHastable(localeFile);
            }

            // For a non-English locale, English is loaded as the second lookup level, and
            // localeFile ends up pointing at the English file.
            if (currLocale != Locale.English && existsLocales.Contains("en"))
            {
                localeFile = Path.Combine(localesDir, "locale.en.txt");
                hashEng = GetLocaleHastable(localeFile);
            }

            initialized = true;
        }

        /// <summary>
        /// Returns the middle part of each "locale.X.txt" name, for example "ru-RU" from
        /// "locale.ru-RU.txt". Names with a different number of dots, such as "locale.en.bak.txt",
        /// are skipped, and a missing folder gives an empty list.
        /// </summary>
        private static List<string> GetExistsLocales()
        {
            var result = new List<string>();
            try
            {
                var dir = new DirectoryInfo(localesDir);
                foreach(var item in dir.GetFiles("locale.*"))
                {
                    if (item.Extension != ".txt") continue;

                    var name = item.Name.Split('.');
                    if (name.Length != 3) continue;

                    result.Add(name[1]);
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Parses "key=value" lines into a table. A line without "=" is added to the previous key's
        /// value after "\r\n", so multi-line texts written by AddTranslateStringToFile load back
        /// whole. For example, "A=one" followed by "two" gives A = "one\r\ntwo".
        /// </summary>
        private static Hashtable GetLocaleHastable(string filePath)
        {
            Hashtable hashtable = new Hashtable();

            if(!File.Exists(filePath))
            {
                return hashtable;
            }

            string[] lines = File.ReadAllLines(filePath);
            string prevKey = "";
            foreach (string line in lines)
            {
                try
                {
                    // A continuation line before any key has nothing to append to: the null lookup
                    // throws, the catch swallows it, and the line is dropped.
                    if (!line.Contains("="))
                    {
                        var prevVal = hashtable[prevKey].ToString();
                        prevVal += "\r\n" + line;
                        hashtable[prevKey] = prevVal;

                        continue;
                    }
                    else
                    {
                        var s = line.Split(new[] { "=" }, StringSplitOptions.None);
                        // A later duplicate key overwrites the earlier one.
                        hashtable[s[0].ToString()] = s[1];
                        prevKey = s[0];
                    }
                }
                catch { }
            }

            return hashtable;
        }

        /// <summary>
        /// Falls back to English and then to the key itself, so the result is never null. Callers
        /// can spot "not found" because the result equals the key.
        /// </summary>
        private static string GetTranslateStatic(string msg)
        {
            if (!hashCurrentLang.ContainsKey(msg))
                return GetTranslateStaticEng(msg);

            return hashCurrentLang[msg].ToString();
        }

        private static string GetTranslateStaticEng(string msg)
        {
            if (hashEng.Count == 0 || !hashEng.ContainsKey(msg))
                return msg;

            return hashEng[msg].ToString();
        }

        /// <summary>
        /// Public entry point for translating a key in code.
        /// </summary>
        public static string GetTranslate(string msg)
        {
            if (!initialized)
                SetLocale(Locale.English);

            return GetTranslateStatic(msg);
        }

        /// <summary>
        /// Form name used as the key prefix. It is set by FillFormLocalizationText and
        /// ApplyLocalizationText and read during their recursive walks and by
        /// AddTranslateStringToFile.
        /// </summary>
        public static string componentName = "";
        /// <summary>
        /// Controls with these names are skipped entirely, and so are any children of a skipped
        /// container.
        /// </summary>
        private static HashSet<string> exludedControls = new HashSet<string>()
        {
            "langButton",
            "fromCSVbutton",
            "onlyNotUploadedcheckBox",
            "GetLocalesCSVButton"
        };

        #region FillCSV
        /// <summary>
        /// Writes the design-time text of a form's controls to the locale file, so the file can
        /// then be translated by hand.
        /// </summary>
        public static void FillFormLocalizationText(System.Windows.Forms.Form form)
        {
            componentName = form.Name;

            foreach (var item in form.Controls)
            {
                FillTranslateControl(item as Control);
            }
        }

        /// <summary>
        /// The type checks run in a fixed order and the first match handles the control. Panels and
        /// group boxes recurse into their children; other control types are ignored.
        /// </summary>
        static void FillTranslateControl(Control item)
        {
            if (exludedControls.Contains(item.Name))
                return;

            if (FillPanelTranslate(item))
                return;

            if (FillGroupBoxTranslate(item))
                return;

            if (FillLabelTranslate(item))
                return;

            if (FillButtonTranslate(item))
                return;

            FillCheckBoxTranslate(item);
        }

        /// <summary>
        /// A panel's own text is not recorded; only its children are visited.
        /// </summary>
        static bool FillPanelTranslate(Control item)
        {
            var pan = item as System.Windows.Forms.Panel;
            if (pan == null) return false;

            foreach (var panitem in pan.Controls)
            {
                FillTranslateControl(panitem as Control);
            }

            return true;
        }

        static bool FillGroupBoxTranslate(Control item)
        {
            var box = item as System.Windows.Forms.GroupBox;
            if (box == null) return false;

            if (!string.IsNullOrEmpty(box.Text))
            {
                AddTranslateStringToFile(box.Name, box.Text);
            }

            foreach (var boxitem in box.Controls)
            {
                FillTranslateControl(boxitem as Control);
            }

            return true;
        }

        static bool FillLabelTranslate(Control item)
        {
            var lab = item as System.Windows.Forms.Label;
            if (lab == null) return false;

            // Labels showing just "-" are placeholder text and are not written.
            if (!string.IsNullOrEmpty(lab.Text) && lab.Text != "-")
            {
                AddTranslateStringToFile(lab.Name, lab.Text);
            }

            return true;
        }

        static bool FillButtonTranslate(Control item)
        {
            var but = item as System.Windows.Forms.Button;
            if (but == null) return false;

            // The default designer caption "button1" is not written.
            if (!string.IsNullOrEmpty(but.Text) && but.Text != "button1")
            {
                AddTranslateStringToFile(but.Name, but.Text);
            }

            return true;
        }

        static bool FillCheckBoxTranslate(Control item)
        {
            var chb = item as System.Windows.Forms.CheckBox;
            if (chb == null) return false;

            if (!string.IsNullOrEmpty(chb.Text))
            {
                AddTranslateStringToFile(chb.Name, chb.Text);
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Mirrors the Fill walk, replacing each control's text with the translation of
        /// "FormName.ControlName".
        /// </summary>
        public static void ApplyLocalizationText(System.Windows.Forms.Form form)
        {
            componentName = form.Name;

            foreach (var item in form.Controls)
            {
                ApplyLocalizationControl(item as Control);
            }
        }

        /// <summary>
        /// Uses the same type order and exclusions as FillTranslateControl, so each key written by
        /// Fill is the one read here.
        /// </summary>
        static void ApplyLocalizationControl(Control item)
        {
            if (exludedControls.Contains(item.Name))
                return;

            if (ApplyLocalizationPanel(item))
                return;

            if (ApplyLocalizationGroupBox(item))
                return;

            if (ApplyLocalizationLabel(item))
                return;

            if (ApplyLocalizationButton(item))
                return;

            ApplyLocalizationCheckBox(item);
        }

        static bool ApplyLocalizationPanel(Control item)
        {
            var pan = item as System.Windows.Forms.Panel;
            if (pan == null) return false;

            foreach (var panitem in pan.Controls)
            {
                ApplyLocalizationControl(panitem as Control);
            }

            return true;
        }

        static bool ApplyLocalizationGroupBox(Control item)
        {
            var box = item as System.Windows.Forms.GroupBox;
            if (box == null) return false;

            var tr = GetTranslateStatic(componentName + "." + box.Name);
            // If the result equals the key, no table had an entry, so the designer text is left as
            // it is.
            if (!string.IsNullOrEmpty(tr) && tr != componentName + "." + box.Name)
            {
                box.Text = tr;
            }

            foreach (var boxitem in box.Controls)
            {
                ApplyLocalizationControl(boxitem as Control);
            }

            return true;
        }

        static bool ApplyLocalizationLabel(Control item)
        {
            var lab = item as System.Windows.Forms.Label;
            if (lab == null) return false;

            var tr = GetTranslateStatic(componentName + "." + lab.Name);
            if (!string.IsNullOrEmpty(tr) && tr != componentName + "." + lab.Name)
            {
                lab.Text = tr;
            }

            return true;
        }

        static bool ApplyLocalizationButton(Control item)
        {
            var but = item as System.Windows.Forms.Button;
            if (but == null) return false;

            var tr = GetTranslateStatic(componentName + "." + but.Name);
            if (!string.IsNullOrEmpty(tr) && tr != componentName + "." + but.Name)
            {
                but.Text = tr;
            }

            return true;
        }

        static bool ApplyLocalizationCheckBox(Control item)
        {
            var chb = item as System.Windows.Forms.CheckBox;
            if (chb == null) return false;

            var tr = GetTranslateStatic(componentName + "." + chb.Name);
            if (!string.IsNullOrEmpty(tr) && tr != componentName + "." + chb.Name)
            {
                chb.Text = tr;
            }

            return true;
        }

        /// <summary>
        /// Appends one line in the form "prefix.param=val". For example, componentName "MainForm",
        /// param "okButton" and val "OK" give "MainForm.okButton=OK\r\n". Nothing is written until
        /// SetLocale has set a file.
        /// </summary>
        public static void AddTranslateStringToFile(string param, string val)
        {
            if (string.IsNullOrEmpty(localeFile))
                return;

            File.AppendAllText(localeFile, string.Format("{2}{0}={1}\r\n", param, val, componentName.Length > 0 ? componentName + "." : ""));
        }
    }
}
