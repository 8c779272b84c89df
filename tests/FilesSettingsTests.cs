using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using GarvaBex;
using VelteVik;
using Xunit;

namespace Tests
{
    /// <summary>Configuration files, settings and language, each job through the main window's own handlers.</summary>
    public class FilesSettingsTests : IDisposable
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        readonly string dir = Path.Combine(Path.GetTempPath(), "files-settings-" + Guid.NewGuid().ToString("N"));
        readonly List<string> messages = new List<string>();
        readonly FieldInfo configPath = typeof(mainForm).GetField("ConfigFilePath", Any);
        readonly object savedConfigPath;

        public FilesSettingsTests()
        {
            Directory.CreateDirectory(dir);
            Directory.CreateDirectory(mainForm.LogsDirectory);
            savedConfigPath = configPath.GetValue(null);
            configPath.SetValue(null, Path.Combine(dir, "config.cfg"));
            mainForm.Config = new Config();
            mainForm.CurrentInterraction = new Interraction();
        }

        public void Dispose()
        {
            configPath.SetValue(null, savedConfigPath);
            mainForm.Config = new Config();
            mainForm.CurrentInterraction = new Interraction();
            Directory.Delete(dir, true);
        }

        static object Get(object target, string name) => target.GetType().GetField(name, Any).GetValue(target);
        static object Call(object target, string name, params object[] args) => target.GetType().GetMethod(name, Any).Invoke(target, args);

        /// <summary>The window as Program.Main makes it: Load (config.cfg, language), then the interface build its timer would start.</summary>
        static mainForm BuiltForm(params string[] args)
        {
            WindowThread.Use();   // completions come back to the window's thread, as under Application.Run
            var form = new mainForm(args);
            form.Show();   // Load: config.cfg, language, and a file given on the command line
            if (args.Length == 0)
            {
                ((System.Windows.Forms.Timer)Get(form, "timerForFillingInterface")).Stop();
                Call(form, "FillInterface");
            }
            return form;
        }

