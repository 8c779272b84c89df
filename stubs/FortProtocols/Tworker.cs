// Stand-in for the maker's server library FortProtocols (Tworker, MTInfo, Tmsg, buffer), which no registry serves.
// Written from the callers in 003_Protocols and 006_VelteVik: a worker parses one terminal connection's bytes.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace FortProtocols
{
    public delegate void ToDBEventHandler(MTInfo packet, string str);

    public abstract class Tworker
    {
        public string Name { get; set; }
        public bool CanChangeProto { get; set; }
        public bool ProtocolUseConfirm { get; set; }
        public string IMEI { get; set; }
        public string pass { get; set; } = "";
        public buffer Buff { get; } = new buffer();
        public List<byte> Photo { get; } = new List<byte>();
        public string PhotoName { get; private set; }

        public event ToDBEventHandler ToDBevent;
        public event Action<byte[]> AnswerReady;
        public event Action<string> TextReceived;
        public event Action<Tmsg> CommandSent;

        public abstract Tworker getNew();
        public abstract bool checkProtocol(byte[] data, int len, out string _IMEI);
        public abstract int ProcessData(byte[] data, int len);
        public abstract bool SendCommand(Tmsg command);
        public abstract bool CancelCommand();
        public abstract bool CanSendCommand();
        public abstract byte[] getMessage(List<MTInfo> pakets);
        public abstract bool checkMessageAnswer(byte[] data, int len);

        protected void ToDB(MTInfo info)
        {
            if (info != null)
                ToDBevent?.Invoke(info, Name);
        }

        protected void ToLog(string text, Exception e = null)
        {
            Trace.WriteLine(Name + ": " + text + (e == null ? "" : ": " + e.Message));
        }

        public void RecivedText(string text) { TextReceived?.Invoke(text); }

        public void SendAnswer(byte[] answer) { AnswerReady?.Invoke(answer); }

        protected void KomSended(Tmsg command) { CommandSent?.Invoke(command); }

        protected void ToNewPhoto(DateTime time, string name, int id)
        {
            PhotoName = name;
            Photo.Clear();
        }

        protected void ToAppendPhoto(byte[] data, int start, int count, int mask)
        {
            for (int i = 0; i < count; i++)
                Photo.Add(data[start + i]);
        }

        // The code does not show which CRC-16 the terminals use; this is CRC-16/MODBUS (poly 0xA001 reflected, init 0xFFFF).
        protected static class CRC
        {
            public static ushort CRC_16(byte[] data, int start, int count)
            {
                ushort crc = 0xFFFF;
                for (int i = start; i < start + count; i++)
                {
                    crc ^= data[i];
                    for (int b = 0; b < 8; b++)
                        crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
                return crc;
            }
        }
    }

    public class Tmsg
    {
        public Tmsg(string message) { Message = message; }
        public string Message { get; }
    }
}
