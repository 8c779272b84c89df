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
using System.Xml;
using GarvaBex;
using Terminal;
using VelteVik;
using Xunit;

namespace Tests
{
    /// <summary>Issue 6: the main window's core jobs against the stand-in terminal, through mainForm's own handlers.</summary>
    public class Issue6ConnectReadWriteTests : IDisposable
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

        public Issue6ConnectReadWriteTests()
        {
            terminal.Log = s => { lock (served) served.Add(s); };
            Directory.CreateDirectory(mainForm.LogsDirectory);
            mainForm.CurrentInterraction = new Interraction();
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
            dialogTimer.Dispose();
            form.Dispose();
        }

        T Field<T>(string name) => (T)typeof(mainForm).GetField(name, Any).GetValue(form);
        object Call(string name, params object[] args) => typeof(mainForm).GetMethod(name, Any).Invoke(form, args);
        void Click(string handler) => Call(handler, null, EventArgs.Empty);
        static Interraction Current => mainForm.CurrentInterraction;
        static FCtabItem Item(VarId id) => mainForm.MainTabControl.GetProperTabsList().First(i => i.VarIdObject.Id == id && i.ShowPanel);

        // Answers the modal dialog the code opened (MessageBox or form) with the next queued result (No when none is queued).
        void AnswerDialog()
        {
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Modal && f.Visible && !answered.Contains(f));
            if (dialog == null)
                return;
            answered.Add(dialog);
            dialogs.Add(dialog.GetType().GetField("msgbox_text", Any)?.GetValue(dialog) as string ?? dialog.Text);
            fillDialog(dialog);
            dialog.DialogResult = answers.Count > 0 ? answers.Dequeue() : DialogResult.No;
        }

        static void Until(Func<bool> done, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // The terminal's side of FortTerminal.Login, on a connection the test can close.
        void TerminalLogsIn(int port)
        {
            link = new TcpClient("127.0.0.1", port);
            var stream = link.GetStream();
            var login = FortTerminal.LoginFrame(terminal.Imei);
            stream.Write(login, 0, login.Length);
            Task.Run(() =>
            {
                var connect = new byte[7];
                for (int got = 0, n; got < connect.Length; got += n)
                    if ((n = stream.Read(connect, got, connect.Length - got)) == 0)
                        return;
                try { terminal.Serve(stream); } catch (Exception) { }
            });
        }

        // Menu "TCP-сервер" on a free port, the terminal logs in, the offer to connect is answered Yes.
        void ConnectOverTcpServer()
        {
            int port = FreePort();
            Field<NumericUpDown>("nUDportTCP").Value = port;
            Click("TcpServerConnection_Click");
            answers.Enqueue(DialogResult.Yes);
            TerminalLogsIn(port);
            Until(() => Current.DeviceConnected && Current.FormReady);
        }

        // The terminal holds a value for every real item of the interface (its default or first choice, as the XML gives).
        void TerminalHoldsTheInterface()
        {
            var doc = new XmlDocument();
            doc.Load(typeof(mainForm).Assembly.GetManifestResourceStream("GarvaBex.Resources.new_user_vars.xml"));
            var kinds = new Dictionary<string, string> { { "string", "s" }, { "word", "w" }, { "long", "l" }, { "float", "f" } };
            foreach (XmlElement v in doc.SelectNodes("//var[@tvar_id]"))
            {
                int id = int.Parse(v.GetAttribute("tvar_id"));
                if (id >= 70000 || terminal.Values.ContainsKey(id) || !kinds.TryGetValue(v.GetAttribute("tvar_type"), out string kind))
                    continue;
                string value = v.HasAttribute("defval") ? v.GetAttribute("defval") : (v.SelectSingleNode("item/@val")?.Value ?? (kind == "s" ? "x" : "0"));
                if (kind == "w" || kind == "l")
                    value = uint.TryParse(value, out _) ? value : "0";
                terminal.Set(id.ToString(), kind, value);
            }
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
            TerminalLogsIn(FreePortOfListener());              // it logs in again and is connected again
            Until(() => Current.DeviceConnected && Current.FormReady);
            link.Close();                                      // the terminal goes off
            Until(() => !Current.DeviceConnected && !list.Items.Cast<string>().Contains(terminal.Imei));
        }

        int FreePortOfListener() => (int)Field<NumericUpDown>("nUDportTCP").Value;
    }
}
