using System;
using System.Threading.Tasks;
using VelteVik;
using Xunit;

namespace Tests
{
    // FortManager through TcpTedixDevice to the stand-in terminal on 127.0.0.1.
    public class FortManagerTests : LoopbackTerminal
    {
        readonly FortManager manager;

        public FortManagerTests()
        {
            manager = Connect();
        }

        public override void Dispose()
        {
            manager.Dispose();
            base.Dispose();
        }

        [Fact]
        public void ReadGivesTheStoredStringWordAndLong()
        {
            Assert.Equal(terminal.Imei, manager.GetParamText(VarId.VAR_IMEI));
            Assert.Equal(60u, manager.GetParamInt(VarId.NT_MAIN_TIMEOUT));
            Assert.Equal(100000u, manager.GetParamInt(VarId.POINT_BACKLOG_SIZE));
        }

        [Fact]
        public void WriteIsStoredAndARejectedWriteFails()
        {
            Assert.True(manager.SetParamValue(VarId.NT_MAIN_TIMEOUT, 90u));
            Assert.Equal(new byte[] { 90, 0 }, terminal.Values[(int)VarId.NT_MAIN_TIMEOUT]);
            Assert.Equal(90u, manager.GetParamInt(VarId.NT_MAIN_TIMEOUT));
            Assert.False(manager.SetParamValue(VarId.PARAM_PORT_BACKUP, 5000u)); // a parameter the terminal does not hold
        }

        [Fact]
        public async Task AsyncFormsGiveTheSameResults()
        {
            Assert.Equal("127.0.0.1", (await manager.GetParamValueAsync(VarId.PARAM_IP)).GetStringData());
            Assert.True(await manager.SetParamValueAsync(VarId.PARAM_IP, "10.0.0.1"));
            Assert.Equal("10.0.0.1", await manager.GetParamTextAsync(VarId.PARAM_IP));
            Assert.False(await manager.SetParamValueAsync(VarId.PARAM_PORT_BACKUP, 5000u));
        }

        [Fact]
        public void ResetGivesTheAnswerAndTheTerminalClosesTheConnection()
        {
            Assert.True(manager.Reset());
            // the terminal serves one connection after another: a new one is answered only once the first is closed
            using (FortManager next = Connect())
            {
                Assert.Equal(terminal.Imei, next.GetParamText(VarId.VAR_IMEI));
            }
        }
    }
}