        /// <summary>Runs a handler as the user's click does, answering the dialogs it opens, until the form is free again.</summary>
        void Run(Action click, string hw = null, Action<Form> other = null)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !(f is mainForm) && f.Visible).ToList())
                {
                    if (f is FormAskHWversion)
                    {
                        var list = f.Controls.OfType<ComboBox>().Single();
                        list.SelectedIndex = list.Items.Cast<string>().ToList().FindIndex(x => x.EndsWith("(" + hw + ")"));
                        f.DialogResult = DialogResult.OK;
                    }
                    else if (f.GetType().Name == "MessageBoxForm")
                    {
                        messages.Add((string)Get(f, "msgbox_text"));
                        f.DialogResult = (MessageBoxButtons)Get(f, "msgbox_buttons") == MessageBoxButtons.YesNo ? DialogResult.Yes : DialogResult.OK;
                    }
                    else
                        other?.Invoke(f);
                }
            };
            timer.Start();
            click();
            WindowThread.PumpUntil(() => mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.DoingNothing, 20);
            timer.Stop();
        }

        void WaitFor(BackgroundWorker worker) => WindowThread.PumpUntil(() => !worker.IsBusy, 20);

        static FCtabItem Item(VarId id) => mainForm.MainTabControl.GetProperTabsList().First(i => i.VarIdObject.Id == id);

        static string Text(VarId id) => id == VarId.HardwareVersion ? Item(id).GetValue().GetWin1251StringData() : Item(id).GetValue().GetTextViewOfData();

        string File(string name, string hw, params string[] parameters)
        {
            string path = Path.Combine(dir, name);
            var all = (hw == null ? parameters : parameters.Concat(new[] { "11169 s " + hw })).Select(p => p.Split(new[] { ' ' }, 3))
                .Select(p => new XElement("param", new XAttribute("Id", p[0]), new XAttribute("Name", ((VarId)int.Parse(p[0])).ToString()),
                    new XAttribute("Type", p[1]), new XAttribute("Length", ""), new XAttribute("Value", p[2])));
            using (var writer = XmlWriter.Create(path, new XmlWriterSettings { CheckCharacters = false }))
                new XElement("ParamList", all).Save(writer);
            return path;
        }

        static Dictionary<string, string> Params(string path) =>
            XElement.Load(XmlReader.Create(path, new XmlReaderSettings { CheckCharacters = false })).Elements("param").ToDictionary(p => (string)p.Attribute("Id"), p => (string)p.Attribute("Value"));

        [Fact]
        public void NewConfigurationTakesTheChosenHwItsItemsAndDefaults()
        {
            using (var form = BuiltForm())
            {
                Assert.DoesNotContain(mainForm.MainTabControl.GetProperTabsList(), i => i.VarIdObject.Id == VarId.VID_SERVER_AUTH_TYPE);   // FORT-114M (05.40) only
                Run(() => Call(form, "BtnCreateFile_Click", null, EventArgs.Empty), "05.40");

                Assert.Equal("05.40", mainForm.CurrentInterraction.HardWareVersion.FileHWFull);
                Assert.Equal("05.40", Text(VarId.HardwareVersion));
                Assert.True(Item(VarId.VID_SERVER_AUTH_TYPE).ShowPanel);
                Assert.Equal("127.0.0.1", Text(VarId.PARAM_IP));
                Assert.Equal(FortType.GetPacketSizeWithDefaultConfig("05.40"), mainForm.CurrentPacketSize);
            }
        }

        [Fact]
        public void OpeningAFileWithoutHwAsksItLoadsValuesAndCanAndReportsUnknownIds()
        {
            string canCfg = new string(new[] { 2, 0, 0, 0, 3, 1 }.Concat(Enumerable.Repeat(7, 12)).Concat(new[] { 2 }).Concat(new int[15]).Select(b => (char)b).ToArray());
            string path = File("nohw.frtx", null, "191 s 127.0.0.7", "192 w 5123", "4242 w 7", "11094 b " + canCfg, "12001 b \u0018\u00FEABCDEF");
            using (var form = BuiltForm())
            {
                typeof(Interraction).GetField("canFiltersSupported", Any).SetValue(mainForm.CurrentInterraction, true);   // the FORT-112EGMT's version table says so
                Run(() => Call(form, "OpenConfigFile", path), "09.50");

                Assert.Equal("09.50", mainForm.CurrentInterraction.HardWareVersion.FileHWFull);
                Assert.Equal("127.0.0.7", Text(VarId.PARAM_IP));
                Assert.Equal("5123", Text(VarId.PARAM_PORT));
                var can = mainForm.MainTabControl.GetComponentsList().Single();
                Assert.Equal(canCfg.Select(c => (byte)c), (List<byte>)Get(can, "config"));
                Assert.Equal("\u0018\u00FEABCDEF".Select(c => (byte)c), ((System.Collections.IList)Get(can, "filters")).Cast<CANFilter>().Single().Bytes);
                Assert.Contains(messages, m => m.Contains("4242") && !m.Contains("11094") && !m.Contains("12001"));
            }
        }

        [Fact]
        public void AFileGivenOnTheCommandLineOpensOnceTheInterfaceIsBuilt()
        {
            string path = File("args.frtx", "05.20", "191 s 127.0.0.8");
            using (var form = BuiltForm(path))
            {
                Run(() => { });
                Assert.Equal("127.0.0.8", Text(VarId.PARAM_IP));
                Assert.Equal("05.20", Text(VarId.HardwareVersion));
            }
        }

        void Save(mainForm form, string path)
        {
            typeof(mainForm).GetField("uniqueParams", Any).SetValue(form, mainForm.MainTabControl.CreateUniqueParamsDic(false));
            var worker = (BackgroundWorker)Get(form, "writeToFileBackgroundWorker");
            worker.RunWorkerAsync(path);   // as SaveConfig_Click does with the name chosen in its dialog
            WaitFor(worker);
        }

        [Fact]
        public void SavedFileHoldsEveryValueAndReadsBackTheSame()
        {
            string first = Path.Combine(dir, "first.frtx"), second = Path.Combine(dir, "second.frtx");
            using (var form = BuiltForm())
            {
                Run(() => Call(form, "OpenConfigFile", File("in.frtx", "05.20", "191 s 127.0.0.9", "192 w 5123", "213 w 1", "16 l 65636")));
                Save(form, first);
                Run(() => Call(form, "OpenConfigFile", first));
                Save(form, second);
            }
            var saved = Params(first);
            Assert.Equal(mainForm.MainTabControl.CreateUniqueParamsDic(false).Count, saved.Count);
            Assert.Equal(new[] { "127.0.0.9", "5123", "1", "05.20", "65636" }, new[] { "191", "192", "213", "11169", "16" }.Select(id => saved[id]));
            Assert.DoesNotContain(saved, p => p.Value == "" && Item((VarId)int.Parse(p.Key)).TvarDataType != "string");
            Assert.Equal(saved, Params(second));
        }

        [Fact]
        public void BinaryConfigurationHasHeaderMaskCountNameRecordsAndCrc()
        {
            string path = Path.Combine(dir, "cfg.fbin");
            using (var form = BuiltForm())
            {
                Run(() => Call(form, "OpenConfigFile", File("in.frtx", "05.40", "191 s 127.0.0.9", "192 w 5123")));
                typeof(mainForm).GetField("uniqueParams", Any).SetValue(form, mainForm.MainTabControl.CreateUniqueParamsDic(false));
                var worker = (BackgroundWorker)Get(form, "writeBinFileWorker");
                Run(() => { worker.RunWorkerAsync(path); WaitFor(worker); }, other: f =>
                {
                    var list = f.Controls.OfType<CheckedListBox>().Single();   // SpecificDataMaskForm: PARAM_IP is the terminal's own
                    list.SetItemChecked(list.Items.Cast<string>().ToList().FindIndex(x => x.StartsWith("191 ")), true);
                    f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                });

                byte[] bin = System.IO.File.ReadAllBytes(path);
                Assert.Equal(new byte[] { 1, 40, 5, 0, 0, 0, 1 }, bin.Take(7));
                int count = BitConverter.ToUInt16(bin, 7), nameLength = bin[9], at = 10 + nameLength;
                Assert.Equal("cfg.fbin", Encoding.ASCII.GetString(bin, 10, nameLength));
                var records = new Dictionary<int, byte[]>();
                for (; at < bin.Length - 4; at += 4 + BitConverter.ToUInt16(bin, at + 2))
                    records[BitConverter.ToUInt16(bin, at)] = bin.Skip(at + 4).Take(BitConverter.ToUInt16(bin, at + 2)).ToArray();
                Assert.Equal(bin.Length - 4, at);
                Assert.Equal(count, records.Count);
                Assert.False(records.ContainsKey(191));
                Assert.Equal(BitConverter.GetBytes((ushort)5123), records[192]);
                Assert.Equal(Crc32(bin.Take(bin.Length - 4)), BitConverter.ToUInt32(bin, bin.Length - 4));
            }
        }

        static uint Crc32(IEnumerable<byte> data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ crc >> 1 : crc >> 1;
            }
            return ~crc;
        }

        [Fact]
        public void InterfaceFollowsTheConfiguredLanguageAndTheLanguageButtonSwitchesIt()
        {
            new Config { Language = CurrentLanguage.En }.Save((string)configPath.GetValue(null));
            using (var form = BuiltForm())
            {
                var page = mainForm.MainTabControl.TabPages[0];
                Assert.Equal("Cancel", ((Button)Get(form, "CancelRWButton")).Text);
                Assert.Equal(page.EnName, ((TabPage)Get(page, "tabPageForTabControl")).Text);

                Call(form, "change_language_Click", null, EventArgs.Empty);
                Assert.Equal(CurrentLanguage.Ru, mainForm.Config.Language);
                Assert.Equal("Отмена", ((Button)Get(form, "CancelRWButton")).Text);
                Assert.Equal(page.RuName, ((TabPage)Get(page, "tabPageForTabControl")).Text);
                Assert.Equal(Item(VarId.PARAM_IP).RuName, Item(VarId.PARAM_IP).TrackerVarLabel.Text);
            }
        }

        [Fact]
        public void DeviceMessagesFollowTheWindowsLanguageThroughTheShippedLocales()
        {
            using (var form = new mainForm())
            {
                mainForm.Config.Language = CurrentLanguage.Ru;
                form.SetLanguageForInterface();
                Assert.Equal("Устройство инициализировано", LanviTor.Translator.GetTranslate("Device has initialized"));
                mainForm.Config.Language = CurrentLanguage.En;
                form.SetLanguageForInterface();
                Assert.Equal("Device has initialized", LanviTor.Translator.GetTranslate("Device has initialized"));
            }
        }

        [Fact]
        public void SettingsDialogChangesTakeEffectAndPersistInConfigCfg()
        {
            using (var form = BuiltForm())
            {
                Run(() => Call(form, "settingsBtn_Click", null, EventArgs.Empty), other: f =>
                {
                    var controls = f.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).ToList();
                    controls.OfType<NumericUpDown>().Single().Value = 65071;
                    controls.OfType<ComboBox>().ElementAt(1).SelectedIndex = (int)AccUnits.G;
                    controls.OfType<CheckBox>().ToList().ForEach(c => c.Checked = false);
                    f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                });
                Assert.Equal(65071, ((NumericUpDown)Get(form, "nUDportTCP")).Value);
                Assert.Equal(AccUnits.G, mainForm.Units);
                Assert.False(mainForm.EnableCache || mainForm.ShowTooltips || mainForm.Config.ShowNews || mainForm.Config.ShowDeviceConnectedMessage);

                Call(form, "mainForm_FormClosing", form, new FormClosingEventArgs(CloseReason.UserClosing, false));
            }
            var saved = new Config();
            saved.Load((string)configPath.GetValue(null));
            Assert.Equal(new object[] { 65071, AccUnits.G, false, false, false, false },
                new object[] { saved.TcpPort, saved.Units, saved.EnableMapCache, saved.ShowTooltips, saved.ShowNews, saved.ShowDeviceConnectedMessage });
        }
    }
}
