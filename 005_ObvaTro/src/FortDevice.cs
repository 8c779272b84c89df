/*
 * Base for device links. Subclasses override Connect, Disconnect, SendPacket and DisposeDevice,
 * and feed received bytes into ProcessNewData. ProcessNewData rebuilds packets through a
 * per-device UsbFortPacketManager and raises UsbPacketReceived for each one. Log text leaves only
 * through the LogAdded event. Dispose runs Disconnect and then DisposeDevice.
 */
using LanviTor;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObvaTro
{
    public delegate void LogAddedEventHandler(string msg);
    public delegate void UsbPacketReceivedEventHandler(UsbFortPacket packet);
    public delegate void UsbDeviceConnectedEventHandler(FortDevice device);

    /// <summary>
    /// Класс устройства
    /// </summary>
    public class FortDevice : IDisposable
    {
        /// <summary>
        /// Set and cleared only by subclasses; the base class never changes it after
        /// initialization.
        /// </summary>
        public bool isConnect = false;
        internal string imei = string.Empty;
        internal string id = string.Empty;
        internal FortChanneltype channeltype = FortChanneltype.NONE;
        /// <summary>
        /// Static, so the last error from any device instance overwrites it.
        /// </summary>
        public static string lastError = string.Empty;

        /// <summary>
        /// Holds a partly assembled packet between ProcessNewData calls, so a packet split across
        /// two reads is still joined.
        /// </summary>
        private UsbFortPacketManager packetManager = new UsbFortPacketManager();

        #region[Prop]
        public string FortIMEI { get => imei; set { imei = value; } }
        public string ID { get => id; }
        public FortChanneltype Channeltype { get => channeltype; }

        #endregion

        #region [Event]
        public event LogAddedEventHandler LogAdded;
        public event UsbPacketReceivedEventHandler UsbPacketReceived;
        #endregion

        public FortDevice()
        {

        }


        #region[Logs]

        public void AddToLog(string msg)
        {
            try
            {
                // Exceptions thrown by log handlers are swallowed, so logging cannot break the
                // calling method.
                LogAdded?.Invoke(msg);
            }
            catch
            {
            }
        }

        #endregion

        public virtual bool Connect()
        {
            return false;
        }

        public virtual async Task<bool> ConnectAsync()
        {
            await Task.Delay(10);
            return false;
        }

        public virtual void Disconnect()
        {
        }

        /// <summary>
        /// Only the first length bytes of buffer are parsed, so callers can reuse one larger
        /// buffer. An exception on one byte is logged, and parsing goes on with the next byte.
        /// </summary>
        public void ProcessNewData(int length, byte[] buffer)
        {
            try
            {
                for (int i = 0; i < length; ++i)
                {
                    try
                    {
                        UsbFortPacket fpacket = packetManager.ProcessNextByte(buffer[i]);
                        if (fpacket != null)
                        {
                            UsbPacketReceived?.Invoke(fpacket);
                        }
                    }
                    catch (Exception ex)
                    {
                        AddToLog(Translator.GetTranslate("rcv process error") + ": " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                AddToLog(Translator.GetTranslate("rcv process error") + ": " + ex.ToString());

            }
        }
        public virtual bool SendPacket(List<byte> data)
        {
            return false;
        }

        public void Dispose()
        {

            try
            {
                Disconnect();
                DisposeDevice();
            }
            catch (Exception ex)
            {
                AddToLog("Dispose exception: " + ex.ToString());
            }
        }

        internal virtual void DisposeDevice()
        {
        }

        public virtual bool ResetDevice()
        {
            return true;

        }


        public virtual async Task<bool> SendPacketAsync(List<byte> data)
        {
            // Runs the synchronous SendPacket on the thread pool, so subclasses that override only
            // SendPacket still get an async variant.
            return await Task.Run(() => SendPacket(data));
        }
    }
}
