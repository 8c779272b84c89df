/*
 * Device over an IConnection handed in by the caller together with an IMEI. Connect starts a
 * callback-driven read loop and writes the ASCII text CONNECT. In that loop, each completed read
 * hands its bytes to ProcessNewData and then issues the next read. isConnect is cleared by the
 * connection's OnClose event, by a failed read or write, or by Disconnect. Only failures and a
 * Disconnect while connected raise DeviceDisconnected.
 */
using LanviTor;
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using XF;




namespace ObvaTro
{
    public class TcpFortDevice : FortDevice
    {
        public event UsbDeviceConnectedEventHandler DeviceDisconnected;
        IConnection connection;
        public TcpFortDevice(string _imei, IConnection _connection)
        {
            imei = _imei;
            connection = _connection;
            // Keeps isConnect in step when the connection reports closing, without raising
            // DeviceDisconnected.
            connection.OnClose += Connection_OnClose;
            channeltype = FortChanneltype.TCP;
        }
        private void Connection_OnClose(IConnection connection)
        {
            isConnect = false;
        }

        public override bool Connect()
        {
            try
            {
                // A second Connect while connected only logs and returns true, so the read loop is
                // not started twice.
                if (isConnect)
                {
                    AddToLog(Translator.GetTranslate("Device has initialized"));
                    return true;
                }

                ProcessTCPRequest(connection);
                AddToLog("ProcessTCPRequest");


                // The outcome of this write is not checked here: only an exception thrown
                // synchronously reaches the catch, and isConnect becomes true however the write
                // ends.
                connection.WriteAsync(System.Text.Encoding.ASCII.GetBytes("CONNECT"));


                isConnect = true;
                return true;
            }
            catch (Exception ex)
            {
                AddToLog("TCP Connect error: " + ex.Message);
            }

            return false;
        }

        public override void Disconnect()
        {
            try
            {
                // The guard means repeated calls close the connection and raise DeviceDisconnected
                // only once, although the success message below is logged every time.
                if (isConnect)
                {
                    isConnect = false;
                    connection.CloseAsync();
                    DeviceDisconnected?.Invoke(this);
                }

                AddToLog(Translator.GetTranslate("TCP close success"));

            }
            catch (Exception ex)
            {
                AddToLog("TCP Disconnect error" + ex.Message);
            }
        }

        private void ProcessTCPRequest(IConnection connection)
        {
            // A new 256-byte buffer is made for each read, so one read's callback never shares a
            // buffer with the next read.
            byte[] buffer = new byte[256];

            try
            {
                connection.ReadAsync(buffer,
                    new OperationCompleteDelegate((Int32 bytes, Object state) =>
                    {
                        try
                        {
                            // Zero bytes means the remote side closed. The finally block still
                            // runs after this return and issues another read.
                            if (bytes == 0)
                            {
                                AddToLog("TCP Disconnect");
                                connection.CloseAsync();
                                return;
                            }
                            else
                            {
                                ProcessNewData(bytes, buffer);
                            }
                        }
                        catch (Exception ex)
                        {
                            AddToLog("TCP Error: " + ex.Message);
                        }
                        finally
                        {
                            // Re-arming from the completion callback keeps one read pending at a
                            // time.
                            ProcessTCPRequest(connection);
                        }
                    }),
                    new OperationFailureDelegate(OperationTCPFailure),
                    connection);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Shared failure callback for reads and writes. state is the IConnection passed as the
        /// last argument, and the error number is also logged as its SocketErrors name.
        /// </summary>
        private void OperationTCPFailure(int error, object state)
        {
            try
            {
                AddToLog(String.Format("TCP Failure: {0} ({1})", error, (SocketErrors)error));
                (state as IConnection).CloseAsync();
                isConnect = false;
                DeviceDisconnected?.Invoke(this);
            }
            catch (Exception ex)
            {
                AddToLog("OperationTCPFailure Error: " + ex.Message.ToString());
            }
        }

        public override bool SendPacket(List<byte> data)
        {

            if (connection == null)
            {
                return false;
            }

            // Returns false without sending until Connect has succeeded, or after any close path
            // has cleared isConnect.
            if (!isConnect)
            {
                return false;
            }

            try
            {
                // Returns true once the write is started. A completion of 0 bytes closes the
                // connection, and failures go to OperationTCPFailure.
                connection.WriteAsync(data.ToArray(),
                    new OperationCompleteDelegate((Int32 bytes, Object state) =>
                    {
                        try
                        {
                            if (bytes == 0)
                            {
                                {
                                    AddToLog("0 bytes written");
                                    connection.CloseAsync();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            AddToLog("TCP Error: " + ex.Message);
                        }
                    }),
                    new OperationFailureDelegate(OperationTCPFailure),
                    connection);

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
