/*
 * Frames commands for a USB device and decodes the packets it sends back. On the send side, a
 * parameter id becomes one or two header bytes, with flag 0x40 marking a two-byte id and 0x80
 * marking a write, and SendUserCommand wraps the payload in a frame that starts with 0x7E and ends
 * with a CRC byte. On the receive side, ProcessNextByte feeds bytes one at a time through a state
 * machine held in rcvState, building the shared packet list. It hands each finished frame, by
 * packet id, to UserDataProcess, SystemDataProcess, DebugDataProcess or DebugStateProcess, which
 * report results through the delegate fields. The constructor loads msgid.txt and sigid.txt so
 * that numeric ids can be shown as names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using LibUsbDotNet.Main;
using LibUsbDotNet;

namespace ObvaTro
{
    /// <summary>
    /// Receives one decoded debug line: task name, type or id label, message text, receive time,
    /// and the message-id and signal-id names. The last two are empty when they don't apply.
    /// </summary>
    public delegate void DebugLineAddDelegate(string task, string type, string msg, DateTime now, string msg_id, string sig_id);
    /// <summary>
    /// Receives the parameter id and the result value that UserDataProcess takes from a write
    /// acknowledgement.
    /// </summary>
    public delegate void FortWriteParamResult(int id, int result);
    /// <summary>
    /// Receives the parameter id and the reply value, already formatted as a string by
    /// UserDataProcess.
    /// </summary>
    public delegate void UserDataReadParamResultDelegate(int id, string str);

    class UsbUtils_Для_копипаста
    {
        /// <summary>
        /// Holds the bytes of the frame that ProcessNextByte is currently building, from the 0x7E
        /// start byte through to the CRC byte. It is cleared after each dispatch and whenever a
        /// frame is rejected.
        /// </summary>
        private List<byte> packet = new List<byte>();
        private FortWriteParamResult WriteParamResult_event;
        private DebugLineAddDelegate DebugLineAdd_event;
        private UserDataReadParamResultDelegate UserDataReadParamResult_event;

        /// <summary>
        /// DebugDataProcess compares packet[2] with this value to choose the branch that reports a
        /// state value.
        /// </summary>
        private const int DEBUG_STATE_SIZE = 22;

        /// <summary>
        /// Receive states: 0 looks for 0x7E; 1 expects the packet id; 2 expects the first length
        /// byte or a debug_id; 3 expects the low length byte; 4 follows a debug_id; 5 reads payload
        /// bytes and then the CRC byte.
        /// </summary>
        int rcvState = 0;
        int packetId;
        int debug_id;
        /// <summary>
        /// length1 holds the high length byte until the low byte arrives. length counts the payload
        /// bytes still to read before the CRC byte.
        /// </summary>
        int length1 = 0;
        int length = 0;

        UsbDevice usbDevice;
        UsbEndpointReader USBreader;
        UsbEndpointWriter USBwriter;

        private DateTime firstConnectionTime;
        private DateTime lastConnectionTime;
        #region Загрузка списков обозначений
        /// <summary>
        /// Line n-1 of each file is the name for id n. MsgIdToString and SigIdToString read these
        /// lists.
        /// </summary>
        List<string> msgid_list = new List<string>();
        List<string> sigid_list = new List<string>();

        public UsbUtils_Для_копипаста(UsbRegistry _usbRegistry, string _usbDeviceName)
        {

            // Both timestamps start at construction. CheckConnectionByTime therefore reports a
            // live connection until the timeout passes with no call to UpdateConnectionTime.
            firstConnectionTime = DateTime.Now;
            lastConnectionTime = DateTime.Now;

            // A missing or unreadable file is ignored and leaves its list empty. The lookups then
            // fall back to showing the decimal id.
            try
            {
                StreamReader реадер = new StreamReader(Path.Combine(Application.StartupPath.ToString(), "msgid.txt"));
                while (!реадер.EndOfStream)
                {
                    String строка = реадер.ReadLine();
                    msgid_list.Add(строка);
                }
                реадер.Close();
            }
            catch
            { }
            try
            {
                StreamReader реадер = new StreamReader(Path.Combine(Application.StartupPath.ToString(), "sigid.txt"));
                while (!реадер.EndOfStream)
                {
                    String строка = реадер.ReadLine();
                    sigid_list.Add(строка);
                }
                реадер.Close();
            }
            catch
            { }
        }
        #endregion
        #region Обновление таймаутов связи
        public void UpdateConnectionTime()
        {
            lastConnectionTime = DateTime.Now;
        }
        /// <summary>
        /// Returns false only when strictly more than timeout milliseconds have passed since the
        /// last update. For example, with timeout 3000 and the last update 3500 ms ago, it returns
        /// false; at exactly 3000 ms it still returns true.
        /// </summary>
        public bool CheckConnectionByTime(uint timeout)
        {
            if ((DateTime.Now - lastConnectionTime).TotalMilliseconds > timeout)
            {
                return false;
            }
            return true;
        }
        #endregion
        #region AT
        /// <summary>
        /// Отправить AT команду на GSM (если GSM активен)
        /// </summary>
        /// <param name="cmd"></param>
        public void SendAtCmd(string cmd)
        {
            // Builds a write header for id 261: 261/256 = 1, OR 0x40 and 0x80 gives 0xC1, and
            // 261%256 = 5, so the header is 0xC1 0x05. Each command character is cut to its low
            // byte, and a 0 byte ends the string.
            List<byte> data = new List<byte>();

            int id = 261;
            byte val = (byte)(id / 256);
            val = (byte)(val | 0x40 | 0x80);
            data.Add(val);
            data.Add((byte)(id % 256));

            foreach (var chr in cmd)
                data.Add((byte)chr);
            data.Add(0);
            SendUserCommand(data);
        }
        #endregion
        #region Сброс устройства

        public void Reset()
        {
            // Sleeps 500 ms between sending the request and detaching the handlers, so replies
            // that arrive in that window still reach OnRxEndPointData.
            RequestParam(271);
            System.Threading.Thread.Sleep(500);
            HalfDisconnect();
        }


        /// <summary>
        /// Для нажатия кнопки "Сброс-откл"
        /// </summary>
        public void HalfDisconnect()
        {
            // Only unsubscribes the receive and error handlers. The device is left open, and a
            // later SendUserCommand can still write to it.
            if (USBreader != null)
            {
                USBreader.DataReceived -= OnRxEndPointData;
            }
            UsbDevice.UsbErrorEvent -= OnUsbError;
        }
        #endregion


        /// <summary>
        /// Sends a write-flagged header followed by a single 0 value byte. For id 271: 271/256 = 1
        /// becomes 0xC1, and 271%256 = 15 becomes 0x0F, so the payload is C1 0F 00.
        /// </summary>
        void RequestParam(int id)
        {
            List<byte> data = new List<byte>();
            byte id_h = (byte)(id / 256);
            id_h = (byte)(id_h | 0x40 | 0x80);

            data.Add(id_h);
            data.Add((byte)(id % 256));
            data.Add(0);
            SendUserCommand(data);
        }

        public void GetButtonClick(int index)
        {
            // Нажата кнопка запроса значения параметра
            if (index == 270)
            {
                RequestParam(index);
                return;
            }
            else
            {
                List<byte> data = new List<byte>();
                int id = index;
                // Read headers carry no 0x80 flag. Ids below 64 fit in one byte. Larger ids take
                // two bytes, for example 300 gives 0x41 0x2C (1 OR 0x40, then 44). Ids must stay
                // below 16384, because the high part shares its byte with the 0x40 and 0x80 flags,
                // and UserDataProcess masks it back with 0x3F.
                if (id < 64)
                {
                    data.Add((byte)id);
                }
                else
                {
                    byte h = (byte)(id / 256);
                    h = (byte)(h | 0x40);
                    data.Add(h);
                    data.Add((byte)(id % 256));
                }
                SendUserCommand(data);
            }
        }

        public void SetButtonClick(int index, string val, string val_type)
        {
            // Нажата кнопка ввода нового значения параметра
            List<byte> data = new List<byte>();
            // Write headers set 0x80 on both the one-byte and the two-byte form, so a reply's
            // header tells UserDataProcess that it is an acknowledgement.
            int id = index;
            if (id < 64)
            {
                data.Add((byte)(id | 0x80));
            }
            else
            {
                byte h = (byte)(id / 256);
                h = (byte)(h | 0x40 | 0x80);
                data.Add(h);
                data.Add((byte)(id % 256));
            }
            var val_str = val;
            // For "s", each character is cut to its low byte and a 0 terminator follows.
            if (val_type == "s")
            {
                foreach (var chr in val_str)
                    data.Add((byte)chr);
                data.Add(0);
            }
            // "w" values are parsed as UInt16 and sent low byte first: "1000" gives E8 03. Text
            // that is not a number, or a value above 65535, makes Convert.ToUInt16 throw out of
            // this method. Any other val_type sends the header with no value.
            if (val_type == "w")
            {
                ushort len = 0;
                len = Convert.ToUInt16(val_str);
                data.Add((byte)(len % 256));
                data.Add((byte)(len / 256));
            }
            SendUserCommand(data);

        }

        /// <summary>
        /// Отправка комманды от клиента
        /// </summary>
        /// <param name="data">Байт-данные</param>
        public void SendUserCommand(List<byte> data)
        {

            // The frame is 0x7E, 0x01, length high, length low, the payload, and one CRC byte. The
            // length is the payload count plus 2. For example, a 5-byte payload gives length bytes
            // 00 07. CRC.Calculate runs over everything built so far, including the start byte,
            // before its result is appended.
            List<byte> list = new List<byte>();
            list.Add(0x7E);
            list.Add(0x01);
            list.Add((byte)((data.Count + 2) / 256));
            list.Add((byte)((data.Count + 2) % 256));
            for (int i = 0; i < data.Count; i++)
            {
                list.Add((byte)data[i]);
            }
            list.Add(CRC.Calculate(list));
            // The frame is built first and then dropped silently when there is no device or the
            // device is not open.
            if (usbDevice == null)
                return;
            if (!usbDevice.IsOpen)
                return;
            try
            {
                int writeLen;
                // The write waits up to 2000 ms. Any exception is reported through AddToLog rather
                // than passed to the caller.
                USBwriter.Write(list.ToArray(), 2000, out writeLen);
            }
            catch (Exception ex)
            {
                AddToLog("SendUserCommand error: " + ex.ToString());
            }
        }
        /// <summary>
        /// Id 0 gives "0". Id n gives line n-1 when the list has at least n lines, and the decimal
        /// id otherwise. A line reading "UNUSED" gets the id added, for example "UNUSED id = 5".
        /// </summary>
        private string MsgIdToString(int id)
        {
            if (id == 0)
            {
                return "0";
            }
            string str = id.ToString();

            if (msgid_list.Count >= id)
            {
                str = msgid_list[id - 1];
            }
            if (str == "UNUSED")
            {
                str += " id = " + id.ToString();
            }
            return str;
        }
        /// <summary>
        /// Same lookup as MsgIdToString, but over sigid_list.
        /// </summary>
        private string SigIdToString(int id)
        {
            if (id == 0)
            {
                return "0";
            }
            string str = id.ToString();

            if (sigid_list.Count >= id)
            {
                str = sigid_list[id - 1];
            }
            if (str == "UNUSED")
            {
                str += " id = " + id.ToString();
            }
            return str;
        }

        /// <summary>
        /// These wrappers skip a null delegate and swallow any exception thrown by a subscriber, so
        /// packet decoding carries on.
        /// </summary>
        private void fortWriteParamResult(int id, int result)
        {
            try
            {
                WriteParamResult_event?.Invoke(id, result);
            }
            catch { }
        }

        private void UserDataReadParamResult(int id, string str)
        {
            try
            {
                UserDataReadParamResult_event?.Invoke(id, str);
            }
            catch { }
        }

        private void DebugLineAdd(string task, string type, string msg, DateTime now, string msg_id, string sig_id)
        {
            try
            {
                DebugLineAdd_event?.Invoke(task, type, msg, now, msg_id, sig_id);
            }
            catch { }
        }
        private void OnRxEndPointData(object sender, EndpointDataEventArgs e)
        {

        }
        [Obsolete("Obsolete", false)]
        private void ProcessNextByte(byte buf)
        {
            // In state 0, any byte other than 0x7E matches none of the branches below and is
            // dropped. This keeps the parser scanning until it finds a start byte.
            if (buf == 0x7E && rcvState == 0)     // start byte found
            {
                rcvState = 1;     // found the start of packet
                packet.Add(buf); // add start byte to packet
                return;
            }
            if (rcvState == 1)      // second byte - ID
            {
                packetId = buf;
                packet.Add(buf); // add ID byte to packet
                rcvState = 2;
                return;
            }
            if (rcvState == 2)      // length1
            {
                // читаем последующие команды
                if (packetId == 1 || packetId == 4)
                {
                    length1 = buf;
                    packet.Add(buf); // add length byte to packet
                    rcvState = 3;
                    return;
                }
                else if (packetId == 2)  // debug_id
                {
                    debug_id = buf;
                    packet.Add(buf); // add debug_id byte to packet
                    rcvState = 4;
                    return;
                }
                else if (packetId == 3)
                {
                    length = 21;
                    packet.Add(buf);
                    rcvState = 5;
                    return;
                }
                else
                {   // invalid packet ID
                    packet.Clear();
                    rcvState = 0; // start finding again
                    return;
                }

            }
            // The branches run in this order and each one returns. While in state 5, payload bytes
            // are taken until length reaches 0, and the next byte is then treated as the CRC.
            if (length > 0 && rcvState == 5)     // length2
            {
                // add data and decrease length
                packet.Add(buf);// add data byte to packet
                length--;
                return;
            }
            // For packet id 3, the finished frame is 25 bytes: start byte, id, the byte read in
            // state 2, 21 data bytes, and the CRC byte.
            if (length == 0 && rcvState == 5)     // CRC check
            {
                packet.Add(buf);     // add data

                // process message
                if (packetId == 1)
                {
                    UserDataProcess(packet);
                }
                if (packetId == 4)
                {
                    SystemDataProcess(packet);
                }
                if (packetId == 2)
                {
                    DebugDataProcess(packet, DateTime.Now);
                }
                if (packetId == 3)
                {
                    DebugStateProcess(packet);
                }
                packet.Clear();
                rcvState = 0;     // wait for new packet again
                return;
            }
            if (rcvState == 3) // length1 processed
            {
                // The length on the wire counts 2 more than the payload, matching SendUserCommand.
                // For example, 00 07 means 5 payload bytes, and 00 02 means none, so the next byte
                // is the CRC. Values over 1024 or below 0 (such as 00 01, which gives -1) reset
                // the parser.
                length = length1 * 256 + buf - 2;
                if (length > 1024 || length < 0)
                {
                    AddToLog(string.Format("Error length recived - {0}", length.ToString()));
                    packet.Clear();
                    rcvState = 0; // start finding again
                    return;
                }
                packet.Add(buf); // добавляем младший байт длины пакета

                rcvState = 5;
                return;
            }
            if (rcvState == 4) // debug_id получен
            {
                // Debug_id 21 frames are four bytes long (0x7E, 0x02, 21, one byte) with no length
                // field. They are dispatched at once. DebugDataProcess recognises them by
                // packet[2] after its CRC check.
                if (debug_id == 21)
                {
                    length = 0;
                    packet.Add(buf); // добавляем байт состояния задачи к пакету - это вся длина пакета
                                     // process message
                    DebugDataProcess(packet, DateTime.Now);
                    packet.Clear();
                    rcvState = 0; // выходим в поиск следующего пакета
                    return;
                }
                else
                {
                    // For any other debug_id, this byte is the high length byte. Debug frames
                    // therefore lay out as 0x7E, 0x02, debug_id, length high, length low, data,
                    // CRC, which is the layout DebugDataProcess indexes.
                    length1 = buf;
                    packet.Add(buf); // add debug_id byte to packet
                    rcvState = 3; // переходим к пакету на чтение второго байта длины пакета
                    return;
                }

            }
        }

        /// <summary>
        /// Обработка ответов в ответ на запрос данных с устройства
        /// </summary>
        /// <param name="packet">Данные пакета</param>
        private void UserDataProcess(List<byte> packet)
        {
            if (!CRC.Check(packet))
            {
                AddToLog("UPacket CRC Error \r\n");
                return;
            }
            // Bytes 0 to 3 are the start byte, packet id and length, so the parameter header
            // begins at index 4. If 0x40 is set, the id is the low 6 bits times 256 plus the next
            // byte. For example, C1 05 gives id 261 with the write flag set.
            int ptr = 4;
            int id = 0;

            var h = packet[ptr];
            if ((h & 0x40) == 0x40)
            {
                id = (h & 0x3F) * 256 + packet[ptr + 1];
                ptr += 2;
            }
            else
            {
                id = (h & 0x3F);
                ptr++;
            }

            // A set 0x80 flag marks a write acknowledgement. The result is read backwards from the
            // end: Count-2 is the last payload byte, before the CRC. For ids 512 and up, it is
            // (byte at Count-3 AND 0x3F) * 256 plus the byte at Count-2. For example, ...02 10 CRC
            // gives 528. An index error on a short packet is swallowed.
            if ((h & 0x80) == 0x80)
            {
                ptr = packet.Count;
                try
                {
                    int result = packet[ptr - 2];
                    if (id >= 512)
                    {
                        result = (packet[ptr - 3] & 0x3F) * 256 + packet[ptr - 2];
                    }
                    fortWriteParamResult(id, result);

                }
                catch { }

            }
            else
            {
                // The default format "b" keeps only the last byte, as two hex digits. "s" reads
                // characters up to a 0 or 255 byte. "b2" joins the hex of every byte. "w" reads a
                // 16-bit value, low byte first. Ids 267 and 268 appear in both switches, and the
                // later one leaves them as "w".
                string format = "b";
                string str = "";
                int val = 0;
                // Counts the value bytes between the header and the trailing CRC byte.
                int len = packet.Count - ptr - 1;

                // расшифровка в формате строки
                switch (id)
                {
                    case 1:
                    case 113:
                    case 127:
                    case 135:
                    case 184:
                    case 262:
                    case 263:
                    case 288:
                        format = "s";
                        break;
                }
                if (id == 267 || id == 268)
                {
                    format = "b2";
                }
                // расшифровка числа в десят формате
                switch (id)
                {
                    case 108:
                    case 114:
                    case 115:
                    case 118:
                    case 121:
                    case 130:
                    case 132:
                    case 136:
                    case 140:
                    case 150:
                    case 163:
                    case 164:
                    case 165:
                    case 171:
                    case 172:
                    case 173:
                    case 174:
                    case 266:
                    case 267:
                    case 268:
                    case 270:
                    case 271:
                    case 531:
                    case 537:
                    case 539:
                        format = "w";
                        break;
                }

                for (int i = 0; i < len; i++)
                {
                    if (format == "s")
                    {
                        if (packet[ptr] == 0 || packet[ptr] == 255)
                            break;
                        str += ((char)packet[ptr]).ToString();
                    }
                    if (format == "b")
                        str = packet[ptr].ToString("X2");
                    if (format == "b2")
                        str += packet[ptr].ToString("X2");

                    // The first byte only seeds val. From the second byte on, 0x100 times the byte
                    // is added and str is rewritten. So E8 03 gives 232 + 768 = 1000, and a
                    // single-byte value leaves str empty.
                    if (format == "w")
                    {
                        if (i == 0)
                        {
                            val = packet[ptr];
                        }
                        else
                        {
                            val += 0x100 * packet[ptr];
                            str = val.ToString();
                        }
                    }
                    ptr++;
                }

                UserDataReadParamResult(id, str);
            }
        }
        private void DebugStateProcess(List<byte> packet)
        {
            CRC.Check(packet);
        }
        /// <summary>
        /// Reads the debug frame layout: packet[2] is the debug type, packet[3..4] is the length
        /// (payload plus 2), and packet[5] is the task code, which is mapped to a name and left
        /// empty if unknown. Type-specific data starts at index 6. The last payload byte sits at
        /// index DataLength+2 and the CRC at DataLength+3. Each recognised type produces one
        /// DebugLineAdd call.
        /// </summary>
        public void DebugDataProcess(List<byte> packet, DateTime time)
        {
            if (!CRC.Check(packet))
            {
                AddToLog("CRC Error \r\n");
                return;
            }
            string task_name = "";
            if (packet[2] == 21)
            {
                AddToLog("buffer overflow");
                return;
            }

            switch (packet[5])
            {
                case 1: task_name = "MASTER"; break;
                case 2: task_name = "GSM"; break;
                case 3: task_name = "GPS"; break;
                case 4: task_name = "IO"; break;
                case 5: task_name = "BB"; break;
                case 6: task_name = "Serial0"; break;
                case 7: task_name = "Serial1"; break;
                case 8: task_name = "Serial2"; break;
                case 9: task_name = "Serial3"; break;
                case 10: task_name = "USER"; break;
            }

            int DataLength = packet[3] * 256 + packet[4];

            // посылка текстовых данных
            if (packet[2] == 0x11)
            {
                // packet[6] is the length of a Windows-1251 type string at index 7. The text
                // follows it and runs to the end of the payload: DataLength - L - 4 bytes. For
                // example, with DataLength 12 and L 3, the type is bytes 7 to 9 and the text is
                // bytes 10 to 14. The guard returns when that count would be negative.
                int str_length = packet[6];
                if (str_length + 4 > DataLength)
                    return;
                string typ = Encoding.GetEncoding(1251).GetString(packet.ToArray(), 7, str_length);

                string str = Encoding.GetEncoding(1251).GetString(packet.ToArray(), 7 + str_length, DataLength - 7 - str_length + 3);
                // Line breaks are turned into spaces so that each report stays on a single debug
                // line.
                str = str.Replace("\r", " ");
                str = str.Replace("\n", " ");

                DebugLineAdd(task_name, typ, str, time, "", "");
            }

            // посылка сообщения
            if (packet[2] == 0x10)
            {
                // The message id is big-endian in bytes 6 and 7. The text fills the remaining
                // DataLength - 5 payload bytes, starting at index 8.
                int id = packet[6] * 256 + packet[7];
                string msgidstr = MsgIdToString(id);

                string str = Encoding.GetEncoding(1251).GetString(packet.ToArray(), 8, DataLength - 5);
                str = str.Replace("\r", " ");
                str = str.Replace("\n", " ");

                DebugLineAdd(task_name, msgidstr, str, time, msgidstr, "");
            }

            // посылка данных 
            if (packet[2] == 0x12)
            {
                // Same id and range as the text message above, but the bytes are shown as
                // space-separated lowercase hex.
                string msgidstr = MsgIdToString(packet[6] * 256 + packet[7]);
                string str = "";
                for (int i = 0; i < DataLength - 5; i++)
                {
                    str += packet[i + 8].ToString("x2") + " ";
                }
                DebugLineAdd(task_name, msgidstr, str, time, msgidstr, "");
            }

            // Посылки данных с указанием типа данных
            if (packet[2] == 0x13)
            {
                // Same type-string layout as 0x11, except the data after the type string is shown
                // as hex bytes.
                int str_length = packet[6];
                if (str_length + 7 > packet.Count)
                    return;
                string typ = Encoding.GetEncoding(1251).GetString(packet.ToArray(), 7, str_length);

                string str = "";
                for (int i = 0; i < DataLength - 7 - str_length + 3; i++)
                {
                    str += packet[i + 7 + str_length].ToString("x2") + " ";
                }

                DebugLineAdd(task_name, typ, str, time, "", "");
            }
            // посылка данных x1
            if (packet[2] == 0x14)
            {
                //debug_id_sig
                string task = "SIG_CMD";
                string str = "";
                // The signal id is little-endian in bytes 6 and 7, and its value is little-endian
                // in bytes 8 to 11. Other signals print that value most-significant byte first, so
                // stored bytes 01 02 03 04 print as "04030201". When DataLength exceeds 7, bytes
                // 12 to 15 are added in stored order.
                int sig_id = packet[6 + 1] * 256 + packet[6 + 0];

                string sigidstr = SigIdToString(sig_id);
                // Костыль. Но чтение по второй структуре не работает, а первая структура надежная
                if ((sig_id == 0x13) || (sig_id == 0x14)) // DATA_12 или DATA_24
                    str = SigIdToString((packet[6 + 5] * 256 * 256 * 256 + packet[6 + 4] * 256 * 256 + packet[6 + 3] * 256 + packet[6 + 2]));
                else
                    str = packet[6 + 5].ToString("x2") + packet[6 + 4].ToString("x2") + packet[6 + 3].ToString("x2") + packet[6 + 2].ToString("x2");

                if (DataLength > 7)
                {
                    str = str + " : " + packet[6 + 6].ToString("x2") + packet[6 + 7].ToString("x2") + packet[6 + 8].ToString("x2") + packet[6 + 9].ToString("x2");
                }

                DebugLineAdd(task_name, task, sigidstr + " : " + str, time, "", sigidstr);
            }
            //посылка состояния
            if (packet[2] == DEBUG_STATE_SIZE)
            {
                string msgidstr = MsgIdToString(packet[6] * 256 + packet[7]);
                string str = "";
                // The value bytes start at index 8. One-, two- and four-byte values are read
                // unsigned, low byte first; for example, 34 12 gives 4660. Any other size is shown
                // as hex.
                if (DataLength - 5 == 1)
                {
                    str = str + packet[8].ToString();
                }
                else if (DataLength - 5 == 2)
                {
                    str = str + (packet[8] + packet[9] * 256).ToString();
                }
                else if (DataLength - 5 == 4)
                {
                    str = str + (packet[8] + packet[9] * 256 + packet[10] * 256 * 256 + packet[11] * 256 * 256 * 256).ToString();
                }
                else
                {
                    for (int i = 0; i < DataLength - 5; i++)
                    {
                        str += packet[i + 8].ToString("x2") + " ";
                    }
                }
                DebugLineAdd(task_name, msgidstr, str, time, msgidstr, "");
            }
            if (packet[2] == 0x17)
            {
                //SENDING_DATA_BY_INDEX
                //debug_send_index
                int str_length = packet[6];
                if (str_length + 7 > packet.Count)
                    return;
                string typ = Encoding.GetEncoding(1251).GetString(packet.ToArray(), 7, str_length);

                string str = "";
                uint sig;
                // Value bytes start right after the type string, at index L+7, and number
                // DataLength - L - 4. For example, with L 2 and DataLength 8, bytes 9 and 10
                // holding 34 12 give 4660. A count of 0 shows "0". Sizes other than 0, 1, 2 or 4
                // fall back to a hex dump of DataLength - 5 bytes from index 8.
                int sig_byte_count = DataLength - 7 - str_length + 3;

                int res_str_started = str_length + 4 + 3;

                if (sig_byte_count == 0)
                {
                    str = "0";
                }
                else if (sig_byte_count == 1)
                {
                    sig = Convert.ToUInt32(packet[res_str_started + 0]);
                    str = str + sig.ToString();
                }
                else if (sig_byte_count == 2)
                {
                    sig = Convert.ToUInt32(packet[res_str_started + 0]) + Convert.ToUInt32(packet[res_str_started + 1]) * 256;
                    str = str + sig.ToString();
                }
                else if (sig_byte_count == 4)
                {
                    sig = Convert.ToUInt32(packet[res_str_started + 0]) +
                        Convert.ToUInt32(packet[res_str_started + 1]) * 256 +
                        Convert.ToUInt32(packet[res_str_started + 2]) * 256 * 256 +
                        Convert.ToUInt32(packet[res_str_started + 3]) * 256 * 256 * 256;
                    str = str + sig.ToString();
                }
                else
                {
                    for (int i = 0; i < DataLength - 5; i++)
                    {
                        str += packet[i + 8].ToString("x2") + " ";
                    }
                }

                DebugLineAdd(task_name, typ, str, time, "", "");


            }

            if (packet[2] == 0x18)
            {
                //SENDING_S16_BY_INDEX
                //debug_send_s16_index
                int str_length = packet[6];
                if (str_length + 7 > packet.Count)
                    return;
                string typ = Encoding.GetEncoding(1251).GetString(packet.ToArray(), 7, str_length);

                string str = "";
                Int32 sig;
                int sig_byte_count = DataLength - 7 - str_length + 3;

                int res_str_started = str_length + 4 + 3;

                // Signed form of 0x17. One byte still reads as 0 to 255. Two and four bytes go
                // through BitConverter, which uses the machine's byte order. Other sizes leave str
                // empty.
                if (sig_byte_count == 0)
                {
                    str = "0";
                }
                else if (sig_byte_count == 1)
                {
                    sig = packet[res_str_started + 0];
                    str = str + sig.ToString();
                }
                else if (sig_byte_count == 2)
                {
                    sig = BitConverter.ToInt16(packet.ToArray(), res_str_started);
                    str = str + sig.ToString();
                }
                else if (sig_byte_count == 4)
                {
                    sig = BitConverter.ToInt32(packet.ToArray(), res_str_started);
                    str = str + sig.ToString();
                }

                DebugLineAdd(task_name, typ, str, time, "", "");
            }

            if (packet[2] == 0x19)
            {
                //SENDING_S16_BY_INDEX
                int str_length = packet[6];
                if (str_length + 7 > packet.Count)
                    return;
                string typ = Encoding.GetEncoding(1251).GetString(packet.ToArray(), 7, str_length);

                string str = "";
                int sig_byte_count = DataLength - 7 - str_length + 3;

                int res_str_started = str_length + 4 + 3;
                // Decodes an array of 16-bit signed values, each followed by a comma. For example,
                // FF FF 02 00 gives "-1,2,".
                for (int i = res_str_started; i < (res_str_started + sig_byte_count); i += 2)
                {
                    Int16 sig = BitConverter.ToInt16(packet.ToArray(), i);
                    str = str + sig.ToString() + ",";
                }
                DebugLineAdd(task_name, typ, str, time, "", "");
            }

            if (packet[2] == 0x1A)
            {
                //SENDING_S32_BY_INDEX
                int str_length = packet[6];
                if (str_length + 7 > packet.Count)
                    return;
                string typ = Encoding.GetEncoding(1251).GetString(packet.ToArray(), 7, str_length);

                string str = "";
                int sig_byte_count = DataLength - 7 - str_length + 3;

                int res_str_started = str_length + 4 + 3;
                // Same as 0x19, but with 4-byte signed values, stepping 4 bytes at a time.
                for (int i = res_str_started; i < (res_str_started + sig_byte_count); i += 4)
                {
                    Int32 sig = BitConverter.ToInt32(packet.ToArray(), i);
                    str = str + sig.ToString() + ",";
                }

                DebugLineAdd(task_name, typ, str, time, "", "");
            }
        }
        protected void SystemDataProcess(List<byte> packet)
        {
            // A frame that fails the CRC is shown in full as hex on a debug line and is also
            // logged.
            if (!CRC.Check(packet))
            {
                string str = "";
                for (int i = 0; i < packet.Count; i++)
                {
                    str += packet[i].ToString("x2") + " ";
                }
                DebugLineAdd("", "UPacket CRC Error", str, DateTime.Now, "", "");
                AddToLog("UPacket CRC Error \r\n");
                return;
            }
            try
            {
                // The id is big-endian in bytes 6 and 7. Each check also requires packet[6] +
                // packet[5] to be 0, which for byte values means both bytes are 0. Only id 8
                // triggers a call, to SendCMD_SET_SPK. Index errors on short packets are
                // swallowed.
                int id = packet[6] * 256 + packet[7];
                if (id == 0x08 && packet[6] + packet[5] == 0)
                {
                    SendCMD_SET_SPK();
                }


                if (id == 0x09 && packet[6] + packet[5] == 0)
                {

                }
                if (id == 0x0A && packet[6] + packet[5] == 0)
                {
                    new NotImplementedException();
                }
                if (id == 0x0B && packet[6] + packet[5] == 0)
                {
                    new NotImplementedException();
                }
            }
            catch (Exception)
            { }
        }
        private void SendCMD_SET_SPK()
        {
            new NotImplementedException();
        }
        private void SendCMD_GET_SPK()
        {
            new NotImplementedException();
        }
        private void OnUsbError(object sender, UsbError e)
        {
        }

        private void AddToLog(string msg)
        {
        }
    }


}
