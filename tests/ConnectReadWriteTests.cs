using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GarvaBex;
using Terminal;
using VelteVik;
using Xunit;

namespace Tests
{
    /// <summary>The main window's core jobs against the stand-in terminal, through mainForm's own handlers.</summary>
    public class ConnectReadWriteTests : IDisposable
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        readonly FortTerminal terminal = new FortTerminal();
        readonly List<string> served = new List<string>();          // what the terminal answered: "read 16 ...", "write 7 ..."
        readonly mainForm form;
        readonly List<string> dialogs = new List<string>();         // texts of the dialogs the code opened, in order
        readonly Queue<DialogResult> answers = new Queue<DialogResult>();
        readonly HashSet<Form> answered = new HashSet<Form>();
        readonly System.Windows.Forms.Timer dialogTimer = new System.Windows.Forms.Timer { Interval = 20 };
        Action<Form> fillDialog = f => { };
        TcpClient link;                                              // the terminal's connection to the TCP server

        public ConnectReadWriteTests()
        {
            terminal.Log = s => { lock (served) served.Add(s); };
            Directory.CreateDirectory(mainForm.LogsDirectory);
            mainForm.CurrentInterraction = new Interraction();
            WindowThread.Use();   // completions come back to the window's thread, as under Application.Run
            form = new mainForm(new string[0]);
            form.Show();
            Field<System.Windows.Forms.Timer>("timerForFillingInterface").Stop();   // no update check or news here
            Call("FillInterface");
            Call("FortWatcherSettings");
            dialogTimer.Tick += (s, e) => AnswerDialog();
            dialogTimer.Start();
        }

        public void Dispose()
        {
            link?.Close();
            if (Field<bool>("tcpListeningActive"))
                Call("TcpServerConnection_Click", null, EventArgs.Empty);
            mainForm.CurrentInterraction.DisconnectDevice();
            WindowThread.WatcherPoll(form)?.Dispose();            // FortWatcherSettings' USB poll
            dialogTimer.Dispose();
            form.Dispose();
        }

        T Field<T>(string name) => (T)typeof(mainForm).GetField(name, Any).GetValue(form);
        object Call(string name, params object[] args) => typeof(mainForm).GetMethod(name, Any).Invoke(form, args);
        void Click(string handler) => Call(handler, null, EventArgs.Empty);
        static Interraction Current => mainForm.CurrentInterraction;
        static FCtabItem Item(VarId id) => mainForm.MainTabControl.TabPages.SelectMany(p => p.GetProperTabItems(false)).First(i => i.VarIdObject.Id == id);

