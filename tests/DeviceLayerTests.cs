using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FM.Digy;
using ObvaTro;
using Xunit;

namespace Tests
{
    /// <summary>The device layer (005 ObvaTro): 0x7E framing, the TCP client and server channels, the USB poll.</summary>
    public class DeviceLayerTests
    {
        static List<byte> Frame(byte type, params byte[] payload)
        {
            var frame = new List<byte> { 0x7E, type, (byte)((payload.Length + 2) >> 8), (byte)(payload.Length + 2) };
            frame.AddRange(payload);
            frame.Add(CRC.Calculate(frame));
            return frame;
        }

        static T Next<T>(BlockingCollection<T> items)
        {
            Assert.True(items.TryTake(out T item, 5000), "timed out");
            return item;
        }

        static List<byte> Read(Socket socket, int count)
        {
            socket.ReceiveTimeout = 5000;
            var buffer = new byte[count];
            for (int got = 0, n = 1; got < count && n > 0; got += n)
                n = socket.Receive(buffer, got, count - got, SocketFlags.None);
            return buffer.ToList();
        }

        [Theory]
        [InlineData("7E0100044105B8" + "7E0200000A3132333435363738FA", "1:7E0100044105B8;2:7E0200000A3132333435363738FA")]
        [InlineData("7E0100044105B9" + "7E0100044105B8", "1:7E0100044105B8")]
        [InlineData("7E01050301025B" + "7E0100044105B8", "1:7E0100044105B8")]
        public void GoodFramesPassAndBadCrcOrLengthAreDropped(string stream, string expected)
        {
            var device = new FortDevice();
            var packets = new List<string>();
            device.UsbPacketReceived += p => packets.Add((int)p.PacketType + ":" + ByteConverter.GetHexString(p.packet.ToArray()));
            var bytes = ByteConverter.ConvertToByteArray(stream);
            device.ProcessNewData(bytes.Length, bytes);
            Assert.Equal(expected, string.Join(";", packets));
        }

        [Fact]
        public async Task TcpClientChannelSendsUserFrameAndParsesTheReply()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var device = new TcpTedixDevice("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port);
            var packets = new BlockingCollection<UsbFortPacket>();
            device.UsbPacketReceived += packets.Add;
            try
            {
                Assert.True(await device.ConnectAsync());
                using (var terminal = server.AcceptSocket())
                {
                    var request = Frame(1, 0x41, 0x05);
                    Assert.True(await device.SendPacketAsync(request));
                    Assert.Equal(request, Read(terminal, request.Count));
                    var reply = Frame(1, 0x41, 0x05, (byte)'O', (byte)'K');
                    terminal.Send(reply.ToArray());
                    var packet = Next(packets);
                    Assert.Equal(UsbFortPacketTypes.USER, packet.PacketType);
                    Assert.Equal(reply, packet.packet);
                }
            }
            finally
            {
                device.Disconnect();
                server.Stop();
            }
        }

        [Fact]
        public async Task TcpServerChannelBringsTheTerminalByImeiAndPassesPacketsBothWays()
        {
            int port = WindowThread.FreePort();
            var watcher = new FortWatcher();
            var connected = new BlockingCollection<FortDevice>();
            var disconnected = new BlockingCollection<FortDevice>();
            watcher.DeviceConnected += connected.Add;
            watcher.DeviceDisconnected += disconnected.Add;
            watcher.StartTCPListening(port);
            try
            {
                using (var terminal = new TcpClient("127.0.0.1", port))
                {
                    var socket = terminal.Client;
                    socket.Send(ByteConverter.ConvertToByteArray(ProtocolTests.Login));
                    var device = Assert.IsType<TcpFortDevice>(Next(connected));
                    Assert.Equal("356789012345678", device.FortIMEI);
                    var packets = new BlockingCollection<UsbFortPacket>();
                    device.UsbPacketReceived += packets.Add;

                    Assert.True(device.Connect());
                    Assert.Equal("CONNECT", Encoding.ASCII.GetString(Read(socket, 7).ToArray()));
                    var up = Frame(1, 0x41, 0x05, (byte)'O', (byte)'K');
                    socket.Send(up.ToArray());
                    Assert.Equal(up, Next(packets).packet);
                    var down = Frame(1, 0x41, 0x05);
                    Assert.True(await device.SendPacketAsync(down));
                    Assert.Equal(down, Read(socket, down.Count));

                    socket.Shutdown(SocketShutdown.Both);
                    Assert.Same(device, Next(disconnected));
                    Assert.False(device.isConnect);
                }
            }
            finally
            {
                watcher.StopTCPListen();
            }
        }
    }
}
