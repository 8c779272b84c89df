/*
 * Device that dials out with TcpClient to a given address and port. After a connect, a
 * System.Threading.Timer ticks every 100 ms. Each tick stops the timer, treats a readable socket
 * with no pending data as a remote close, drains all available bytes into ProcessNewData, and
 * re-arms the timer only if the socket is still connected. Disconnect stops the timer, closes the
 * stream and the client and drops the client, so the next Connect creates a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;
using LanviTor;

namespace ObvaTro
{
    public class TcpTedixDevice : FortDevice
    {
        public event UsbDeviceConnectedEventHandler DeviceDisconnected;
        /// <summary>
        /// Null after Disconnect; Connect and ConnectAsync create a new instance when it is null.
        /// </summary>
        TcpClient tcpClient;
        string ipAddress;
        int tcpPort;
        NetworkStream tcpStream;
        System.Threading.Timer tcpClientTimer;
        /// <summary>
        /// Used as both the first delay and the period of the polling timer, in milliseconds.
        /// </summary>
        int tcpClientTimerIntervalMs = 100;

        private delegate void tcpClientProcessCallback(object o);

        public TcpTedixDevice(string _ipAddress, int _tcpPort)
        {
            // Only creates the client; no connection is made until Connect or ConnectAsync is
            // called.
            tcpClient = new TcpClient();
            ipAddress = _ipAddress;
            tcpPort = _tcpPort;
            channeltype = FortChanneltype.TCPClient;
        }

        public override bool Connect()
        {
            try
            {
                // Если устройство уже создано
                if (isConnect)
                {
                    AddToLog(Translator.GetTranslate("Device has initialized"));
                    return true;
                }

                //Активируем соединение с контроллером
                if (tcpClient == null)
                {
                    tcpClient = new TcpClient();
                }
                // Blocks until connected. A refused or unreachable endpoint throws, which is
                // logged below and yields false.
                tcpClient.Connect(ipAddress, tcpPort);

                //Если не удалось, то ошибку вывести и возвращаемся
                if (!tcpClient.Connected)
                {
                    return false;
                }

                if (tcpClient != null)
                {
                    tcpStream = tcpClient.GetStream();
                    isConnect = true;
                    // Polling starts only after the stream is obtained, because DataReceived reads
                    // from tcpStream.
                    tcpClientTimer = new System.Threading.Timer(DataReceived, null, tcpClientTimerIntervalMs, tcpClientTimerIntervalMs);
                    return true;
                }
            }
            catch (Exception ex)
            {
                AddToLog($"Ошибка при установке TCP соединения - {ex}");
            }

            return false;
        }

        public override async Task<bool> ConnectAsync()
        {
            try
            {
                // Если устройство уже создано
                if (isConnect)
                {
                    AddToLog(Translator.GetTranslate("Device has initialized"));
                    return true;
                }

                //Активируем соединение с контроллером
                if (tcpClient == null)
                {
                    tcpClient = new TcpClient();
                }
                // Same steps as Connect. ConfigureAwait(false) lets the rest run on a thread-pool
                // thread instead of the caller's context.
                await tcpClient.ConnectAsync(ipAddress, tcpPort).ConfigureAwait(false);

                //Если не удалось, то ошибку вывести и возвращаемся
                if (!tcpClient.Connected)
                {
                    return false;
                }

                if (tcpClient != null)
                {
                    tcpStream = tcpClient.GetStream();
                    isConnect = true;
                    tcpClientTimer = new System.Threading.Timer(DataReceived, null, tcpClientTimerIntervalMs, tcpClientTimerIntervalMs);
                    return true;
                }
            }
            catch (Exception ex)
            {
                AddToLog("Ошибка при установке TCP соединения - " + ex.Message);
            }

            return false;
        }
            
        public override void Disconnect()
        {
            try
            {
                // Runs before the isConnect check, so polling stops even when the device is
                // already marked disconnected. Change(-1, -1) disables both the due time and the
                // period.
                tcpClientTimer?.Change(-1, -1);
                if (isConnect)
                {
                    isConnect = false;
                    tcpStream.Close();
                    tcpClient.Close();
                    // Clearing the client makes SendPacket return false and stops DataReceived
                    // from re-arming the timer.
                    tcpClient = null;
                    DeviceDisconnected?.Invoke(this);
                    AddToLog("TCP close success");
                }
                else
                {
                    AddToLog("Device is already disconnected");
                }
            }
            catch (Exception ex)
            {
                AddToLog("TCP Disconnect error" + ex.Message);
            }
        }

        /// <summary>
        /// Runs on a timer thread. Being async void, it must catch every exception itself, and the
        /// outer try covers errors raised after each await too.
        /// </summary>
        private async void DataReceived(object o)
        {
            try
            {
                byte[] buffer = new byte[512];
                // Stopping the timer first keeps ticks from overlapping while reads are awaited.
                tcpClientTimer.Change(-1, -1);

                if (tcpClient != null && tcpClient.Connected)
                {
                    // Poll with a zero timeout reports whether the socket is readable. A socket
                    // that is readable but has nothing to read means the peer closed the
                    // connection.
                    if (tcpClient.Client.Poll(0, SelectMode.SelectRead) && !tcpStream.DataAvailable)
                    {
                        AddToLog("TCP Disconnect");
                        Disconnect();
                        return;
                    }
                    // Reads until no more data is buffered. The 512-byte buffer can be reused
                    // because ProcessNewData consumes each chunk before the next read starts.
                    while (tcpStream != null && tcpStream.DataAvailable)
                    {
                        int bytes = await tcpStream.ReadAsync(buffer, 0, buffer.Length);
                        if (bytes == 0)
                        {
                            AddToLog("TCP Disconnect");
                            Disconnect();
                            return;
                        }
                        else
                        {
                            ProcessNewData(bytes, buffer);
                        }
                    }
                }
                else
                {
                    Disconnect();
                }

            }
            catch (Exception ex)
            {
                AddToLog($"TcpClient timer exception {ex}");
            }
            finally
            {
                var client = tcpClient?.Client; // Disconnect on another thread may close and clear it meanwhile
                if (client != null && client.Connected)
                {
                    // The timer restarts only while the socket is connected, so after Disconnect
                    // or a detected close it stays stopped until the next Connect creates a new
                    // timer.
                    tcpClientTimer.Change(tcpClientTimerIntervalMs, tcpClientTimerIntervalMs);
                }
            }
        }


        private async void ProcessTCPRequest()
        {
            byte[] buffer = new byte[512];

            try
            {
                if (!tcpStream.DataAvailable)
                {
                    return;
                }

                int bytes = await tcpStream.ReadAsync(buffer, 0, buffer.Length);
                if (bytes == 0)
                {
                    AddToLog("TCP Disconnect");
                    Disconnect();
                    return;
                }
                else
                {
                    ProcessNewData(bytes, buffer);
                }
            }
            catch (Exception ex)
            {
                AddToLog($"TCP Error: {ex}");
            }
            finally
            {
                ProcessTCPRequest();
            }
        }
      
        public override bool SendPacket(List<byte> data)
        {
            if (tcpClient == null ||
                !tcpClient.Connected ||
                !isConnect ||
                tcpStream == null)
            {
                return false;
            }

            try
            {
                // The write is started but not awaited, so true means only that it began; failures
                // that happen later are not reported here.
                tcpStream.WriteAsync(data.ToArray(), 0, data.Count);
                return true;

            }
            catch (Exception ex)
            {
                AddToLog("TCP SendPacket error: " + ex.Message);
            }

            return false;
        }
    }
}
