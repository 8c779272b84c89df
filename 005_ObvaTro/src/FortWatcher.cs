using Protocols;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using XF;

namespace ObvaTro
{
    /// <summary>
    /// Находит терминалы: опрашивает USB по таймеру и принимает TCP-подключения терминалов
    /// </summary>
    public class FortWatcher
    {
        public event LogAddedEventHandler LogAdded;
        public event UsbDeviceConnectedEventHandler DeviceConnected;
        public event UsbDeviceConnectedEventHandler DeviceDisconnected;

        private readonly Dictionary<string, UsbFortDevice> usbDevices = new Dictionary<string, UsbFortDevice>();
        private Timer pollTimer;
        private bool pollErrorLogged;
        private TcpListener listener;

        public void StartPollTimer(int intervalMs)
        {
            pollTimer?.Dispose();
            pollTimer = new Timer(Poll, null, 0, intervalMs);
        }

        private void Poll(object state)
        {
            if (!Monitor.TryEnter(usbDevices))
                return;
            try
            {
                var found = UsbFinder.GetFortAndDfuDevices();
                foreach (var info in found.Values.Where(x => x.FortUSB && !usbDevices.ContainsKey(x.DeviceID)))
                {
                    var device = UsbFinder.GetFortDevice(info);
                    if (device == null)
                        continue;
                    device.AddUsbDeviceInfo(info);
                    usbDevices.Add(info.DeviceID, device);
                    DeviceConnected?.Invoke(device);
                }
                foreach (var id in usbDevices.Keys.Where(x => !found.ContainsKey(x)).ToList())
                {
                    var device = usbDevices[id];
                    usbDevices.Remove(id);
                    DeviceDisconnected?.Invoke(device);
                }
            }
            catch (Exception ex)
            {
                if (!pollErrorLogged)
                    LogAdded?.Invoke("USB poll error: " + ex.Message);
                pollErrorLogged = true;
            }
            finally
            {
                Monitor.Exit(usbDevices);
            }
        }

        public void StartTCPListening(int port)
        {
            StopTCPListen();
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            AcceptNext(listener);
        }

        public void StopTCPListen()
        {
            var server = listener;
            listener = null;
            server?.Stop();
        }

        private void AcceptNext(TcpListener server)
        {
            server.AcceptSocketAsync().ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    if (listener == server)
                        LogAdded?.Invoke("TCP accept error: " + t.Exception.InnerException.Message);
                    return;
                }
                AcceptNext(server);
                ReadLogin(t.Result);
            });
        }

        // IMEI терминала берётся из его первого пакета (FORT-111), как его разбирает Protocol.checkProtocol
        private void ReadLogin(Socket socket)
        {
            var remote = socket.RemoteEndPoint;
            var connection = new SocketConnection(socket);
            var frame = new byte[1024];
            connection.ReadAsync(frame, (bytes, state) =>
            {
                if (!new Protocol().checkProtocol(frame, bytes, out string imei))
                {
                    LogAdded?.Invoke($"TCP {remote}: no FORT login frame, closed");
                    connection.CloseAsync();
                    return;
                }
                var device = new TcpFortDevice(imei, connection);
                connection.OnClose += c => DeviceDisconnected?.Invoke(device);
                LogAdded?.Invoke($"TCP {remote}: terminal {imei}");
                DeviceConnected?.Invoke(device);
            }, (error, state) => connection.CloseAsync(), null);
        }
    }
}
