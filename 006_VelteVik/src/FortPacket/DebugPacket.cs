/*
 * Decodes one device debug packet into display strings. The constructor reads a type id from byte
 * 2 and a task id from byte 5. For most types it then reads either a comment length from byte 6 or
 * a message id from bytes 6-7. It switches on the type to fill Comment, Message, MsgId, SigId and
 * Bin, and most payloads stop one byte short of the packet's end. Text is decoded with code page
 * 1251, numbers with ByteConverter helpers, and signal or command ids are named by SigIdToString
 * through the positional sigIdList table. All state is set once in the constructor and is only
 * read afterwards.
 */
using FM.Digy;
using ObvaTro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelteVik.FortPacket
{
    public class DebugPacket : BasePacket
    {
        /// <summary>
        /// Names indexed by id minus one: SigIdToString maps id 1 to the first entry, so an entry's
        /// position is its id. Inserting or removing an entry shifts the name of every later id.
        /// "UNUSED" entries still take up positions and are shown with their number appended.
        /// </summary>
        static readonly List<string> sigIdList = new List<string>()
        {
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "CMD_SET_DEBUG",
            "CMD_SET_TIMER",
            "CMD_STOP_TIMER",
            "SIG_CMD_OK",
            "SIG_CMD_FAILED",
            "SIG_DEVICE_START",
            "SIG_TIMER",
            "SIG_CHANGE_STATE",
            "SIG_TIMER1SEC",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "CMD_GPS_ON",
            "CMD_GPS_OFF",
            "CMD_SET_GPS_PERIOD",
            "CMD_SET_GPS_DIST" ,
            "CMD_SET_GPS_ANGLE",
            "CMD_GET_COORDS",
            "CMD_SET_ACC_CRASH_LIMIT",
            "CMD_SET_DATA_LIMIT",
            "CMD_DEL_DATA",
            "SIG_GPS_STATUS",
            "SIG_COORDS_TIME",
            "SIG_MOVE_START",
            "SIG_MOVE_END",
            "SIG_CRASH",
            "SIG_REACH_DATA_LIMIT",
            "SIG_COORDS_ANGLE",
            "SIG_COORDS_DIST",
            "CMD_GPS_TEST",
            "CMD_ACC_TEST",
            "SIG_GPS_TEST",
            "SIG_ACC_TEST",
            "CMD_SET_ZONE",
            "SIG_ZONE_ALARM",
            "CMD_ACC_ON",
            "CMD_ACC_OFF",
            "CMD_GET_ACC_PROFILE",
            "SIG_ACC_PROFILE",
            "CMD_GET_GPS_PROFILE",
            "SIG_GPS_PROFILE",
            "CMD_SET_GPS_MIN_ELEVATION",
            "CMD_SET_ACC_MOVE_LIMIT",
            "CMD_GPS_USB_TRANSIT",
            "CMD_GPS_USB_TRANSIT_OFF",
            "CMD_SET_ACC_CRASH_RECORD_TIME",
            "CMD_SET_ACC_CRASH_RECORD_RESOLUTION",
            "CMD_SET_ACC_CRASH_PRE_RECORD_TIME",
            "CMD_SET_ACC_CRASH_PRE_RECORD_RESOLUTION",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "CMD_GSM_ON",
            "CMD_GSM_OFF",
            "CMD_INIT_GSM_MODEM",
            "CMD_INIT_GPRS",
            "CMD_BREAK_GPRS",
            "CMD_INIT_TCP",
            "CMD_BREAK_TCP",
            "CMD_SEND_DATA",
            "CMD_SEND_USSD",
            "CMD_SEND_SMS",
            "CMD_DIAL_PHONE",
            "CMD_BREAK_CALL ",
            "CMD_ANSWER_CALL",
            "CMD_BREAK_SEND_DATA",
            "CMD_GET_GSM_REG",
            "CMD_DEL_SMS",
            "CMD_READ_SMS",
            "CMD_READ_ALL_SMS",
            "CMD_SEND_EMAIL",
            "SIG_GSM_STATUS",
            "SIG_USSD_ANSWER",
            "SIG_RECV_DATA",
            "SIG_RECV_SMS",
            "SIG_GSM_REG",
            "SIG_GSM_ROAMING",
            "SIG_GSM_LOST",
            "SIG_INCOMING_CALL",
            "SIG_GSM_REG_DENIED ",
            "SIG_SIM_SMS",
            "SIG_VOICE_CONNECT",
            "SIG_VOICE_CONNECT_FAIL",
            "CMD_SEND_ECALL",
            "SIG_NEW_SMS",
            "CMD_SEND_AT_CMD",
            "CMD_SEND_V3",
            "CMD_GSM_SLEEP",
            "CMD_GSM_WAKEUP",
            "SIG_GSM_TEST",
            "CMD_SEND_SELFTEST_RESULT",
            "CMD_SEND_DTMF",
            "CMD_GSM_TEST",
            "CMD_SEND_ERRORS",
            "CMD_SEND_ACC_PROFILE",
            "CMD_SEND_GPS_PROFILE",
            "CMD_SEND_MSD_SMS",
            "SIG_ECALL_REQ",
            "SIG_MSD_REQ",
            "SIG_TEST_MODE_REQ",
            "SIG_START_TEST_REQ",
            "SIG_GET_ERRORS_REQ",
            "SIG_CONFIG_RESET_REQ",
            "SIG_RESTART_REQ",
            "CMD_SET_TIME",
            "CMD_GET_TIME",
            "SIG_DATA_UNS_RESPONSE",
            "SIG_RING",
            "CMD_GSM_REG_ON",
            "CMD_GSM_REG_OFF",
            "SIG_VOICE_CONNECT_CLOSED",
            "CMD_END_ECALL",
            "SIG_GSM_IMEI",
            "CMD_GET_MCC",
            "CMD_GET_COPS",
            "SIG_CONN_CLOSED",
            "CMD_SEND_USER_PACKET",
            "CMD_SET_OUTPUT",
            "CMD_SPEAKER_ON",
            "CMD_SPEAKER_OFF",
            "SIG_RECV_USER_PACKET",
            "SIG_INPUT_PIN_ACTIVE",
            "SIG_EXT_PWR_ALARM",
            "SIG_BAT_PWR_ALARM",
            "SIG_INPUT_PIN_INACTIVE",
            "SIG_ERA_PIN_ACTIVE",
            "SIG_ERA_PIN_INACTIVE",
            "SIG_ADD_PIN_ACTIVE",
            "SIG_ADD_PIN_INACTIVE",
            "SIG_IGN_PIN_ACTIVE",
            "SIG_IGN_PIN_INACTIVE",
            "SIG_EXT_PWR_ON",
            "SIG_EXT_PWR_OFF",
            "CMD_BAT_TEST",
            "SIG_BAT_TEST",
            "CMD_RTC_TEST",
            "SIG_RTC_TEST",
            "CMD_AUDIO_TEST",
            "SIG_AUDIO_TEST",
            "CMD_IGN_TEST",
            "SIG_IGN_TEST",
            "CMD_MIC_TEST",
            "SIG_MIC_TEST",
            "CMD_ERA_TEST",
            "SIG_ERA_TEST",
            "CMD_LED_TEST",
            "SIG_LED_TEST",
            "UNUSED",
            "CMD_WRITE_DATA_BB",
            "CMD_READ_DATA_BB",
            "CMD_ERASE_DATA_BB",
            "CMD_FORMAT_BB",
            "CMD_GET_BB_STATE",
            "SIG_BB_IS_WORK",
            "SIG_BB_INIT",
            "SIG_BB_INIT_FAILED",
            "CMD_WRITE_DATA_ERAM",
            "CMD_READ_DATA_ERAM",
            "CMD_ERASE_DATA_ERAM",
            "CMD_FORMAT_ERAM",
            "CMD_GET_ERAM_STATE",
            "SIG_ERAM_IS_WORK",
            "SIG_ERAM_INIT",
            "SIG_ERAM_INIT_FAILED",
            "SIG_ERA_CALL",
            "SIG_SELFTEST_DONE",
            "SIG_RECV_PARAMS,",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "UNUSED",
            "CMD_READ_TRACKRECORD",
            "CMD_ALLOCATE_TRACKRECORD",
            "CMD_WRITE_TRACKRECORD",
            "CMD_WRITE_NEW_TRACKRECORD",
            "CMD_FORMAT_TRACKRECORD",
            "CMD_GETNUM_TRACKRECORD",
            "SIG_TRACK_IS_WORK",
            "SIG_TRACK_INIT",
            "SIG_TRACK_INIT_FAILED",
            "CMD_READ_ACCPROF",
            "CMD_ALLOCATE_ACCPROF",
            "CMD_WRITE_ACCPROF",
            "CMD_WRITE_NEW_ACCPROF",
            "CMD_FORMAT_ACCPROF",
            "CMD_GETNUM_ACCPROF",
            "SIG_ACCPROF_IS_WORK",
            "SIG_ACCPROF_INIT",
            "SIG_ACCPROF_INIT_FAILED",
            "CMD_FORMAT_FWARE",
            "CMD_WRITE_FWARE",
            "CMD_READ_FWARE",
            "CMD_CONT_READ_DATA_BB",
            "CMD_GET_CSQ",
            "SIG_GSM_CSQ",
            "CMD_DTMF_DETECT_ON",
            "CMD_DTMF_DETECT_OFF",
            "SIG_GSM_DTMF",
            "SIG_RECV_USSD",
            "CMD_FORMAT_FLASH",
            "CMD_WIFI_ON",
            "CMD_WIFI_OFF",
            "CMD_WIFI_SEND_DATA",
            "SIG_WIFI_RECV_DATA",
            "CMD_WIFI_REG",
            "SIG_WIFI_REG",
            "SIG_WIFI_LOST",
            "CMD_WIFI_GET_RSSI",
            "CMD_WIFI_BREAK_CONN",
            "SIG_WIFI_RSSI",
            "CMD_WIFI_DISCONN",
            "CMD_WIFI_SCAN",
            "CMD_GSM_MON",
            "CMD_GET_SOCKET_BYTES",
            "SIG_ECALL_DIAL",
            "SIG_ECALL_SEND_MSD",
            "SIG_ECALL_VOICE",
            "SIG_ACCEL_DATA_REQ",
            "SIG_TRACK_DATA_REQ",
            "CMD_SET_SPK_LEVEL",
            "CMD_GET_SPK_LEVEL",
            "CMD_SET_MIC_LEVEL",
            "CMD_GET_MIC_LEVEL",
        };
        /// <summary>
        /// Read-only views of what the constructor decoded. For a rejected packet or a type without
        /// a case they keep their initial values: empty strings, a zero-length Bin and default enum
        /// values.
        /// </summary>
        public DebugTaskId TaskId
        {
            get { return this.taskId; }
        }
        public DebugTypeId DebugMsgTypeId
        {
            get { return this.debugTypeId; }
        }

        public DebugMsgId MsgId
        {
            get { return this.msgId; }
        }

        public string SigId
        {
            get { return this.sigId; }
        }

        public string Comment
        {
            get { return this.comment; }
        }

        public string Message
        {
            get { return this.message; }
        }

        public byte[] Bin
        {
            get { return this.bin; }
        }

        /// <summary>
        /// Byte-2 value that, in a packet of exactly three bytes, makes the constructor return
        /// before any size or type check.
        /// </summary>
        const int rejectId = 21;

        /// <summary>
        /// Code page 1251 decoder used for every comment and text message in this packet; it is a
        /// single-byte code page, so each byte becomes one character.
        /// </summary>
        System.Text.Encoding encoder1251 = Encoding.GetEncoding(1251);

        string sigId = string.Empty;
        string comment = string.Empty;
        string message = string.Empty;
        /// <summary>
        /// Raw payload for ID_BIN and TEXT_BIN. Only ever assigned arrays, so Bin is a zero-length
        /// array rather than null for other types.
        /// </summary>
        byte[] bin = new byte[0];

        DebugTypeId debugTypeId;
        DebugTaskId taskId;
        DebugMsgId msgId;
        public DebugPacket(UsbFortPacket usbFortPacket) : base(usbFortPacket)
        {
            // Tested before the length check because a three-byte packet would otherwise fail the
            // six-byte minimum and throw. Returning here leaves every decoded field at its initial
            // value.
            if (usbFortPacket.packet.Count == 3 && usbFortPacket.packet[2] == rejectId)
            {
                return;
            }
            // Short or non-DEBUG packets end construction with an exception that reaches whoever
            // builds the DebugPacket.
            if (usbFortPacket.packet == null || usbFortPacket.packet.Count < 6)
            {
                throw new Exception("Small DebugPacket Data");
            }

            if (usbFortPacket.PacketType != UsbFortPacketTypes.DEBUG)
            {
                throw new Exception("Not A DebugPacket Data");
            }

            // Copied to an array so the offsets below can be passed straight to the encoding,
            // Buffer and BitConverter calls.
            byte[] data = usbFortPacket.packet.ToArray();

            this.debugTypeId = (DebugTypeId)data[2];
            this.taskId = (DebugTaskId)data[5];
            
            // For TEXT_* layouts byte 6 is the comment length. The comment fills bytes 7 to
            // 6+length, and the value follows it.
            int commentLenght = data[6];

            // For ID_* layouts bytes 6-7 hold a message id instead. With 7 bytes or fewer there is
            // no second byte, so 0 is used. Both readings are taken up front, and each case uses
            // the one its layout needs.
            int _msgId = data.Length <= 7 ? 0 : ByteConverter.getUshortFromBI(data, 6);

            // Each case follows its own byte layout. A type value without a case leaves all
            // decoded fields at their initial values.
            switch (this.debugTypeId)
            {
                case DebugTypeId.ID_TEXT:
                    this.msgId = (DebugMsgId)_msgId;
                    // Text runs from byte 8 to the second-to-last byte. Example: a 12-byte packet
                    // gives 12-8-1 = 3 characters, from bytes 8..10.
                    this.message = encoder1251.GetString(data, 8, data.Length - 8 - 1);
                    break;
                case DebugTypeId.TEXT_TEXT:
                    // Example: comment length 4 in a 20-byte packet gives the comment from bytes
                    // 7..10 and the message from byte 11 for 20-7-4-1 = 8 bytes. Line breaks then
                    // become spaces so the message stays on one line.
                    this.comment = encoder1251.GetString(data, 7, commentLenght);
                    this.message = encoder1251.GetString(data, 7 + commentLenght, data.Length - 7 - commentLenght - 1);
                    this.message = message.Replace('\r', ' ').Replace('\n', ' ');
                    break;
                case DebugTypeId.ID_BIN:
                    this.msgId = (DebugMsgId)_msgId;

                    // Bytes 8 to Length-2 are kept in Bin and also shown as hex pairs separated by
                    // spaces, e.g. {0x0A, 0xFF} gives "0A FF".
                    bin = new byte[data.Length - 8 - 1];
                    Buffer.BlockCopy(data, 8, bin, 0, data.Length - 8 - 1);
                    this.message = BitConverter.ToString(bin, 0, bin.Length).Replace("-", " ");
                    break;
                case DebugTypeId.TEXT_BIN:
                    this.comment = encoder1251.GetString(data, 7, commentLenght);

                    // Same as ID_BIN, except the payload starts after the comment at
                    // 7+commentLenght.
                    bin = new byte[data.Length - 7 - commentLenght - 1];
                    Buffer.BlockCopy(data, 7 + commentLenght, bin, 0, data.Length - 7 - commentLenght - 1);
                    this.message = BitConverter.ToString(bin, 0, bin.Length).Replace("-", " ");
                    break;
                case DebugTypeId.SIG_CMD:
                    this.comment = "SIG_CMD";
                    // The signal or command id is read from bytes 6-7 with getUshortFromLI and
                    // named through SigIdToString.
                    int _id = ByteConverter.getUshortFromLI(data, 6);
                    this.sigId = SigIdToString(_id);
                    // Ids 19 and 20 name SIG_CMD_OK and SIG_CMD_FAILED in sigIdList; for these,
                    // bytes 8-9 hold a second id whose name becomes the message.
                    if (_id == 19 || _id == 20)
                    {
                        this.message = SigIdToString(ByteConverter.getUshortFromLI(data, 8));
                    }
                    else if (data.Length > 11)
                    {
                        // For other ids, bytes 8-11 are shown as hex with the highest index first:
                        // bytes 01 02 03 04 give "04030201". The Length > 11 test guarantees that
                        // index 11 exists.
                        this.message = data[11].ToString("x2") + data[10].ToString("x2") + data[9].ToString("x2") + data[8].ToString("x2");
                    }
                    // With at least 16 bytes, bytes 12-15 are appended after " : " in forward
                    // order. This applies to every id, including 19 and 20.
                    if (data.Length > 15)
                    {
                        message += " : " + data[12].ToString("x2") + data[13].ToString("x2") + data[14].ToString("x2") + data[15].ToString("x2");
                    }
                    break;
                case DebugTypeId.ID_UINT:
                    this.msgId = (DebugMsgId)_msgId;
                    // The value spans bytes 8 to Length-2, so its size is Length-9. Example: a
                    // 13-byte packet gives 4 bytes, read as a uint. Sizes other than 1, 2 or 4 are
                    // shown as hex.
                    switch (data.Length - 9)
                    {
                        case 1:
                            this.message = data[8].ToString();
                            break;
                        case 2:
                            this.message = ByteConverter.getUshortFromLI(data, 8).ToString();
                            break;
                        case 4:
                            this.message = ByteConverter.getUintFromLI(data, 8).ToString();
                            break;
                        default:
                            this.message = ByteConverter.GetHexString(data, 8, data.Length - 9);
                            break;
                    }
                    break;
                case DebugTypeId.TEXT_UINT:
                    this.comment = encoder1251.GetString(data, 7, commentLenght);

                    // The value starts right after the comment at 7+commentLenght and runs to
                    // Length-2, so its size reduces to Length-8-commentLenght. Example:
                    // commentLenght 5 in a 17-byte packet gives start 12 and size 4, read as a
                    // uint from bytes 12..15. Size 0 is shown as "0".
                    int d_lengh = data.Length - 11 - commentLenght + 3;
                    int d_start = commentLenght + 4 + 3;

                    switch (d_lengh)
                    {
                        case 0:
                            this.message = "0";
                            break;
                        case 1:
                            this.message = data[d_start].ToString();
                            break;
                        case 2:
                            this.message = ByteConverter.getUshortFromLI(data, d_start).ToString();
                            break;
                        case 4:
                            this.message = ByteConverter.getUintFromLI(data, d_start).ToString();
                            break;
                        case 8:
                            this.message = ByteConverter.getUlongFromLI(data, d_start).ToString();
                            break;
                        default:
                            this.message = ByteConverter.GetHexString(data, d_start, d_lengh);
                            break;
                    }
                    break;
                case DebugTypeId.TEXT_INT:
                    this.comment = encoder1251.GetString(data, 7, commentLenght);

                    // Same start and size as TEXT_UINT, read as signed for 2 and 4 bytes. A single
                    // byte is printed as its byte value, 0 to 255.
                    int tg_length = data.Length - 11 - commentLenght + 3;
                    int tg_start = commentLenght + 4 + 3;

                    switch (tg_length)
                    {
                        case 1:
                            this.message = data[tg_start].ToString();
                            break;
                        case 2:
                            this.message = ByteConverter.getShortFromLI(data, tg_start).ToString();
                            break;
                        case 4:
                            this.message = ByteConverter.getIntFromLI(data, tg_start).ToString();
                            break;
                        default:
                            this.message = ByteConverter.GetHexString(data, tg_start, tg_length);
                            break;
                    }
                    break;
                case DebugTypeId.TEXT_INT16_ARR:
                    // Only the comment is decoded for the two integer-array types, so Message
                    // stays empty.
                    this.comment = encoder1251.GetString(data, 7, commentLenght);
                    break;
                case DebugTypeId.TEXT_INT32_ARR:
                    this.comment = encoder1251.GetString(data, 7, commentLenght);
                    break;
                case DebugTypeId.ID_CHART_INT16_ARR:
                    StringBuilder sbbb1 = new StringBuilder();
                    // Bytes 8 to Length-2 are listed as lowercase hex pairs, each followed by a
                    // space. A fixed comment is set because this case decodes no message id.
                    for (int i = 0; i < data.Length - 5 - 4; i++)
                    {
                        sbbb1.Append(data[i + 8].ToString("x2") + " ");
                    }
                    this.message = sbbb1.ToString();
                    this.comment = "Unknown chart";
                    break;
                case DebugTypeId.TEXT_FLOAT:
                    this.comment = encoder1251.GetString(data, 7, commentLenght);

                    Int32 td_length = data.Length - 11 - commentLenght + 3;
                    int td_start = commentLenght + 4 + 3;
                    // Decoded as a float only when exactly 4 value bytes follow the comment; any
                    // other size falls back to hex.
                    if (td_length == sizeof(float))
                    {
                        this.message = ByteConverter.getFloatFromLI(data, td_start).ToString();
                    }
                    else
                    {
                        this.message = ByteConverter.GetHexString(data, td_start, td_length);
                    }
                    break;
                case DebugTypeId.TEXT_DOUBLE:
                    this.comment = encoder1251.GetString(data, 7, commentLenght);

                    Int32 _data_length = data.Length - 11 - commentLenght + 3;
                    int _data_start = commentLenght + 4 + 3;
                    // Decoded as a double only when exactly 8 value bytes follow the comment;
                    // otherwise shown as hex.
                    if (_data_length == sizeof(double))
                    {
                        this.message = ByteConverter.getDoubleFromLI(data, _data_start).ToString();
                    }
                    else
                    {
                        this.message = ByteConverter.GetHexString(data, _data_start, _data_length);
                    }
                    break;
                case DebugTypeId.ID_INT:
                    this.msgId = (DebugMsgId)_msgId;

                    // Value from byte 8 to Length-2. Sizes 2 and 4 are read as signed, size 1 as
                    // its byte value, and other sizes as hex.
                    Int32 i_lenght = data.Length - 9;
                    switch (i_lenght)
                    {
                        case 1:
                            this.message = data[8].ToString();
                            break;
                        case 2:
                            this.message = ByteConverter.getShortFromLI(data, 8).ToString();
                            break;
                        case 4:
                            this.message = ByteConverter.getIntFromLI(data, 8).ToString();
                            break;
                        default:
                            this.message = ByteConverter.GetHexString(data, 8, i_lenght);
                            break;
                    }
                    break;
                case DebugTypeId.ID_FLOAT:
                    this.msgId = (DebugMsgId)_msgId;
                    Int32 f_lenght = data.Length - 9;
                    // Needs exactly 4 bytes after byte 8, i.e. a 13-byte packet; any other size is
                    // shown as hex.
                    if (f_lenght == sizeof(float))
                    {
                        this.message = ByteConverter.getFloatFromLI(data, 8).ToString();
                    }
                    else
                    {
                        this.message = ByteConverter.GetHexString(data, 8, f_lenght);
                    }
                    break;
                case DebugTypeId.ID_DOUBLE:
                    this.msgId = (DebugMsgId)_msgId;
                    Int32 dd_lenght = data.Length - 9;
                    // Needs exactly 8 bytes after byte 8, i.e. a 17-byte packet; any other size is
                    // shown as hex.
                    if (dd_lenght == sizeof(double))
                    {
                        this.message = ByteConverter.getDoubleFromLI(data, 8).ToString();
                    }
                    else
                    {
                        this.message = ByteConverter.GetHexString(data, 8, dd_lenght);
                    }
                    break;
                case DebugTypeId.TEXT_FLOAT_ARR:
                    this.comment = encoder1251.GetString(data, 7, commentLenght);
                    // Length-8-commentLenght is the byte count from the end of the comment to
                    // Length-2, and it must be a multiple of 4. Example: commentLenght 3 in a
                    // 19-byte packet gives 8 bytes, so floats are read at 10 and 14 and the loop
                    // stops at 18. On a mismatch the comment is replaced and Message stays empty.
                    if ((data.Length - 8 - commentLenght) % 4 != 0)
                    {
                        this.comment = "Wrong packet lenght";
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        for (int i = 7 + commentLenght; i < data.Length - 1; i += 4)
                        {
                            sb.Append(ByteConverter.getFloatFromLI(data, i).ToString() + ";");
                        }
                        this.message = sb.ToString();
                    }
                    break;
                case DebugTypeId.TEXT_DOUBLE_ARR:
                    this.comment = encoder1251.GetString(data, 7, commentLenght);
                    // Same walk as TEXT_FLOAT_ARR with 8-byte doubles. Each value is followed by
                    // ';'.
                    if ((data.Length - 8 - commentLenght) % 8 != 0)
                    {
                        this.comment = "Wrong packet lenght";
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        for (int i = 7 + commentLenght; i < data.Length - 1; i += 8)
                        {
                            sb.Append(ByteConverter.getDoubleFromLI(data, i).ToString() + ";");
                        }
                        this.message = sb.ToString();
                    }
                    break;
                case DebugTypeId.ID_FLOAT_ARR:
                    this.msgId = (DebugMsgId)_msgId;
                    // The Length-9 bytes from byte 8 must split into whole 4-byte floats. Each
                    // float is written followed by ';', e.g. a 17-byte packet yields two values.
                    if ((data.Length - 9) % 4 != 0)
                    {
                        this.comment = "Wrong packet lenght";
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        for (int i = 8; i < data.Length - 1; i += 4)
                        {
                            sb.Append(ByteConverter.getFloatFromLI(data, i).ToString() + ";");
                        }
                        this.message = sb.ToString();
                    }
                    break;
                case DebugTypeId.ID_DOUBLE_ARR:
                    // Same check as ID_FLOAT_ARR with 8-byte doubles; a 25-byte packet yields two
                    // values.
                    if ((data.Length - 9) % 8 != 0)
                    {
                        this.comment = "Wrong packet lenght";
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        for (int i = 8; i < data.Length - 1; i += 8)
                        {
                            sb.Append(ByteConverter.getDoubleFromLI(data, i).ToString() + ";");
                        }
                        this.message = sb.ToString();
                    }
                    break;

            }
        }

        /// <summary>
        /// Turns an id into a sigIdList name. 0 gives "0", ids from 1 to the list length use the
        /// entry at id-1, and larger ids stay as decimal text. UNUSED entries get the number
        /// appended. Examples: 16 gives "CMD_SET_DEBUG", 1 gives "UNUSED id = 1".
        /// </summary>
        private string SigIdToString(int id)
        {
            if (id == 0)
            {
                return "0";
            }
            string sigId = id.ToString();
            // Count >= id keeps id-1 inside the list.
            if (DebugPacket.sigIdList.Count >= id)
            {
                sigId = DebugPacket.sigIdList[id - 1];
            }
            if (sigId == "UNUSED")
            {
                sigId = sigId + " id = " + id.ToString();
            }
            return sigId;
        }
    }
}
