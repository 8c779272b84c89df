using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using GarvaBex;
using ObvaTro;
using Terminal;
using VelteVik;
using Xunit;

namespace Tests
{
    /// <summary>The terminal actions of the tab items, against the stand-in terminal on 127.0.0.1.</summary>
    public class TerminalActionsTests : LoopbackTerminal
    {
        /// <summary>Connects the program's Interraction as the TCP-client dialog does, on a window built for the terminal's HW.</summary>
        mainForm ConnectedForm(string hw)
        {
            Directory.CreateDirectory(mainForm.LogsDirectory);
            WindowThread.Use();   // completions come back to the window's thread, as under Application.Run
            var form = new mainForm(new string[0]);
            typeof(mainForm).GetMethod("FillInterface", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
            mainForm.CurrentInterraction = new Interraction();
            mainForm.CurrentInterraction.CurrentDevice = new Device(new TcpTedixDevice("127.0.0.1", Port));
            mainForm.CurrentInterraction.ConnectDevice();
            Assert.True(mainForm.CurrentInterraction.DeviceConnected);
            mainForm.CurrentInterraction.HardWareVersion.TrackerHWFull = hw;   // as DisplayInterfaceForConnectedDevice sets them
            mainForm.CurrentInterraction.SoftWareVersion = new SWVersion("1.70b40");
            return form;
        }

        /// <summary>A firmware image of the STM32F407 kind: HW at bytes 393.392, bytes 0x1C-0x2B zero (not a secured file).</summary>
        static byte[] FirmwareFile(byte hwMajor, byte hwMinor, int size)
        {
            byte[] file = Enumerable.Range(0, size).Select(i => (byte)(i * 7 + 3)).ToArray();
            Array.Clear(file, 0x1C, 0x10);
            if (size > 393) { file[393] = hwMajor; file[392] = hwMinor; }
            return file;
        }

        [Theory]
        [InlineData("06.00", 0x06, 1000, FWUpdateResult.Ok)]
        [InlineData("06.00", 0x05, 1000, FWUpdateResult.HWMissmatch)]
        [InlineData("99.99", 0x06, 1000, FWUpdateResult.Unsupported)]
        [InlineData("06.00", 0x06, 100, FWUpdateResult.UnknownError)]   // a file too short to hold its HW version
        public void FirmwareUploadSendsTheImageOnlyWhenTheHwMatches(string terminalHw, byte fileHw, int size, FWUpdateResult expected)
        {
            terminal.Set("HW_VERSION", "s", terminalHw);
            terminal.Set("SW_VERSION", "s", "1.70b40");
            byte[] file = FirmwareFile(fileHw, 0x00, size);
            using (FortManager manager = Connect())
            {
                Assert.Equal(expected, manager.UploadFirmWare(file, "fw.bin"));
            }
            Assert.Equal(expected == FWUpdateResult.Ok, terminal.FirmwareOk == true);
            if (expected == FWUpdateResult.Ok)
            {
                Assert.Equal(file, terminal.Firmware.Skip(8));
            }
        }

        [Fact]
        public void StateRequestPutsTheTerminalsSensorsAndClockIntoTheStateTab()
        {
            terminal.ClockOffset = TimeSpan.FromHours(-1);
            terminal.Set("EXT_INFO", "h", "0001010101");
            using (mainForm form = ConnectedForm("05.20"))
            {
                var mti = mainForm.CurrentInterraction.GetState();
                Assert.InRange((DateTime.UtcNow.AddHours(-1) - mti.MTDate).TotalSeconds, -2, 2);
                DeviceState.SetDeviceState(mti, mainForm.CurrentInterraction.GetExtendedState());

                var state = mainForm.GetTabPage(TabPages.State);
                string text(string sensor) => state.Items.Single(i => i.StateSensorName == sensor).ItemPanel.Controls.OfType<TextBox>().Single().Text;
                Assert.Equal("12.34", text("extpwr"));
                Assert.Equal("8", text("sat"));
                string time = state.Items.Single(i => i.Type == TypeEnums.ItemType.TimeAndState).ItemPanel.Controls.OfType<TextBox>().First().Text;
                Assert.Equal(mti.MTDate.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"), time);
                mainForm.CurrentInterraction.DisconnectDevice();
            }
        }

        /// <summary>Answers the topmost modal window as a user would: a message box with OK, a dialog with its first
        /// button that is not Cancel, once (a UI-thread timer runs inside the modal loops, also while that button's work runs).</summary>
        static Timer AnswerMessageBoxes(System.Collections.Generic.List<string> texts = null)
        {
            var timer = new Timer { Interval = 100 };
            var clicked = new System.Collections.Generic.HashSet<Form>();
            timer.Tick += (s, e) =>
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (top is null || top.DialogResult != DialogResult.None) return;
                if (top.GetType().Name == "MessageBoxForm")
                {
                    texts?.Add(top.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(top) as string);
                    top.DialogResult = DialogResult.OK;
                }
                else if (clicked.Add(top)) top.BeginInvoke((Action)top.Controls.OfType<Button>().First(b => b != top.CancelButton).PerformClick);
            };
            timer.Start();
            return timer;
        }

        [Theory]
        [InlineData(VarId.FormatBB, null, 10224, "00-00-00-00")]
        [InlineData(VarId.ResetMAcc, null, 11108, "07-00")]                 // DrStyleResetAcc
        [InlineData(VarId.ApplyAccParams, null, 11107, "08-00")]            // DrStyleApplyAcc
        [InlineData(VarId.Calibrate, "driving_style", 11043, "00-00")]      // CALIBRATE_GYRO, through the Calibration dialog
        [InlineData(VarId.Calibrate, "road_accident", 11249, "00-00")]      // RoadAccidentCalibration: the button keeps its own id for the second click
        public void TabButtonsSendTheirCommandsToTheTerminal(VarId id, string marker, int written, string value)
        {
            var log = new System.Collections.Concurrent.ConcurrentQueue<string>();
            var boxes = new System.Collections.Generic.List<string>();
            terminal.Log = log.Enqueue;
            using (mainForm form = ConnectedForm("05.20"))
            using (AnswerMessageBoxes(boxes))
            {
                _ = form.Handle;                                               // the calibration steps its progress bar through the window
                Click(id, marker);
                Click(id, marker);
                Assert.Equal(2, log.Count(line => line.StartsWith($"write {written} ") && line.Contains($": {value}, ")));
                Assert.DoesNotContain(boxes, text => text.Contains("ошибка"));
                mainForm.CurrentInterraction.DisconnectDevice();
            }
        }

        /// <summary>Clicks the tab button of this id (and marker) as the user does.</summary>
        static void Click(VarId id, string marker)
        {
            FCbutton button = mainForm.MainTabControl.TabPages.SelectMany(p => p.GetProperTabItems(false)).OfType<FCbutton>()
                .First(b => b.VarIdObject.Id == id && (marker == null || (string)typeof(FCbutton).GetField("marker", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(b) == marker));
            typeof(FCbutton).GetMethod("ButtonClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, new object[] { null, EventArgs.Empty });
        }

        [Fact]
        public void OrientationButtonsStepThePicture()
        {
            using (mainForm form = ConnectedForm("05.20"))
            {
                foreach (string marker in new[] { "next", "next", "prev" }) Click(VarId.SwitchImage, marker);
                Assert.Equal(1, mainForm.GetTabPage(TabPages.DrivingStyle).GetProperTabItems(false).OfType<FCorientationPicture>().Single().PictureOrientationIndex);
                mainForm.CurrentInterraction.DisconnectDevice();
            }
        }

        [Fact]
        public void TimeSyncSetsTheTerminalClockToUtc()
        {
            terminal.ClockOffset = TimeSpan.FromHours(-1);
            using (mainForm form = ConnectedForm("05.20"))
            using (AnswerMessageBoxes())
            {
                // the stand-in is reachable over TCP only; Perform works on USB, so the device is marked USB here
                typeof(FortDevice).GetField("channeltype", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(mainForm.CurrentInterraction.CurrentDevice.GetDevice(), FortChanneltype.USB);
                Assert.True(TimeSync.IsAvailable());
                TimeSync.Perform();
                for (int i = 0; i < 40 && terminal.ClockOffset.TotalHours < -0.5; i++) System.Threading.Thread.Sleep(50);
                Assert.InRange(terminal.ClockOffset.TotalSeconds, -2, 2);
                mainForm.CurrentInterraction.DisconnectDevice();
            }
        }

        [Fact]
        public void BleScanShowsTheDevicesTheTerminalFound()
        {
            string none = string.Concat(Enumerable.Repeat("FFFFFFFFFFFFFF", 6));
            terminal.Set("635", "h", "AA01" + none + "FFFFFFFFFFFFFFFFFFFFFFFFFFFF");      // label, Bluetooth on, 8 empty tags
            terminal.Set("PARAM_ERA_NOPOLIE_EVENT", "w", "0");
            terminal.Set("636", "h", "AA00" + "A1B2C3D4E5F601" + "11223344556602" + none);  // the devices found
            using (mainForm form = ConnectedForm("05.20"))
            {
                Assert.Equal(TypeEnums.BleScanRequestResult.Success, mainForm.MainTabControl.RequestAndShowBluetoothParams());
                Assert.Equal(new byte[] { 1, 0 }, terminal.Values[312]);   // the search flag was written
                var found = mainForm.GetTabPage(TabPages.State).GroupBoxes.Single(g => g.Type == TypeEnums.GroupBoxType.BluetoothScanner).Items
                    .Select(i => i.ItemPanel.Controls.OfType<TextBox>().Single().Text);
                Assert.Equal(new[] { "A1B2C3D4E5F6", "112233445566", "" }, found);
                mainForm.CurrentInterraction.DisconnectDevice();
            }
        }
    }
}
