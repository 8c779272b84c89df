using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using GarvaBex;
using ObvaTro;
using Terminal;
using VelteVik;
using Xunit;

namespace Tests
{
    /// <summary>CAN scanner, CAN masks, CAN configuration and filters, debug window, against the stand-in terminal.</summary>
    public class CanDebugTests : LoopbackTerminal
    {
        public override void Dispose()
        {
            if (mainForm.CurrentInterraction?.DeviceConnected == true)
                mainForm.CurrentInterraction.DisconnectDevice();
            base.Dispose();
        }

        /// <summary>The window with its interface built; connected to the terminal as the TCP-client dialog does.</summary>
        mainForm Form(bool connect = true)
        {
            Directory.CreateDirectory(mainForm.LogsDirectory);
            WindowThread.Use();   // completions come back to the window's thread, as under Application.Run
            var form = new mainForm(new string[0]);
            typeof(mainForm).GetMethod("FillInterface", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
            mainForm.CurrentInterraction = new Interraction();
            if (connect)
            {
                mainForm.CurrentInterraction.CurrentDevice = new Device(new TcpTedixDevice("127.0.0.1", Port));
                mainForm.CurrentInterraction.ConnectDevice();
                Assert.True(mainForm.CurrentInterraction.DeviceConnected);
                mainForm.CurrentInterraction.SoftWareVersion = new SWVersion("1.70b30");
            }
            return form;
        }

        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        // a click as the user makes it (PerformClick does nothing on a window that is not shown)
        static void Click(Control c, string text) => typeof(Button).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(All(c).OfType<Button>().First(b => b.Text == text), new object[] { EventArgs.Empty });
        static List<FCtabItem> Items(VarId id) => mainForm.MainTabControl.GetProperTabsList().Where(i => i.VarIdObject.Id == id).ToList();
        static FCtabItem Item(VarId id) => Items(id).Single();
        static FCtabItem Button(string text) => mainForm.GetTabPage(TabPages.InOuts).GetProperTabItems()
            .First(i => i.ItemPanel != null && All(i.ItemPanel).Any(b => b is Button && b.Text == text));

        static void WaitFor(Func<bool> done) => Assert.True(WindowThread.PumpUntil(done, 5));

        // mask line n: checkbox active, mask, PGN, offset, size, big endian, additional point
        static (bool, string, string, decimal, decimal, bool, bool) MaskLine(int n)
        {
            List<FCtabItem> bits = Items((VarId)Enum.Parse(typeof(VarId), $"CAN_Mask_{n}_Offset"));
            var num = bits.OfType<FCnumericUpDown>().Select(i => ((NumericUpDown)i.GetVarDataControl()).Value).ToList();
            var box = bits.OfType<FCcheckBox>().Select(i => i.IsChecked()).ToList();
            return (box[0], ((FCtextEdit)Item((VarId)Enum.Parse(typeof(VarId), $"CAN_Mask_{n}_Number"))).GetText(),
                ((FCtextEdit)Item((VarId)Enum.Parse(typeof(VarId), $"CAN_Mask_{n}_CAN_ID"))).GetText(), num[0], num[1], box[1], box[2]);
        }

        [Fact]
        public void CanScannerListsTheBusAndTheChosenMessageBecomesAMask()
        {
            using (Form())
            using (var scanner = new CANScannerForm(mainForm.CurrentInterraction.fortTerminalManager))
            {
                scanner.Show();
                Click(scanner, "Старт");
                Assert.Equal(3, terminal.DebugLevels[(int)DebugTaskId.IO]);   // HW 05.20: the IO task reports the CAN bus
                var list = All(scanner).OfType<ListBox>().Single();
                WaitFor(() => list.Items.Cast<string>().Any(s => s.Contains("00 04 F0 0C 08")));   // EEC1, id 0CF00400 LE, DLC 8
                list.SelectedIndex = list.Items.Cast<string>().ToList().FindIndex(s => s.Contains("00 04 F0 0C 08"));
                var numbers = All(scanner).OfType<NumericUpDown>().ToList();   // mask number, offset, bit count
                numbers[0].Value = 2;
                numbers[1].Value = 24;
                numbers[2].Value = 16;
                Click(scanner, "Задать маску");
                scanner.Close();
            }
            Assert.Equal(1, terminal.DebugLevels[(int)DebugTaskId.IO]);
            Assert.Equal((true, "00FFFF00", "0CF00400", 24m, 16m, false, false), MaskLine(2));   // active: its number in the protocol is 2
        }

        [Fact]
        public void MaskEditorChangesTheSevenItemsOfItsLine()
        {
            using (Form(connect: false))
            {
                ((FCcomboBox)Item((VarId)572)).SetSelectedVal("2");   // CAN mode: masks 29 bit
                EventHandler edit = null;
                edit = (s, e) =>
                {
                    var editor = Application.OpenForms.OfType<CANMaskEditor>().FirstOrDefault();
                    if (editor == null) return;
                    Application.Idle -= edit;
                    editor.NewCANString = new CANString(CANType.CanMask29bit, true, "", "", "", "00FFFF00", "18FEF100", "8", "16", true, true, false);
                    ((Button)editor.AcceptButton).PerformClick();
                };
                Application.Idle += edit;
                Click(Button("Изменить 3-й CAN параметр").ItemPanel, "Изменить 3-й CAN параметр");
                Assert.Equal((true, "00FFFF00", "18FEF100", 8m, 16m, true, true), MaskLine(3));
                Assert.Equal((false, "", "", 0m, 1m, false, false), MaskLine(4));
            }
        }

        [Fact]
        public void CanConfigurationAndFiltersGoToTheTerminalAndBack()
        {
            terminal.Set("CAN_VALUE_CFG_2", "h", new string('0', 60));
            var cfg = new byte[34];
            cfg[18] = 2;   // two filters
            terminal.Set("CanCfg", "h", BitConverter.ToString(cfg).Replace("-", ""));
            terminal.Set("CANFilter1", "h", "F100FE18FFFFFF1F");
            terminal.Set("12002", "h", "00F0FE18FFFFFF1F");
            using (Form())
            {
                ((FCnumericUpDown)Item(VarId.CanExampleNumber)).SetNumericValue(2);
                ((FCtextEdit)Item(VarId.CanAttrId)).SetText("18FEF100");
                ((FCtextEdit)Item(VarId.CanAttrMask)).SetText("00FFFF00");
                ((FCnumericUpDown)Item(VarId.CanRetranslPeriod)).SetNumericValue(5);
                ((FCnumericUpDown)Item(VarId.CanSavingPeriod)).SetNumericValue(10);
                ((FCcheckBox)Item(VarId.CanIsOperable)).SetChecked(true);
                ((FCcheckBox)Item(VarId.CanAttrsCheckIndividually)).SetChecked(true);
                Click(Button("Записать CAN-параметр").ItemPanel, "Записать CAN-параметр");
                Assert.Equal("00F1FE1800FFFF00050A01080000" + new string('0', 32), BitConverter.ToString(terminal.Values[(int)VarId.CAN_VALUE_CFG_2].ToArray()).Replace("-", ""));

                ((FCtextEdit)Item(VarId.CanAttrId)).SetText("");
                ((FCcheckBox)Item(VarId.CanIsOperable)).SetChecked(false);
                Click(Button("Прочитать CAN-параметр").ItemPanel, "Прочитать CAN-параметр");
                Assert.Equal("18FEF100", ((FCtextEdit)Item(VarId.CanAttrId)).GetText());
                Assert.True(((FCcheckBox)Item(VarId.CanIsOperable)).IsChecked());

                FCcomponent filters = mainForm.MainTabControl.GetComponentsList().Single(c => c.ComponentType == ComponentType.TerminalCAN);
                Assert.True(filters.ReadAll(CancellationToken.None));
                var doc = new XmlDocument();
                doc.AppendChild(doc.CreateElement("ParamList"));
                filters.WriteAllToFile(new BackgroundWorker(), doc);
                Assert.Equal(new[] { "11094", "12001", "12002" }, doc.DocumentElement.ChildNodes.Cast<XmlElement>().Select(p => p.GetAttribute("Id")));   // CanCfg, CANFilter1, 2

                filters.FillConfig(cfg.ToList());   // as from a .frtx: the same config, the filters swapped
                filters.FillList(new List<object> { new CANFilter(terminal.Values[(int)VarId.CANFilter1 + 1]), new CANFilter(terminal.Values[(int)VarId.CANFilter1]) });
                Assert.True(filters.WriteAll(CancellationToken.None));
                Assert.Equal(0xF0, terminal.Values[(int)VarId.CANFilter1][1]);
                Assert.Equal(0x00, terminal.Values[(int)VarId.CANFilter1 + 1][1]);
            }
        }

        [Fact]
        public void DebugWindowShowsTheTerminalsDebugMessagesUntilClosed()
        {
            using (Form())
            {
                var debug = new GarvaBex.Debug();   // as StartDebug does for a USB or TCP-server terminal
                debug.Show();
                mainForm.CurrentInterraction.DebugWindowOpened = true;
                All(debug).OfType<ComboBox>().Single().SelectedItem = DebugTaskId.USER;
                All(debug).OfType<NumericUpDown>().Single().Value = 1;
                Click(debug, "Уровень отладки");
                Assert.Equal(1, terminal.DebugLevels[(int)DebugTaskId.USER]);
                mainForm.CurrentInterraction.RequestParamValue(VarId.VAR_IMEI);
                var list = All(debug).OfType<ListBox>().Single();
                WaitFor(() => list.Items.Cast<string>().Any(s => s.Contains("USER") && s.Contains("read") && s.Contains("VAR_IMEI")));
                Click(debug, "BUILDTIME");
                string built = File.GetLastWriteTime(typeof(FortTerminal).Assembly.Location).ToString("dd.MM.yyyy HH:mm:ss");
                Assert.Contains(list.Items.Cast<string>(), s => s.EndsWith("BUILDTIME: " + built));
                debug.Close();
                Assert.False(mainForm.CurrentInterraction.DebugWindowOpened);
            }
        }
    }
}
