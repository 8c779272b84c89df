using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ObvaTro;
using Terminal;
using VelteVik;
using Xunit;

namespace Tests
{
    /// <summary>The stand-in terminal listening on 127.0.0.1 for the test's connections; the listener stops after the test.</summary>
    public abstract class LoopbackTerminal : IDisposable
    {
        protected readonly FortTerminal terminal = new FortTerminal { Log = s => { } };
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        protected LoopbackTerminal()
        {
            listener.Start();
            Task.Run(() => terminal.Listen(listener));
        }

        protected int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        protected FortManager Connect()
        {
            var m = new FortTcpManager(new TcpTedixDevice("127.0.0.1", Port));
            Assert.True(m.Connect());
            return m;
        }

        public virtual void Dispose() => listener.Stop();
    }
}