        // Answers the modal dialog the code opened (MessageBox or form) with the next queued result (No when none is queued).
        void AnswerDialog()
        {
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Modal && f.Visible && !answered.Contains(f));
            if (dialog == null)
                return;
            answered.Add(dialog);
            dialogs.Add(dialog.GetType().GetField("msgbox_text", Any)?.GetValue(dialog) as string ?? string.Join(" ", dialog.Controls.OfType<Label>().Select(l => l.Text).Prepend(dialog.Text)));
            fillDialog(dialog);
            var result = answers.Count > 0 ? answers.Dequeue() : DialogResult.No;
            if (result != DialogResult.None)                    // None: the dialog closes itself (TcpConnection, AuthRequest)
                dialog.DialogResult = result;
        }

        static void Until(Func<bool> done) => Assert.True(WindowThread.PumpUntil(done, 30), "timed out");

        // The terminal logs in (FortTerminal.Login) on a connection the test can close.
        void TerminalLogsIn(int port)
        {
            var client = link = new TcpClient("127.0.0.1", port);
            Task.Run(() => { try { terminal.Login(client); } catch (Exception) { } });
        }

        // Menu "TCP-сервер" on a free port, the terminal logs in, the offer to connect is answered Yes.
        void ConnectOverTcpServer()
        {
            int port = WindowThread.FreePort();
            Field<NumericUpDown>("nUDportTCP").Value = port;
            Click("TcpServerConnection_Click");
            answers.Enqueue(DialogResult.Yes);
            TerminalLogsIn(port);
            Until(() => Current.DeviceConnected && Current.FormReady);
        }

        [Fact]
        public void TcpServerTerminalIsOfferedShownDisconnectedAndGoesWhenItCloses()
        {
            ConnectOverTcpServer();
            var list = Field<ComboBox>("CmBDeviceList");
            Assert.Equal("Обнаружено устройство, IMEI = " + terminal.Imei + ". Подключить?", dialogs.Single());
            Assert.Contains(terminal.Imei, list.Items.Cast<string>());
            Assert.Equal("05.20", Current.HardWareVersion.TrackerHWNumber);
            Assert.Equal(1.70, Current.SoftWareVersion.Main);
            Assert.Equal(terminal.Imei, ((FCtextEdit)Item(VarId.DEVICE_INFO)).GetText());

            Click("deviceConnectBtn_Click");                  // disconnect: a TCP-server terminal's link closes and it leaves the list
            Assert.False(Current.DeviceConnected);
            Until(() => !list.Items.Cast<string>().Contains(terminal.Imei));

            answers.Enqueue(DialogResult.Yes);
            TerminalLogsIn(ServerPort());                      // it logs in again and is connected again
            Until(() => Current.DeviceConnected && Current.FormReady);
            link.Close();                                      // the terminal goes off
            Until(() => !Current.DeviceConnected && !list.Items.Cast<string>().Contains(terminal.Imei));
        }

        int ServerPort() => (int)Field<NumericUpDown>("nUDportTCP").Value;

        [Fact]
        public void TcpClientDialogConnectsShowsAndTheTerminalsCloseDisconnects_ARefusedAddressFails()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            TcpClient accepted = null;
            Task.Run(() => { accepted = listener.AcceptTcpClient(); try { terminal.Serve(accepted.GetStream()); } catch (Exception) { } });
            fillDialog = f =>
            {
                if (!(f is TcpConnection))
                    return;
                f.Controls.OfType<NumericUpDown>().Single().Value = port;
                f.Controls.OfType<Button>().First(b => b.Text == "Подключиться").PerformClick();   // it closes itself with Yes/No
            };
            answers.Enqueue(DialogResult.None);
            Click("TcpClientConnection_Click");
            Assert.True(Current.DeviceConnected);
            Assert.Equal(terminal.Imei, Current.CurrentDevice.GetIMEI());
            Assert.Equal("05.20", ((FCtextEdit)Item(VarId.F_CURRENT_HW_VERSION)).GetText());
            Assert.Equal("Отключиться", Field<Button>("TcpConnectButton").Text);

            accepted.Close();                                   // the terminal goes off
            Until(() => !Current.DeviceConnected);
            listener.Stop();

            port = WindowThread.FreePort();                     // nothing listens there
            answers.Enqueue(DialogResult.None);
            Click("TcpClientConnection_Click");
            Assert.False(Current.DeviceConnected);
            Assert.Equal("Не удалось подключиться к терминалу.", dialogs.Last());
        }

        void ReadAll()
        {
            Click("ReadAllButton_Click");
            Until(() => Current.ConfiguratorActivity == FCinterractionType.DoingNothing && Field<Button>("BtnReadFromDevice").Enabled);
        }

        [Fact]
        public void ReadAllShowsTheTerminalsValuesIncludingSplitPeriodsServerApnAndPassAuth()
        {
            terminal.Set("NT_MAIN_TIMEOUT", "w", "100");
            terminal.Set("NT_MAIN_TIMEOUT_SEC", "w", "1");      // ASN period = 1 * 65536 + 100
            terminal.Set("ADDRESS_SERVER_1", "s", "fmr.monitoring.example");
            terminal.Set("GSM_HOME_IP2", "w", "65511");         // server 1 port: the known server 4
            terminal.Set("ADDRESS_GPRS", "s", "internet.mts.ru");
            terminal.Set("GPRS_APN_LOGIN", "s", "mts");
            terminal.Set("GRPS_APN_PASSW", "s", "mts");         // APN 1: operator 3
            terminal.Set("RDS_MASK_PASS1", "w", "11235");       // RDS_MASK_PASS2 stays 0: PASS_AUTH 2, login only
            terminal.Set("h_telemetry_url", "s", "telemetry.example");
            ConnectOverTcpServer();
            served.Clear();

            ReadAll();

            Assert.True(Current.DeviceParametersWereReaded);
            Assert.Equal("65636", Item(VarId.NT_MAIN_TIMEOUT).GetVarDataControl().Text);
            Assert.Equal(4, ((FCcomboBox)Item(VarId.HOST_NAME_SERVER_1)).GetSelectedValue());
            Assert.Equal(3, ((FCcomboBox)Item(VarId.SERVER_AUTH_TYPE)).GetSelectedValue());
            Assert.Equal(2, ((FCcomboBox)Item(VarId.RDS_ENABLE)).GetSelectedValue());
            Assert.Equal("telemetry.example", ((FCtextEdit)Item(VarId.h_telemetry_url)).GetText());
            var read = served.Where(l => l.StartsWith("read ")).Select(l => int.Parse(l.Split(' ')[1])).ToList();
            var shown = mainForm.MainTabControl.GetUniqueProperTabsList().Where(i => i.ShowPanel && i.HelperTo == string.Empty && i.VarIdObject.IdNum < 70000).Select(i => i.VarIdObject.IdNum);
            Assert.Empty(shown.Except(read));
        }
    
        static string Text(List<byte> bytes) => new string(bytes.TakeWhile(b => b != 0).Select(b => (char)b).ToArray());

        [Fact]
        public void WriteAllIsStoppedByItsChecksThenStoresTheChangedValuesAndOffersReset()
        {
            Click("BtnWriteToDevice_Click");
            Assert.Equal("Соединение с терминалом не установлено.", dialogs.Single());
            ConnectOverTcpServer();
            served.Clear();
            form.ChangePacketSizeValue(mainForm.FullPacketSize);    // over the maximum packet size
            Click("BtnWriteToDevice_Click");
            Assert.StartsWith("Превышен максимально допустимый размер пакета!", dialogs.Last());
            form.ChangePacketSizeValue(-mainForm.FullPacketSize);
            Click("BtnWriteToDevice_Click");                    // not read yet: answered No
            Assert.StartsWith("Чтение конфигурации из устройства в текущей сессии не производилось", dialogs.Last());
            Assert.DoesNotContain(served, l => l.StartsWith("write"));

            ReadAll();
            ((FCtextEdit)Item(VarId.h_telemetry_url)).SetText("new.example");
            ((NumericUpDown)Item(VarId.NT_MAIN_TIMEOUT).GetVarDataControl()).Value = 2 * 65536 + 100;
            ((FCcomboBox)Item(VarId.RDS_ENABLE)).SetSelectedVal("1");
            Click("BtnWriteToDevice_Click");
            Until(() => Current.ConfiguratorActivity == FCinterractionType.DoingNothing && Field<Button>("BtnWriteToDevice").Enabled);

            Assert.StartsWith("Запись конфигурации в терминал завершена успешно", dialogs.Last());   // the reset offer, answered No
            Assert.Equal("new.example", Text(terminal.Values[(int)VarId.h_telemetry_url]));
            Assert.Equal(new byte[] { 100, 0 }, terminal.Values[(int)VarId.NT_MAIN_TIMEOUT]);
            Assert.Equal(new byte[] { 2, 0 }, terminal.Values[(int)VarId.NT_MAIN_TIMEOUT_SEC]);
            Assert.Equal(BitConverter.GetBytes((ushort)11235), terminal.Values[(int)VarId.RDS_MASK_PASS1]);
            Assert.Equal(BitConverter.GetBytes((ushort)37042), terminal.Values[(int)VarId.RDS_MASK_PASS2]);
        }

        [Fact]
        public void EachItemTypesReadAndWriteButtonsReadAndWriteTheTerminalsValue()
        {
            ConnectOverTcpServer();
            var read = typeof(FCtabItem).GetMethod("ReadButtonClick", Any);
            var write = typeof(FCtabItem).GetMethod("PreWrite", Any);
            var items = mainForm.MainTabControl.GetUniqueProperTabsList()
                .Where(i => i.ShowPanel && terminal.Values.ContainsKey(i.VarIdObject.IdNum) && i.VarIdObject.IdNum >= 100)
                .GroupBy(i => i.GetType()).Select(g => g.First()).ToList();
            Assert.Equal(new[] { "FCcheckBox", "FCcheckedListBox", "FCcomboBox", "FCnumericUpDown", "FCorientationPicture", "FCrichTextBox", "FCtextEdit" },
                items.Select(i => i.GetType().Name).OrderBy(n => n, StringComparer.Ordinal));
            foreach (var item in items)
            {
                int id = item.VarIdObject.IdNum;
                var held = terminal.Values[id].ToArray();
                read.Invoke(item, new object[] { null, EventArgs.Empty });
                terminal.Values[id] = Enumerable.Repeat((byte)(held.Any(b => b != 0) ? 0 : 1), held.Length).ToList();   // the terminal's value changes meanwhile
                write.Invoke(item, new object[] { null, EventArgs.Empty });
                Assert.True(held.SequenceEqual(terminal.Values[id]), item.GetType().Name + " " + id + ": " + BitConverter.ToString(held) + " / " + BitConverter.ToString(terminal.Values[id].ToArray()));
            }
            Assert.Single(dialogs);                             // only the offer to connect: no error on the way
        }

        [Fact]
        public void CancelStopsAReadAndAfterAReconnectTheResumeOfferReadsTheRest()
        {
            ConnectOverTcpServer();
            served.Clear();
            terminal.Log = s =>
            {
                lock (served) served.Add(s);
                if (served.Count == 20)
                    form.BeginInvoke((Action)(() => Click("CancelButton_Clicked")));
            };
            ReadAll();
            Assert.True(Current.ReadNotFinished);
            Assert.InRange(served.Count, 20, 30);
            Assert.False(Field<Button>("CancelRWButton").Enabled);

            link.Close();                                       // the terminal goes and comes back
            Until(() => !Current.DeviceConnected);
            answers.Enqueue(DialogResult.Yes);                  // connect it
            answers.Enqueue(DialogResult.Yes);                  // keep the data in the interface
            answers.Enqueue(DialogResult.Yes);                  // the read was interrupted: continue
            TerminalLogsIn(ServerPort());
            Until(() => Current.DeviceConnected && !Current.ReadNotFinished && Current.ConfiguratorActivity == FCinterractionType.DoingNothing);
            Assert.Equal("Чтение было прервано. Продолжить?", dialogs.Last());
            Assert.True(Current.DeviceParametersWereReaded);
        }

        [Fact]
        public void ResetSendsResetAndTheTerminalLeavesTheList()
        {
            ConnectOverTcpServer();
            answers.Enqueue(DialogResult.Yes);                  // restart the terminal?
            Click("BtnReset_Click");
            Assert.Contains(served, l => l.StartsWith("write 271 RESET"));
            Until(() => !Field<ComboBox>("CmBDeviceList").Items.Cast<string>().Contains(terminal.Imei));
        }

        [Fact]
        public void OnATerminalWithAccessControlThePasswordUnlocksWritingAndTheLockTakesItBack()
        {
            terminal.Set("F_CURRENT_HW_VERSION", "s", "05.40");    // FORT-114M, firmware 1.70: access control
            terminal.Set("VAR_AUTH_ON", "w", "11235");
            ConnectOverTcpServer();
            Assert.Equal(AuthState.RnoW, Current.CurrentAuthState);
            Assert.True(Field<Button>("UnlockButton").Visible);

            string password = "0000";
            fillDialog = f =>
            {
                if (!(f is AuthRequest))
                    return;
                f.Controls.OfType<TextBox>().Single().Text = password;
                f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            };
            answers.Enqueue(DialogResult.None);
            Click("UnlockButton_Click");                         // a wrong password: still read-only
            Assert.Equal(AuthState.RnoW, Current.CurrentAuthState);
            Assert.True(Current.AuthRequired(AuthState.RW));
            password = "1234";
            answers.Enqueue(DialogResult.None);
            Click("UnlockButton_Click");
            Assert.Equal(AuthState.RW, Current.CurrentAuthState);
            Assert.Contains(served, l => l.StartsWith("write 11287 VAR_PASSWORD: 31-32-33-34"));

            answers.Enqueue(DialogResult.Yes);                  // in RW the button locks: "block changes?"
            Click("UnlockButton_Click");
            Assert.Equal(AuthState.RnoW, Current.CurrentAuthState);
        }

        [Fact]
        public void ConflictingInterfaceModesAreUndoneAndThePacketSizeFollowsTheEditedItems()
        {
            var rs232 = (FCcomboBox)Item(VarId.FORT_PARAM_PIN_4);
            var rs485 = (FCcomboBox)Item(VarId.FORT_PARAM_PIN_0);
            rs232.SetSelectedVal("5");                          // MATRIX in RS232
            rs485.SetSelectedVal("6");                          // and in RS485: refused
            Assert.StartsWith("Обнаружены конфликты, из-за которых выбранная опция в RS485 не будет работать: MATRIX (RS232)", dialogs.Last());
            Assert.NotEqual(6, rs485.GetSelectedValue());
            rs232.SetSelectedVal("1");                          // CANXlog in RS232, then CAN: refused
            ((FCcomboBox)Item(VarId.F_ID_OBD_INTERRACT_TYPE)).SetSelectedVal("1");
            Assert.StartsWith("В данный момент в RS232/RS485 выбрана опция CANXlog", dialogs.Last());
            Assert.Equal(0, ((FCcomboBox)Item(VarId.F_ID_OBD_INTERRACT_TYPE)).GetSelectedValue());

            int size = Field<int>("CurrentPacketSize");
            ((FCcomboBox)Item(VarId.FORT_PARAM_PORT_0)).SetSelectedVal("3"); // 1-Wire temperature sensors: 8 bytes more
            Assert.Equal(size + 8, Field<int>("CurrentPacketSize"));
            Assert.StartsWith((size + 8) + "/", Field<Label>("PacketSize").Text);
        }
    }
}
