/*
 * Reads and writes a binary telemetry frame format. Incoming bytes are queued in Buff, and each
 * frame whose byte 1 is 2 or 4 is checked (an AA 55 marker or a CRC). Razbor_Fort_v3_1 then
 * decodes it section by section into an MTInfo, which goes to ToDB. Replies go out through
 * V3sendAnswer, which acknowledges a packet number and can carry the one command queued by
 * SendCommand. getMessage runs the other way, encoding MTInfo records into the same layout with a
 * length, a CRC and the rolling counter mc, which checkMessageAnswer matches. LastKom, the Fort3
 * fields and mc carry state between calls on one instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FortProtocols;
using FM.Digy;
using System.IO;
using System.Globalization;
using System.Reflection;


namespace Protocols
{
    /// <summary>
    /// Protocol worker built on Tworker. Buff, IMEI, pass, ToDB, ToLog, SendAnswer, RecivedText,
    /// KomSended and the photo hooks are used here but declared in the base. getNew hands out fresh
    /// instances, so the per-instance state below starts clean for each one.
    /// </summary>
    public class Protocol : Tworker
    {
        /// <summary>
        /// Only base-class settings are assigned here; the private fields below keep their initial
        /// values (no command queued, counters at 0, all run flags false).
        /// </summary>
        public Protocol()
        {
            Name = "FORT-111";
            CanChangeProto = true;
            ProtocolUseConfirm = true;
        }

        /// <summary>
        /// Returns a new instance rather than this one, so each caller gets its own queued command,
        /// run flags and outgoing counter instead of sharing them.
        /// </summary>
        public override Tworker getNew()
        {
            return new Protocol();
        }

        /// <summary>
        /// At most one pending outgoing command. V3sendAnswer sends it inside the next positive
        /// acknowledgement and then clears it; CanSendCommand reports true only while this is null.
        /// </summary>
        private Tmsg LastKom = null;
        /// <summary>
        /// Sequence number written as two hex digits into each outgoing command. Being a byte, it
        /// wraps from 255 back to 0, so "FF" is followed by "00".
        /// </summary>
        private byte Fort3cmdNum = 0;
        /// <summary>
        /// Set once any frame with header type 0x5A, 0x5B or 0x5E has been handled. Nothing here
        /// resets it, so after that the run-closing acknowledgement rules in ProcessData stay
        /// active for the rest of the instance's life.
        /// </summary>
        private bool Fort3v40plus = false;
        /// <summary>
        /// Set after a type-4 frame with header 0x5A or 0x5B when no rule fired, and cleared
        /// whenever ProcessData sends an acknowledgement. While it is set, an IMEI-bearing frame
        /// (0x5D or 0x5E) causes the previous frame to be acknowledged.
        /// </summary>
        private bool Fort3NewParavoz = false;
        /// <summary>
        /// Fort3LastIMEI records whether the previous type-4 frame had an IMEI-bearing header (0x5D
        /// or 0x5E). Fort3LastBB records whether it was one of the bb variants (0x5B or 0x5E).
        /// </summary>
        private bool Fort3LastIMEI = false; bool Fort3LastBB = false;
        /// <summary>
        /// Packet number (the trailing byte) of the previous type-4 frame. It is sent when the
        /// arrival of a new frame closes the previous run and that run must be acknowledged.
        /// </summary>
        private byte Fort3LastPaketNum = 0;
        /// <summary>
        /// Rolling number appended as the last byte of every frame built by getMessage. It is a
        /// byte, so it wraps at 255. checkMessageAnswer expects mc - 1 back.
        /// </summary>
        private byte mc = 0;

        /// <summary>
        /// Decides whether the first data from a peer is in this format, and if so extracts the
        /// IMEI. The header must be DA, then 2 or 4, then 11, and the declared length must not
        /// exceed len. A type-2 frame also needs its AA 55 marker in place. On success, both _IMEI
        /// and the base IMEI field receive the 15 digits. Otherwise false is returned with _IMEI
        /// empty.
        /// </summary>
        public override bool checkProtocol(byte[] data, int len, out string _IMEI)
        {
            _IMEI = "";
            if (len > 5 && data[0] == 0xDA && data[1] == 2 && data[2] == 11)
            {
                // The frame length is big-endian in bytes 3 and 4 and covers the whole frame. For
                // example, 0x01 0x2C gives 300, and the frame occupies data[0] to data[299].
                int sizeData = data[3] * 256 + data[4];
                if (sizeData <= len)
                {
                    // A type-2 frame ends with AA, 55 and then one packet-number byte. The marker
                    // therefore sits at sizeData - 3 and sizeData - 2.
                    if (data[sizeData - 3] == 0xAA && data[sizeData - 2] == 0x55)
                    {
                        // Eight BCD bytes render as 16 hex digits. The first digit is padding, so
                        // Substring(1) leaves 15. For example, bytes 01 23 45 67 89 01 23 45 give
                        // "0123456789012345" and then "123456789012345", the inverse of the
                        // packing getMessage writes.
                        string temp = ConvertBCDtoStr(data[6]) + ConvertBCDtoStr(data[7]) + ConvertBCDtoStr(data[8]) + ConvertBCDtoStr(data[9]) + ConvertBCDtoStr(data[10]) + ConvertBCDtoStr(data[11]) + ConvertBCDtoStr(data[12]) + ConvertBCDtoStr(data[13]);
                        _IMEI = temp.Substring(1);
                        // The base IMEI field is what Razbor_Fort_v3_1 copies into every record it
                        // builds, so it must be set before any frame is decoded.
                        IMEI = _IMEI;
                        return true;
                    }
                }
            }
            // A type-4 frame is accepted here on its header and declared length alone. Its CRC is
            // checked later in ProcessData.
            if (len > 5 && data[0] == 0xDA && data[1] == 4 && data[2] == 11)
            {
                int sizeData = data[3] * 256 + data[4];
                if (sizeData <= len)
                {
                    string temp = ConvertBCDtoStr(data[6]) + ConvertBCDtoStr(data[7]) + ConvertBCDtoStr(data[8]) + ConvertBCDtoStr(data[9]) + ConvertBCDtoStr(data[10]) + ConvertBCDtoStr(data[11]) + ConvertBCDtoStr(data[12]) + ConvertBCDtoStr(data[13]);
                    _IMEI = temp.Substring(1);
                    IMEI = _IMEI;
                    return true;
                }
            }
            // Any other header, or a declared length larger than the bytes received, falls through
            // to here with _IMEI still empty.
            return false;
        }

        /// <summary>
        /// Appends the new bytes to Buff and consumes what it can. Each pass handles one of three
        /// cases: a frame whose header matches, a text reply that starts with a four-byte marker,
        /// or neither, in which case one byte is dropped to resynchronise. Type-2 frames are
        /// checked by marker and type-4 frames by CRC. Valid frames are decoded, stored and
        /// acknowledged according to the run rules. Every path returns 0. Errors log and clear the
        /// buffer.
        /// </summary>
        public override int ProcessData(byte[] data, int len)
        {
            byte[] foo, bb;
            Buff.add(data, 0, len);
            // The number of passes is capped at the number of bytes just received, and the cap is
            // zeroed when a frame is still incomplete. The loop therefore waits for more data
            // instead of spinning on a stalled buffer.
            int lowerCounter = len;
            try
            {
                while (Buff.BuffHaveData() == true && lowerCounter > 0)
                {
                    lowerCounter--;
                    // Both frame types share the same six header bytes: DA, then 2 or 4, then 11,
                    // two length bytes, and a header type of 0x5A, 0x5B, 0x5D or 0x5E. The length
                    // is trusted only after all six match.
                    if (Buff.getLength() > 5 && Buff.getByte(0) == 0xDA && (Buff.getByte(1) == 2 || Buff.getByte(1) == 4) && Buff.getByte(2) == 11 && (Buff.getByte(5) == 0x5A || Buff.getByte(5) == 0x5B || Buff.getByte(5) == 0x5D || Buff.getByte(5) == 0x5E))
                    {
                        int sizeData = Buff.getByte(3) * 256 + Buff.getByte(4);
                        // A declared length of 5 or less cannot even cover the header. The five
                        // header bytes are skipped and scanning resumes after them.
                        if (sizeData <= 5)
                        {
                            Buff.NextByteStartSection(5);
                            continue;
                        }
                        // Not all of the frame has arrived. The loop stops and the buffered bytes
                        // stay for the next call, which re-reads the header from the same place.
                        if (sizeData > Buff.getLength())
                            lowerCounter = 0;
                        else
                        {
                            if (Buff.getByte(1) == 0x02)
                            {
                                // Type-2 frames carry no CRC; the AA 55 marker at the expected
                                // place is their only integrity check. If it is missing, a
                                // negative reply goes out and everything buffered is dropped.
                                if (Buff.getByte(sizeData - 3) == 0xAA && Buff.getByte(sizeData - 2) == 0x55)
                                {
                                    try
                                    {
                                        // The last byte of the frame is the device's packet
                                        // number, echoed back in the acknowledgement.
                                        byte NP = Buff.getByte(sizeData - 1);
                                        // The length passed leaves out the last three bytes of the
                                        // frame: AA, 55 and the packet number just read.
                                        Buff.getPaket(sizeData - 3, out foo);
                                        if (foo.Length > 5)
                                        {
                                            // The length field in the copy is rewritten to
                                            // sizeData - 3. Razbor_Fort_v3_1 returns null when the
                                            // declared length exceeds the array it receives, so
                                            // the shortened copy must declare its own size. For
                                            // example, a 60-byte frame is relabelled 57 (0x00
                                            // 0x39).
                                            foo[3] = (byte)((sizeData - 3) >> 8);
                                            foo[4] = (byte)(sizeData - 3);
                                            // Type-2 records go to ToDB directly, without the null
                                            // and date checks that the type-4 branch applies.
                                            ToDB(Razbor_Fort_v3_1(foo));

                                            // An acknowledgement is sent only when this frame
                                            // reaches the end of the buffered data, or fewer than
                                            // 9 bytes follow it. Frames that arrive together
                                            // therefore get one acknowledgement, carrying the last
                                            // packet number.
                                            if ((Buff.getBuffLength() == sizeData) || ((Buff.getLength() - sizeData) < 9))
                                            V3sendAnswer(NP, 1);
                                        }
                                    }
                                    catch (Exception ee)
                                    {
                                        ToLog("Ошибка обработки пакета", ee);
                                    }
                                }
                                else
                                {
                                    // Marker missing: send the negative reply 21 21, then discard
                                    // everything buffered, because the frame boundaries no longer
                                    // line up.
                                    V3sendAnswer(0, 0);
                                    Buff.clear();
                                    return 0;
                                }

                            } //0x02
                            if (Buff.getByte(1) == 0x04)
                            {
                                try
                                {
                                    // For type 4, the packet number is the byte after the two CRC
                                    // bytes.
                                    byte NP = Buff.getByte(sizeData - 1);
                                    Buff.getPaket(sizeData, out bb);
                                    // The received CRC is stored low byte first at sizeData - 3
                                    // and sizeData - 2. For example, bytes 0x34 0x12 give 0x1234.
                                    ushort packetCrc = (ushort)((ushort)(bb[sizeData - 3] + bb[sizeData - 2] * 256));    //CRC - пакета
                                    // Both CRC bytes are zeroed before recomputing, because
                                    // getMessage computes its CRC the same way, over the frame
                                    // with two zero bytes in the CRC slot.
                                    bb[sizeData - 3] = 0;
                                    bb[sizeData - 2] = 0;
                                    // The CRC covers every byte except the trailing packet number,
                                    // hence the count of sizeData - 1.
                                    ushort c1 = CRC.CRC_16(bb, 0, sizeData - 1);
                                    if (packetCrc == c1)
                                    {  //Размер пакета - сдвиг на CRC
                                        // Only a record with a date later than DateTime.MinValue
                                        // is stored, and a null result from a failed decode is
                                        // skipped. Either way the frame still passes through the
                                        // acknowledgement rules below.
                                        MTInfo mtinfo = Razbor_Fort_v3_1(bb);
                                        if (mtinfo != null)
                                            if (mtinfo.MTDate > DateTime.MinValue)
                                                ToDB(mtinfo);

                                        // skip records that one of the rules below has already
                                        // acknowledged the previous frame. Later rules then
                                        // neither acknowledge it a second time nor mark a new run.
                                        bool skip = false;
                                        bool bb_cur =false;
                                        // 0x5B and 0x5E are the bb variants. The same two values
                                        // set the bb sensor to 1 in Razbor_Fort_v3_1, and
                                        // getMessage writes them for bb = 1.
                                        if (bb[5] == 0x5B || bb[5] == 0x5E)
                                            bb_cur = true;
                                        else
                                            bb_cur = false;

                                        // Seeing 0x5A, 0x5B or 0x5E switches the three rules below
                                        // on for good. A peer that only ever sends 0x5D frames is
                                        // acknowledged solely by the end-of-buffer rule further
                                        // down.
                                        if (bb[5] == 0x5A || bb[5] == 0x5B || bb[5] == 0x5E)
                                            Fort3v40plus = true;
                                        // Rule 1: a run started by a 0x5A or 0x5B frame is closed
                                        // when an IMEI-bearing frame (0x5D or 0x5E) arrives, and
                                        // the previous frame's number is acknowledged.
                                        if (Fort3v40plus)
                                            if (Fort3NewParavoz)
                                                if (bb[5] == 0x5D || bb[5] == 0x5E)
                                                {
                                                    V3sendAnswer(Fort3LastPaketNum, 1);
                                                    Fort3NewParavoz = false;
                                                    skip = true;
                                                }
                                        // Rule 2: two IMEI-bearing frames in a row also close the
                                        // earlier one, acknowledging its number.
                                        if (Fort3v40plus)
                                            if (!skip)
                                                if (Fort3LastIMEI)
                                                    if (bb[5] == 0x5D || bb[5] == 0x5E)
                                                    {
                                                        V3sendAnswer(Fort3LastPaketNum, 1);
                                                        Fort3NewParavoz = false;
                                                        skip = true;
                                                    }
                                        // Rule 3: a switch between the bb and non-bb variants
                                        // closes the previous run too, but only when
                                        // Buff.getStartSection() returns more than 0.
                                        if (Fort3v40plus)
                                            if (!skip)
                                                if (bb_cur != Fort3LastBB)
                                                {
                                                    if (Buff.getStartSection() > 0)
                                                    {
                                                        V3sendAnswer(Fort3LastPaketNum, 1);
                                                        Fort3NewParavoz = false;
                                                        skip = true;
                                                    }
                                                }
                                            // These nested ifs govern only the next statement:
                                            // Fort3NewParavoz is set for a 0x5A or 0x5B frame only
                                            // when no rule fired. The updates after it run for
                                            // every valid type-4 frame.
                                            if (Fort3v40plus)
                                                if (!skip)
                                        if (bb[5] == 0x5A || bb[5] == 0x5B)
                                            Fort3NewParavoz = true;
                                        if (bb[5] == 0x5D || bb[5] == 0x5E)
                                            Fort3LastIMEI = true;
                                        else
                                            Fort3LastIMEI = false;
                                        // This frame's number and variant are kept, so that the
                                        // next frame can decide whether this run must be
                                        // acknowledged.
                                        Fort3LastPaketNum = NP;
                                        Fort3LastBB = bb_cur;
                                            // Same end-of-buffer test as for type 2. When it
                                            // holds, this frame's own number is acknowledged and
                                            // both run flags are cleared, so the next batch starts
                                            // without a pending run.
                                            if ((Buff.getBuffLength() == sizeData) || ((Buff.getLength() - sizeData) < 9))
                                        {
                                            V3sendAnswer(NP, 1);
                                            Fort3NewParavoz = false;
                                            Fort3LastIMEI = false;
                                        }
                                    }
                                    else
                                    {
                                        // CRC mismatch: V3sendAnswer with 0 sends 21 21 whatever
                                        // NP is. All buffered bytes are then discarded and the
                                        // call returns.
                                        V3sendAnswer(NP, 0);
                                        Buff.clear();
                                        return 0;
                                    }
                                }
                                catch (Exception ee)
                                {
                                    // Unlike the type-2 branch, which only logs, an exception
                                    // while handling a type-4 frame also discards the whole
                                    // buffer.
                                    ToLog("Ошибка обработки пакета", ee);
                                    Buff.clear();
                                    return 0;
                                }

                            } //0x04
                            // Moves past the full declared frame length, including the trailer, so
                            // the next pass starts at the following frame.
                            Buff.NextByteStartSection(sizeData);
                        } //Пришли данные
                    } //Если пзаголовок данных верный
                    else
                    {
                        // Anything that is not a frame may be a text reply. It has a four-byte
                        // marker and three more bytes, and its text runs from offset 7 up to a '#'
                        // terminator.
                        if ((Buff.getLength() >= 7) && (Buff.getByte(0) == 0x43) && (Buff.getByte(1) == 0x4D) && (Buff.getByte(2) == 0x44) && (Buff.getByte(3) == 0x40))
                        {
                            //0   1   2   3   4   5   6        ...   #
                            //43  4D  44  40  00  00  3F 00 01 33 23 ~
                            int index = 7;
                            string Message = "";
                            List<byte> tmp = new List<byte>();
                            //	0 Текст кириллицей в WIN1251 с последующим символом ‘#’
                            while ((Buff.getByte(index) != (byte)'#') && (Buff.getLength() >= index))
                            {
                                tmp.Add(Buff.getByte(index++));
                            }
                            // The bytes are windows-1251 text. Encoding.Convert re-encodes them as
                            // UTF-8 so that GetString returns an ordinary .NET string.
                            Encoding ENG = Encoding.UTF8;
                            Encoding RUS = Encoding.GetEncoding("windows-1251");
                            byte[] rus_bytes = Encoding.Convert(RUS, ENG, tmp.ToArray());
                            Message = ENG.GetString(rus_bytes);
                            // The text goes to the base hook RecivedText. The start section is
                            // then advanced by index, the offset at which the '#' was found.
                            RecivedText(Message);
                            Buff.NextByteStartSection(index);
                        }
                        else
                            Buff.NextByteStartSection();
                    }
                }
            }
            catch (Exception ee)
            {
                // Any other failure discards all buffered data, so the next call starts from fresh
                // bytes instead of a half-parsed frame.
                ToLog("Ошибка обработки принятых данных", ee);
                Buff.clear();
                return 0;
            }
            // The return value is 0 on every path; callers learn nothing about how many bytes were
            // consumed.
            return 0;
        }

        /// <summary>
        /// Sends the reply to a received frame. With i = 0 it sends the negative reply 21 21 and
        /// ignores NP. Otherwise it sends 23 followed by NP, unless LastKom holds a queued command,
        /// in which case the command rides on the acknowledgement. That reply is "#", the NP byte,
        /// "CMD@", the counter in hex, "$", the message, "#", the base field pass and a zero byte,
        /// encoded in windows-1251.
        /// </summary>
        private void V3sendAnswer(byte NP, int i)
        {
            try
            {
                if (i == 0)
                {
                    SendAnswer(new byte[2] { 0x21, 0x21 });
                }
                else
                {
                    if (LastKom == null)
                        SendAnswer(new byte[2] { 0x23, NP });
                    else
                    {

                        //23   XX  CMD@ CM SSS … NNNN# NODE#DATE#PSWRD\0
                        string bytestr = LastKom.Message;

                        Encoding rus = Encoding.GetEncoding("windows-1251");

                        // Example: with NP 0x07, counter 10 and message "X", the text is "#", char
                        // 7, "CMD@0A$X#", then pass and "\0". The counter advances even if the
                        // send later throws.
                        string h = String.Format("#{0}CMD@{1}${2}#{3}{4}", (char)NP, (Fort3cmdNum++).ToString("X2"), bytestr, pass, '\0');
                        string k = h;
                        byte[] l = rus.GetBytes(k); //получаем набор байт строки string
                        // The second byte is overwritten with the raw NP, because the char cast
                        // passes through windows-1251 encoding, which need not map values above
                        // 0x7F back to the same byte.
                        l[1] = NP;
                        SendAnswer(l);
                        // KomSended reports the command as sent, and clearing LastKom makes
                        // CanSendCommand true again. If SendAnswer throws, the catch skips both,
                        // so the command stays queued for the next acknowledgement.
                        KomSended(LastKom);
                        LastKom = null;
                    }
                }
            }
            catch (Exception ee) { ToLog("V3sendAnswer error", ee); }
        }

        /// <summary>
        /// Appends one line to ml3log.txt in the directory of the executing assembly, creating the
        /// file if it does not exist. Every exception, such as a locked file or a missing
        /// directory, is swallowed, so a logging failure never reaches the caller.
        /// </summary>
        private void ToL(string str)
        {
            try
            {
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string fName = path + System.IO.Path.DirectorySeparatorChar + "ml3log.txt";
                FileStream aFile;
                if (!File.Exists(fName))
                {
                    // File.Create returns a writable stream, so the first line is written through
                    // the same StreamWriter code as later appends.
                    aFile = File.Create(fName);
                }
                else
                {
                    aFile = new FileStream(fName, FileMode.Append);
                }
                StreamWriter sw = new StreamWriter(aFile);
                sw.WriteLine(str);
                sw.Close();
                aFile.Close();

            }
            catch
            {
            }

        }

        /// <summary>
        /// Queues a command by replacing any previous one without reporting it. The command is sent
        /// only when the next positive acknowledgement goes out in V3sendAnswer. Always returns
        /// true.
        /// </summary>
        public override bool SendCommand(Tmsg command)
        {
            LastKom = command;
            return true;
        }

        /// <summary>
        /// Drops the queued command before it is sent. A command that already went out with an
        /// acknowledgement is unaffected, since LastKom is already null then.
        /// </summary>
        public override bool CancelCommand()
        {
            LastKom = null;
            return true;
        }

        /// <summary>
        /// True only when no command is waiting, so a caller can avoid silently replacing one
        /// through SendCommand.
        /// </summary>
        public override bool CanSendCommand()
        {
            if (LastKom == null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Renders a packed-BCD byte as its two digits by formatting it in hex: 0x45 gives "45". A
        /// nibble above 9 yields a letter (0x4A gives "4A"), and the int.Parse and double.Parse
        /// calls that consume these strings then throw.
        /// </summary>
        private static string ConvertBCDtoStr(byte BCD)
        {
            return BCD.ToString("X2");
        }
        
        /// <summary>
        /// Packed BCD to integer: 0x45 gives 4 * 10 + 5 = 45. The nibbles are not range-checked, so
        /// 0x4A gives 40 + 10 = 50.
        /// </summary>
        private static int ConvertBCDtoInt(byte BCD)
        {
            int h1 = ((BCD >> 4) & 0x0F) * 10;
            int hm1 = (BCD & 0x0F);
            return h1 + hm1;
        }

        /// <summary>
        /// Decodes one frame (byte 1 equal to 2 or 4) into an MTInfo. After the header and an
        /// optional 8-byte BCD IMEI, the body is a chain of sections. Each section is an id byte, a
        /// length byte and that many bytes. In most sections a tag byte holds a kind in its high
        /// nibble and a format or size in its low nibble. A section that overruns its length, or
        /// makes no progress, makes the method return null, and so does any exception.
        /// </summary>
        private MTInfo Razbor_Fort_v3_1(byte[] data)
        {
            MTInfo result = new MTInfo();
            // SRVDate is the server's receipt time in UTC. MTDate is filled only by the frame's
            // date tags, and stays at whatever MTInfo starts with if none is present.
            result.SRVDate = DateTime.Now.ToUniversalTime();
            // The record starts with the base IMEI field. IMEI-bearing header types replace it
            // below with the IMEI carried in this frame.
            result.IMEI = IMEI;
            bool sat = false;
            string photoName = "";

            // act2 starts at 0 and is replaced only by tag 0x42 in section 0x8F or by a valid
            // status in section 0xAF.
            result.addSensor("act2", 0);
            // Only frame types 2 and 4 are decoded; any other byte 1 yields null before anything
            // else is read.
            if (data[1] == 2 || data[1] == 4) { }
            else
                return null;
            try
            {
                int sizeData = data[3] * 256 + data[4];

                // A declared length above the array size returns null before any section is read.
                // This is why ProcessData rewrites the length of shortened type-2 copies.
                if (sizeData > data.Length) return null;
                int i = 5;

                switch (data[5])
                {
                    // Types 0x5D and 0x5E carry the IMEI in bytes 6 to 13, decoded as in
                    // checkProtocol, and the body then starts 8 bytes later. 0x5E and 0x5B set bb
                    // = 1, while 0x5D and 0x5A set bb = 0.
                    case 0x5D:
                        {
                            result.addSensor("bb", 0);
                            string temp = ConvertBCDtoStr(data[6]) + ConvertBCDtoStr(data[7]) + ConvertBCDtoStr(data[8]) + ConvertBCDtoStr(data[9]) + ConvertBCDtoStr(data[10]) + ConvertBCDtoStr(data[11]) + ConvertBCDtoStr(data[12]) + ConvertBCDtoStr(data[13]);
                            result.IMEI = temp.Substring(1);
                            i += 8;
                            break;
                        }
                    case 0x5E:
                        {
                            result.addSensor("bb", 1);
                            string temp = ConvertBCDtoStr(data[6]) + ConvertBCDtoStr(data[7]) + ConvertBCDtoStr(data[8]) + ConvertBCDtoStr(data[9]) + ConvertBCDtoStr(data[10]) + ConvertBCDtoStr(data[11]) + ConvertBCDtoStr(data[12]) + ConvertBCDtoStr(data[13]);
                            result.IMEI = temp.Substring(1);
                            i += 8;
                            break;
                        }
                    case 0x5A:
                        result.addSensor("bb", 0);
                        break;
                    case 0x5B:
                        result.addSensor("bb", 1);
                        break;

                }

                // Steps past the header-type byte, so the first section id is at offset 6, or at
                // 14 after an IMEI. Any other header type adds no bb sensor and is parsed as if it
                // had no IMEI.
                i++;

                // Sections are read until three bytes before the declared end. In a type-4 frame
                // those three bytes are the CRC and the packet number.
                while (i < sizeData - 3)
                {
                    // Checked after the switch: a section that consumed nothing would repeat
                    // forever, so that case returns null.
                    int sectionStart = i;

                    switch (data[i])
                    {
                        // Status section. TagCount is used as the section length in bytes: j
                        // counts bytes from the first tag, and at the end i moves by TagCount
                        // whatever the tags consumed. Date tags are matched on the whole byte in
                        // the first switch. All other tags are matched on their high nibble in the
                        // second.
                        case 0x1F:
                            {  //Опциональная секция #1.1
                                i++;
                                int TagCount = data[i++];
                                int j = 0;
                                while (j < TagCount)
                                {
                                    int tagStart = j;
                                    // Taken from the tag byte before the first switch moves j.
                                    // Date tags have high nibbles 0, 1, 0xA or 0xB, so they never
                                    // also match a case in the second switch.
                                    int tagType = (data[i + j] & 0xF0) >> 4;
                                    switch (data[i + j])
                                    {
                                        // Date tag: six BCD bytes in the order day, month, year,
                                        // hour, minute, second. A year byte below 90 lands in the
                                        // 2000s; 90 and above lands in the 1900s.
                                        case 0x16:
                                            {  //Дата	  - контрольный тэг
                                                j++;
                                                try
                                                {
                                                    int _year = ConvertBCDtoInt(data[i + j + 2]);
                                                    if (_year < 90)
                                                        _year += 2000;
                                                    else
                                                        _year += 1900;

                                                    // new DateTime throws for out-of-range parts, such
                                                    // as month 0 or 13, hour 24, or a day beyond the
                                                    // month's end.
                                                    result.MTDate = new DateTime(_year, ConvertBCDtoInt(data[i + j + 1]), ConvertBCDtoInt(data[i + j + 0]), ConvertBCDtoInt(data[i + j + 3]), ConvertBCDtoInt(data[i + j + 4]), ConvertBCDtoInt(data[i + j + 5]));

                                                    j += 6;
                                                }
                                                catch
                                                {
                                                    // An invalid date in this tag discards the whole
                                                    // record by returning null, so ProcessData stores
                                                    // nothing for the frame.
                                                    result.MTDate = DateTime.Now.ToUniversalTime();
                                                    return null;
                                                }
                                                break;
                                            }

                                        // Unix time tag: four little-endian bytes of seconds since
                                        // the Unix epoch. For example, bytes 0x80 0x51 0x01 0x00
                                        // give 128 + 20736 + 65536 = 86400, one day after the
                                        // epoch.
                                        case 0x0E:
                                            {  //UNIXTime 7F хххх.хх0000000000
                                                j++;
                                                // C# evaluates operands left to right, so each
                                                // data[i + j++] reads the next byte in turn, the
                                                // first one being the least significant.
                                                long _unixTimeStamp = data[i + j++] + data[i + j++] * 256 + data[i + j++] * 256 * 256 + data[i + j++] * 256 * 256 * 256;
                                                System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0);
                                                result.MTDate = dt.AddSeconds(_unixTimeStamp);
                                                break;
                                            }
                                        // 0xA6 and 0xB6 are decoded like 0x16. An invalid value
                                        // returns null here too, without first overwriting MTDate.
                                        case 0xA6:
                                            {  //Дата	  - контрольный тэг
                                                j++;
                                                try
                                                {
                                                    int _year = ConvertBCDtoInt(data[i + j + 2]);
                                                    if (_year < 90)
                                                        _year += 2000;
                                                    else
                                                        _year += 1900;

                                                    result.MTDate = new DateTime(_year, ConvertBCDtoInt(data[i + j + 1]), ConvertBCDtoInt(data[i + j + 0]), ConvertBCDtoInt(data[i + j + 3]), ConvertBCDtoInt(data[i + j + 4]), ConvertBCDtoInt(data[i + j + 5]));
                                                    j += 6;
                                                }
                                                catch
                                                {
                                                    return null;
                                                }
                                                break;
                                            }

                                        // 0xA4 and 0xB4 are the same four-byte Unix time as 0x0E;
                                        // whichever date tag comes last in the section wins.
                                        case 0xA4:
                                            {  //UNIXTime 5F хххх.хх0000000000
                                                j++;
                                                long _unixTimeStamp = data[i + j++] + data[i + j++] * 256 + data[i + j++] * 256 * 256 + data[i + j++] * 256 * 256 * 256;
                                                System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0);
                                                result.MTDate = dt.AddSeconds(_unixTimeStamp);
                                                break;
                                            }

                                        case 0xB6:
                                            {  //Дата	  - контрольный тэг
                                                j++;
                                                try
                                                {
                                                    int _year = ConvertBCDtoInt(data[i + j + 2]);
                                                    if (_year < 90)
                                                        _year += 2000;
                                                    else
                                                        _year += 1900;

                                                    result.MTDate = new DateTime(_year, ConvertBCDtoInt(data[i + j + 1]), ConvertBCDtoInt(data[i + j + 0]), ConvertBCDtoInt(data[i + j + 3]), ConvertBCDtoInt(data[i + j + 4]), ConvertBCDtoInt(data[i + j + 5]));
                                                    j += 6;
                                                }
                                                catch
                                                {
                                                    return null;
                                                }
                                                break;
                                            }

                                        case 0xB4:
                                            {  //UNIXTime 5F хххх.хх0000000000
                                                j++;
                                                long _unixTimeStamp = data[i + j++] + data[i + j++] * 256 + data[i + j++] * 256 * 256 + data[i + j++] * 256 * 256 * 256;
                                                System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0);
                                                result.MTDate = dt.AddSeconds(_unixTimeStamp);
                                                break;
                                            }
                                    }

                                    switch (tagType)
                                    {
                                        // Tags 0x20 to 0x2F carry the case state in the low nibble
                                        // itself, with no payload byte. Both caseopen and di102
                                        // receive the same value.
                                        case 0x02:
                                            {  //Информация о состоянии КТС
                                                //caseopen
                                                result.addSensor("caseopen", data[i + j] & 0x0F);
                                                result.addSensor("di102", data[i + j] & 0x0F);
                                                j++;
                                                break;
                                            }

                                        // Tags 0x31 to 0x34: the low nibble is the payload size,
                                        // and the value is little-endian. For example, 0x32 0x10
                                        // 0x27 gives 0x2710 = 10000. Any other size consumes only
                                        // the tag byte.
                                        case 0x03:
                                            {  //Состояние устройства
                                                switch ((byte)(data[i + j++] & 0x0F))
                                                {
                                                    case 0x01:
                                                        {     //BYTE 
                                                            result.addSensor("state", (data[i + j++]));
                                                            break;
                                                        }
                                                    case 0x02:
                                                        {     //INT 
                                                            result.addSensor("state", (data[i + j++] + data[i + j++] * 256));
                                                            break;
                                                        }
                                                    case 0x03:
                                                        {     //INT 
                                                            result.addSensor("state", (data[i + j++] + data[i + j++] * 256 + data[i + j++] * 256 * 256));
                                                            break;
                                                        }
                                                    case 0x04:
                                                        {     //LONG
                                                            result.addSensor("state", (data[i + j++] +
                                                                        data[i + j++] * 256 +
                                                                        data[i + j++] * 256 * 256 +
                                                                        data[i + j++] * 256 * 256 * 256)
                                                                    );
                                                            break;
                                                        }
                                                }
                                                break;
                                            }
                                        // Tags 0x41 to 0x44 carry act in the same size-prefixed
                                        // little-endian form as state. getMessage picks the
                                        // smallest size that fits.
                                        case 0x04:
                                            {  //Постоянно обновляемая информация о состоянии
                                                switch ((byte)(data[i + j++] & 0x0F))
                                                {
                                                    case 0x01:
                                                        {     //BYTE 
                                                            result.addSensor("act", (data[i + j++]));
                                                            break;
                                                        }
                                                    case 0x02:
                                                        {     //INT 
                                                            result.addSensor("act", (data[i + j++] + data[i + j++] * 256));
                                                            break;
                                                        }
                                                    case 0x03:
                                                        {     //INT 
                                                            result.addSensor("act", (data[i + j++] + data[i + j++] * 256 + data[i + j++] * 256 * 256));
                                                            break;
                                                        }
                                                    case 0x04:
                                                        {     //LONG
                                                            result.addSensor("act", (data[i + j++] +
                                                                        data[i + j++] * 256 +
                                                                        data[i + j++] * 256 * 256 +
                                                                        data[i + j++] * 256 * 256 * 256)
                                                                    );
                                                            break;
                                                        }
                                                }
                                                break;
                                            }
                                        //Информация о встроенных датчиках
                                        case 0x05:
                                            {//Напряжение встроенного аккумулятора (входное напряжение)
                                                // Only tag 0x52 is decoded: two BCD bytes form a
                                                // voltage in xx.xx form. Other low nibbles consume
                                                // only the tag byte, and the rest of the section is
                                                // then read as tags.
                                                switch ((byte)(data[i + j++] & 0x0F))
                                                {
                                                    case 0x02:
                                                        {     //Формат хх.хх B
                                                            // int.Parse of the hex text turns BCD into decimal.
                                                            // For example, bytes 0x12 0x34 give 12 + 34 / 100 =
                                                            // 12.34.
                                                            double dbl = (double)(int.Parse(ConvertBCDtoStr(data[i + j++])));
                                                            dbl += (double)(double.Parse(ConvertBCDtoStr(data[i + j++])) / 100);
                                                            result.addSensor("intpwr", dbl);
                                                            break;
                                                        }
                                                }
                                                break;
                                            }
                                        //Информация о внешнем питании
                                        case 0x06:
                                            {
                                                // Tag 0x62 uses the same two-byte BCD xx.xx layout
                                                // as 0x52 and is recorded as extpwr.
                                                switch ((byte)(data[i + j++] & 0x0F))
                                                {
                                                    case 0x02:
                                                        {     //Формат хх.хх 
                                                            double dbl = (double)(int.Parse(ConvertBCDtoStr(data[i + j++])));
                                                            dbl += (double)(double.Parse(ConvertBCDtoStr(data[i + j++])) / 100);
                                                            result.addSensor("extpwr", dbl);
                                                            break;
                                                        }
                                                }
                                                break;
                                            }
                                        //Значения показаний дискретных входов / выходов
                                        case 0x07:
                                            {
                                                // Tags 0x71 to 0x74 carry a 1- to 4-byte
                                                // little-endian value, of which only zero versus
                                                // nonzero survives, as di101 = 0 or 1. An unknown
                                                // size leaves Info at 0 and so gives di101 = 0.
                                                int Info = 0;
                                                switch ((byte)(data[i + j++] & 0x0F))
                                                {
                                                    case 0x01:
                                                        {     //BYTE 
                                                            Info = data[i + j++];
                                                            break;
                                                        }
                                                    case 0x02:
                                                        {     //INT 
                                                            Info = (data[i + j++] +
                                                                        data[i + j++] * 256);
                                                            break;
                                                        }
                                                    case 0x03:
                                                        {     //LONG
                                                            Info = (data[i + j++] +
                                                                        data[i + j++] * 256 +
                                                                        data[i + j++] * 256 * 256);
                                                            break;
                                                        }
                                                    case 0x04:
                                                        {     //LONG
                                                            Info = (data[i + j++] +
                                                                        data[i + j++] * 256 +
                                                                        data[i + j++] * 256 * 256 +
                                                                        data[i + j++] * 256 * 256 * 256);
                                                            break;
                                                        }
                                                }
                                                if (Info > 0)
                                                    result.addSensor("di101", 1);
                                                else
                                                    result.addSensor("di101", 0);
                                                break;
                                            }
                                    }

                                    // A tag that no case consumed would stall the loop, so the
                                    // rest of the section is abandoned. i still moves by the full
                                    // TagCount afterwards.
                                    if (tagStart == j)
                                        j = TagCount;
                                }


                                // If the last tag read beyond the section's length, the section is
                                // malformed and the whole record is dropped.
                                if (TagCount < j)
                                    return null;

                                // i pointed at the first tag, so adding the section length lands
                                // on the next section id.
                                i += TagCount;
                                break;
                            }


                        // Navigation section, framed like 0x1F. Every tag is dispatched on its
                        // high nibble, and the low nibble selects the format.
                        case 0x2F:
                            {  //Первая навигационная секция #2.1
                                //W (Tag Count) x 1 B Статус 1, статус 2
                                i++;
                                int TagCount = data[i++];
                                int j = 0;
                                while (j < TagCount)
                                {
                                    int tagStart = j;
                                    switch ((data[i + j] & 0xF0) >> 4)
                                    {
                                        // Tag 0x16 is the six-byte BCD date and tag 0x14 the
                                        // four-byte Unix time. Unlike in section 0x1F, a bad date
                                        // is caught and ignored here instead of dropping the
                                        // record.
                                        case 0x01:
                                            {  //Информация о пакете
                                                switch ((byte)(data[i + j++] & 0x0F))
                                                {
                                                    case 0x06:
                                                        {  //Дата	  - контрольный тэг
                                                            try
                                                            {
                                                                int _year = ConvertBCDtoInt(data[i + j + 2]);
                                                                if (_year < 90)
                                                                    _year += 2000;
                                                                else
                                                                    _year += 1900;

                                                                result.MTDate = new DateTime(_year, ConvertBCDtoInt(data[i + j + 1]), ConvertBCDtoInt(data[i + j + 0]), ConvertBCDtoInt(data[i + j + 3]), ConvertBCDtoInt(data[i + j + 4]), ConvertBCDtoInt(data[i + j + 5]));
                                                                j += 6;
                                                            }
                                                            catch
                                                            {
                                                            }
                                                            break;
                                                        }

                                                    case 0x04:
                                                        {  //UNIXTime
                                                            long _unixTimeStamp = data[i + j++] + data[i + j++] * 256 + data[i + j++] * 256 * 256 + data[i + j++] * 256 * 256 * 256;
                                                            System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0);
                                                            result.MTDate = dt.AddSeconds(_unixTimeStamp);
                                                            break;
                                                        }
                                                }
                                                break;
                                            }

                                        case 0x02: //Статус GPS
                                            {
                                                // A fix state of 3 sets sat, which prevents the sat
                                                // = 0 fallback at the end of the method. getMessage
                                                // writes 0x23 for a valid fix and 0x21 otherwise.
                                                byte gps_state = (byte)(data[i + j++] & 0x0F);
                                                if (gps_state == 3)
                                                    sat = true;

                                                result.addSensor("gps_state", gps_state);
                                                break;
                                            }

                                        case 0x03: //Источник информации
                                            {
                                                // The low nibble is recorded as it stands; no
                                                // payload byte follows.
                                                byte gps_source = (byte)(data[i + j++] & 0x0F);
                                                result.addSensor("gps_source", gps_source);
                                                break;
                                            }

                                        // Tag 0x41 holds BCD coordinates and tag 0x42 binary ones;
                                        // getMessage always writes 0x42. Other formats consume
                                        // only the tag byte.
                                        case 0x04: /*NAV*/
                                            {//Основная навигационная информация хх.хх|хх.хх|xx.xxx|xx.x|x.x
                                                byte NAV = (byte)(data[i + j++] & 0x0F);
                                                switch (NAV)
                                                {
                                                    case 0x01:
                                                        {  //хх.хх|хх.хх|xx.xxx|xx.x|x.x|10b
                                                            int Sig = 1;
                                                            // In format 1 a separate sign byte comes first and
                                                            // is consumed: a high nibble of 1 makes the latitude
                                                            // negative.
                                                            if ((data[i + j++] & 0xF0) == 0x10) Sig = -1;
                                                            double lat = 0;
                                                            lat = double.Parse(ConvertBCDtoStr(data[i + j++]));
                                                            // Degrees come from one BCD byte and minutes from
                                                            // three bytes as MM.mmmm, built as text with
                                                            // CurrencyDecimalSeparator and parsed with
                                                            // double.Parse. For example, bytes 0x55, 0x45, 0x12,
                                                            // 0x34 give 55 + 45.1234 / 60 ≈ 55.75206.
                                                            lat += (double)(double.Parse(ConvertBCDtoStr(data[i + j++]) + CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + ConvertBCDtoStr(data[i + j++]) + ConvertBCDtoStr(data[i + j++])) / 60);
                                                            result.addSensor("lat", lat * Sig);

                                                            Sig = 1;
                                                            // For longitude the sign shares the first byte: its
                                                            // high nibble is the sign and its low nibble the
                                                            // hundreds digit. So 0x01 0x37 gives 137 degrees and
                                                            // 0x11 0x37 gives -137, before the minutes are
                                                            // added.
                                                            if ((data[i + j] & 0xF0) == 0x10) Sig = -1;
                                                            double lon = 0;
                                                            lon = double.Parse(ConvertBCDtoStr((byte)(data[i + j++] & 0x0F)) + ConvertBCDtoStr(data[i + j++]));
                                                            lon += (double)(double.Parse(ConvertBCDtoStr(data[i + j++]) + CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + ConvertBCDtoStr(data[i + j++]) + ConvertBCDtoStr(data[i + j++])) / 60);

                                                            result.addSensor("lon", lon * Sig);

                                                            // Speed and course are four BCD digits with one
                                                            // decimal place. For example, 0x01 0x23 gives
                                                            // "0123", and 123 / 10 = 12.3.
                                                            result.addSensor("speed", double.Parse(ConvertBCDtoStr(data[i + j++]) + ConvertBCDtoStr(data[i + j++])) / 10);
                                                            result.addSensor("angle", double.Parse(ConvertBCDtoStr(data[i + j++]) + ConvertBCDtoStr(data[i + j++])) / 10);
                                                            // Altitude is binary, high byte first, offset by
                                                            // 1000. For example, 0x04 0x4C gives 1100 - 1000 =
                                                            // 100.
                                                            result.addSensor("alt", (data[i + j++]) * 256 + (data[i + j++]) - 1000);
                                                            break;
                                                        }
                                                    case 0x02:
                                                        {  //Jg|Jd|V|K|H 
                                                            // Format 2 is 14 bytes: two floats in DDMM.mmmm
                                                            // form, which ConvertFromFortLatLon turns into
                                                            // decimal degrees, then speed as uint16 in tenths,
                                                            // course as uint16 and altitude as int16.
                                                            // BitConverter uses the machine's byte order,
                                                            // little-endian on the usual platforms.
                                                            byte[] tmp = new byte[4];
                                                            tmp[0] = data[i + j++];
                                                            tmp[1] = data[i + j++];
                                                            tmp[2] = data[i + j++];
                                                            tmp[3] = data[i + j++];
                                                            float f = BitConverter.ToSingle(tmp, 0);
                                                            result.addSensor("lat", ConvertFromFortLatLon(f));

                                                            tmp = new byte[4];
                                                            tmp[0] = data[i + j++];
                                                            tmp[1] = data[i + j++];
                                                            tmp[2] = data[i + j++];
                                                            tmp[3] = data[i + j++];
                                                            f = BitConverter.ToSingle(tmp, 0);
                                                            result.addSensor("lon", ConvertFromFortLatLon(f));

                                                            result.addSensor("speed", BitConverter.ToUInt16(new byte[2] { data[i + j++], data[i + j++] }, 0) / 10.0);

                                                            result.addSensor("angle", BitConverter.ToUInt16(new byte[2] { data[i + j++], data[i + j++] }, 0));

                                                            result.addSensor("alt", BitConverter.ToInt16(new byte[2] { data[i + j++], data[i + j++] }, 0));
                                                            break;
                                                        }

                                                }
                                                break;
                                            }
                                        case 0x05:
                                            {//Показания HDOP
                                                // Low nibble 1: one byte in tenths, so 25 gives 2.5.
                                                // Low nibble 2: two little-endian bytes in tenths.
                                                // PDOP below uses the same two formats.
                                                byte DOP = (byte)(data[i + j++] & 0x0F);
                                                switch (DOP)
                                                {
                                                    case 0x01:
                                                        {  //DD
                                                            result.addSensor("hdop", (double)(((double)data[i + j++]) / ((double)10.0)));
                                                            break;
                                                        }
                                                    case 0x02:
                                                        {  //ХХ DD
                                                            result.addSensor("hdop", (double)(((double)(data[i + j++] + data[i + j++] * 256)) / ((double)10.0)));
                                                            break;
                                                        }
                                                }
                                                break;
                                            }
                                        case 0x0A:
                                            {//Показания PDOP
                                                byte DOP = (byte)(data[i + j++] & 0x0F);
                                                switch (DOP)
                                                {
                                                    case 0x01:
                                                        {  //DD
                                                            result.addSensor("pdop", (double)(((double)data[i + j++]) / ((double)10.0)));
                                                            break;
                                                        }
                                                    case 0x02:
                                                        {  //ХХ DD
                                                            result.addSensor("pdop", (double)(((double)(data[i + j++] + data[i + j++] * 256)) / ((double)10.0)));
                                                            break;
                                                        }
                                                }
                                                break;
                                            }
                                        // Only format 0x60 is decoded: a four-byte float recorded
                                        // as dist, the same form getMessage writes.
                                        case 0x06:
                                            {//DIST Пройденный путь
                                                byte DIST = (byte)(data[i + j++] & 0x0F);
                                                switch (DIST)
                                                {
                                                    case 0x00:
                                                        {  //float
                                                            byte[] tmp = new byte[4];
                                                            tmp[0] = data[i + j++];
                                                            tmp[1] = data[i + j++];
                                                            tmp[2] = data[i + j++];
                                                            tmp[3] = data[i + j++];
                                                            float f = BitConverter.ToSingle(tmp, 0);
                                                            result.addSensor("dist", f);
                                                            break;
                                                        }
                                                }
                                                break;
                                            }
                                        // A one- or two-byte little-endian value recorded as
                                        // can99; other sizes consume only the tag byte.
                                        case 0x07:
                                            {//CAN 
                                                byte CAN = (byte)(data[i + j++] & 0x0F);
                                                switch (CAN)
                                                {
                                                    case 0x01:
                                                        {     //BYTE 
                                                            result.addSensorUInt64("can99", (data[i + j++]));
                                                            break;
                                                        }
                                                    case 0x02:
                                                        {     //INT 
                                                            result.addSensorUInt64("can99", (uint)(data[i + j++] + data[i + j++] * 256));
                                                            break;
                                                        }
                                                }
                                                break;
                                            }
                                        // Tags 0xC0 to 0xDF carry the visible satellite count in
                                        // their low five bits, with no payload byte. For example,
                                        // 0xC8 gives 8.
                                        case 0x0C:
                                        case 0x0D:
                                            {//Видимые спутники
                                                result.addSensor("vissat", (double)(data[i + j++] & 0x1F));
                                                break;
                                            }
                                        // Tags 0xE0 to 0xFF likewise carry the number of
                                        // satellites used; getMessage writes 0xE0 plus that count,
                                        // capped at 31.
                                        case 0x0E:
                                        case 0x0F:
                                            { //Cпутники участвующие в вычислении координат
                                                result.addSensor("sat", (double)(data[i + j++] & 0x1F));
                                                break;
                                            }
                                    }

                                    if (tagStart == j)
                                        j = TagCount;
                                }


                                if (TagCount < j)
                                    return null;

                                i += TagCount;
                                break;
                            }

                        // Network section, framed like 0x1F. Tags are dispatched on their high
                        // nibble.
                        case 0x3F:
                            {  //Вторая навигационная секция #2.2
                                //W (Tag Count) x 1 B Таблица сенсоров / параметров
                                i++;
                                int TagCount = data[i++];
                                int j = 0;
                                while (j < TagCount)
                                {
                                    int tagStart = j;
                                    switch ((data[i + j] & 0xF0) >> 4)
                                    {
                                        // Tag 0x14 records net = 1 and tag 0x16 net = 2. Other low
                                        // nibbles consume the tag byte and record nothing.
                                        case 0x01:
                                            {
                                                byte netType = (byte)(data[i + j++] & 0x0F);
                                                if (netType == 0x04)
                                                    result.addSensor("net", 1);
                                                if (netType == 0x06)
                                                    result.addSensor("net", 2);
                                                break;
                                            }
                                        // Tags 0x21 to 0x24 are passed over together with 1 to 4
                                        // payload bytes; nothing is recorded. Any other low nibble
                                        // consumes only the tag.
                                        case 0x02: //Məlumatların mənbəyi
                                            {
                                                byte type = (byte)(data[i + j++] & 0x0F);
                                                switch (type)
                                                {
                                                    case 1: //GSM
                                                        j++; break;

                                                    case 2: //WiFi
                                                        j++; j++; break;

                                                    case 3: //GSM 3
                                                        j++; j++; j++; break;

                                                    case 4: //GSM 4
                                                        j++; j++; j++; j++; break;
                                                }
                                                break;
                                            }
                                        // Tags 0xC0 to 0xDF hold a signal level of 0 to 31 in
                                        // their low five bits, scaled to a percentage: 31 gives
                                        // 100, and 15 gives about 48.4. getMessage scales it back.
                                        case 0x0C:
                                        case 0x0D:
                                            { //Уровень сигнала сотовой связи
                                                result.addSensor("gsm", (byte)(data[i + j++] & 0x1F) * 100d / 31d);
                                                break;
                                            }
                                        // Tag 0x31 is followed by one signed byte, so 0xC4 reads
                                        // as -60. getMessage writes this tag from the wifi value.
                                        case 0x03: //Wi-Fi тэги
                                            {
                                                byte gps_state = (byte)(data[i + j++] & 0x0F);
                                                switch (gps_state)
                                                {
                                                    case 0x01:
                                                        result.addSensor("wifi", (sbyte)data[i + j++]);
                                                        break;
                                                }
                                                break;
                                            }
                                        // Nine bytes: the tag, whose low nibble numbers the
                                        // combined sensor, then MCC, MNC, LAC and cell id as
                                        // 16-bit values in BitConverter's byte order.
                                        case 0x04:
                                            {//CELLID
                                                byte gps_state = (byte)(data[i + j] & 0x0F);
                                                ushort MCC = BitConverter.ToUInt16(new byte[2] { data[i + j + 1], data[i + j + 2] }, 0);
                                                ushort MNC = BitConverter.ToUInt16(new byte[2] { data[i + j + 3], data[i + j + 4] }, 0);
                                                ushort LAC = BitConverter.ToUInt16(new byte[2] { data[i + j + 5], data[i + j + 6] }, 0);
                                                ushort CELLID = BitConverter.ToUInt16(new byte[2] { data[i + j + 7], data[i + j + 8] }, 0);
                                                j += 9;
                                                // The combined text sensor, such as cellid1 =
                                                // "250,1,100,200", is skipped when all four parts
                                                // are zero. The four separate sensors are recorded
                                                // regardless.
                                                if (!(MCC <= 0 && MNC <= 0 && LAC <= 0 && CELLID <= 0))
                                                {
                                                    string temp = String.Format("{0},{1},{2},{3}", MCC, MNC, LAC, CELLID); ;
                                                    result.addSensor("cellid" + gps_state.ToString(), temp);
                                                }
                                                result.addSensor("mcc", MCC);
                                                result.addSensor("mnc", MNC);
                                                result.addSensor("lac", LAC);
                                                result.addSensor("cell", CELLID);
                                                break;
                                            }
                                    }

                                    if (tagStart == j)
                                        j = TagCount;
                                }


                                if (TagCount < j)
                                    return null;

                                i += TagCount;
                                break;
                            }

                        // Input and output section, framed like 0x1F. Tags are dispatched on their
                        // high nibble.
                        case 0x4F:
                            {  //Третья секция описания дискретных входов / выходов
                                i++;
                                int TagCount = data[i++];
                                int j = 0;
                                while (j < TagCount)
                                {
                                    int tagStart = j;
                                    switch ((data[i + j] & 0xF0) >> 4)
                                    {
                                        // Tags 0x11 to 0x14: 1 to 4 bytes of input bits, numbered
                                        // least significant bit first across the bytes. Bit 0 of
                                        // the first byte is di1, bit 7 of it is di8, and bit 0 of
                                        // the second byte is di9. For example, a single byte 0x05
                                        // sets di1 and di3 to 1 and di2 and di4 to di8 to 0.
                                        case 0x01:
                                            {  //DI[1:8]	Цифровые входы 1-8
                                                switch ((byte)(data[i + j++] & 0x0F))
                                                {
                                                    case 0x01:
                                                        {     //BYTE 
                                                            string bin_Result = "";
                                                            bin_Result = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result.Length < 8)
                                                                bin_Result = "0" + bin_Result;

                                                            // The padded binary string has the most significant
                                                            // bit first, so p = 7 is bit 0 and becomes di1.
                                                            for (int p = 7; p >= 0; p--)
                                                            {
                                                                if (bin_Result[p] == '1')
                                                                    result.addSensor("di" + (8 - p).ToString(), 1);
                                                                else
                                                                    result.addSensor("di" + (8 - p).ToString(), 0);

                                                            }
                                                            break;
                                                        }
                                                    case 0x02:
                                                        {     //INT 
                                                            string bin_Result = "";
                                                            bin_Result = Convert.ToString((data[i + j++]), 2);
                                                            while (bin_Result.Length < 8)
                                                                bin_Result = "0" + bin_Result;

                                                            string bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            // Later bytes are prepended, so position 15 is bit 0
                                                            // of the first byte and position 0 is bit 7 of the
                                                            // last byte.
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            for (int p = 15; p >= 0; p--)
                                                            {
                                                                if (bin_Result[p] == '1')
                                                                    result.addSensor("di" + (16 - p).ToString(), 1);
                                                                else
                                                                    result.addSensor("di" + (16 - p).ToString(), 0);

                                                            }
                                                            break;
                                                        }
                                                    case 0x03:
                                                        {   //LONG
                                                            string bin_Result = "";
                                                            bin_Result = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result.Length < 8)
                                                                bin_Result = "0" + bin_Result;

                                                            string bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            for (int p = 23; p >= 0; p--)
                                                            {
                                                                if (bin_Result[p] == '1')
                                                                    result.addSensor("di" + (24 - p).ToString(), 1);
                                                                else
                                                                    result.addSensor("di" + (24 - p).ToString(), 0);

                                                            }
                                                            break;
                                                        }
                                                    case 0x04:
                                                        {
                                                            string bin_Result = "";
                                                            bin_Result = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result.Length < 8)
                                                                bin_Result = "0" + bin_Result;

                                                            string bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            for (int p = 31; p >= 0; p--)
                                                            {
                                                                if (bin_Result[p] == '1')
                                                                    result.addSensor("di" + (32 - p).ToString(), 1);
                                                                else
                                                                    result.addSensor("di" + (32 - p).ToString(), 0);
                                                            }

                                                            break;
                                                        }
                                                }
                                                break;
                                            }
                                        // Tags 0x21 to 0x24: output bits with the same layout as
                                        // the inputs, recorded as do1 onward. getMessage writes
                                        // the two-byte form 0x22.
                                        case 0x02:
                                            {  //DO	Статус цифровых выходов 1-8
                                                byte digital_state = (byte)(data[i + j++] & 0x0F);
                                                switch (digital_state)
                                                {
                                                    case 0x01:
                                                        {     //BYTE 
                                                            string bin_Result = "";
                                                            bin_Result = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result.Length < 8)
                                                                bin_Result = "0" + bin_Result;

                                                            for (int p = 7; p >= 0; p--)
                                                            {
                                                                if (bin_Result[p] == '1')
                                                                    result.addSensor("do" + (8 - p).ToString(), 1);
                                                                else
                                                                    result.addSensor("do" + (8 - p).ToString(), 0);

                                                            }
                                                            break;
                                                        }
                                                    case 0x02:
                                                        {     //INT 
                                                            string bin_Result = "";
                                                            bin_Result = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result.Length < 8)
                                                                bin_Result = "0" + bin_Result;

                                                            string bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            for (int p = 15; p >= 0; p--)
                                                            {
                                                                if (bin_Result[p] == '1')
                                                                    result.addSensor("do" + (16 - p).ToString(), 1);
                                                                else
                                                                    result.addSensor("do" + (16 - p).ToString(), 0);

                                                            }
                                                            break;
                                                        }
                                                    case 0x03:
                                                        {     //LONG
                                                            string bin_Result = "";
                                                            bin_Result = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result.Length < 8)
                                                                bin_Result = "0" + bin_Result;

                                                            string bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            for (int p = 23; p >= 0; p--)
                                                            {
                                                                if (bin_Result[p] == '1')
                                                                    result.addSensor("do" + (24 - p).ToString(), 1);
                                                                else
                                                                    result.addSensor("do" + (24 - p).ToString(), 0);

                                                            }
                                                            break;
                                                        }
                                                    case 0x04:
                                                        {     //LONG
                                                            string bin_Result = "";
                                                            bin_Result = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result.Length < 8)
                                                                bin_Result = "0" + bin_Result;

                                                            string bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            for (int p = 31; p >= 0; p--)
                                                            {
                                                                if (bin_Result[p] == '1')
                                                                    result.addSensor("do" + (32 - p).ToString(), 1);
                                                                else
                                                                    result.addSensor("do" + (32 - p).ToString(), 0);

                                                            }
                                                            break;
                                                        }
                                                }
                                                break;
                                            }
                                        // Tag 0x3N: one signed temperature byte, so 0xF6 reads as
                                        // -10. N = 0 is stored as therm100 and any other N as
                                        // thermN.
                                        case 0x03: //TERM
                                            {
                                                byte term = (byte)(data[i + j++] & 0x0F);
                                                sbyte temp = (sbyte)data[i + j++];

                                                if (term == 0)
                                                    result.addSensor("therm100", temp);
                                                else
                                                    result.addSensor("therm" + term.ToString(), temp);
                                                break;
                                            }
                                        // Tags 0xC0 to 0xDF: the low five bits number the input,
                                        // and two BCD bytes give its value in hundredths. For
                                        // example, 0xC1 0x12 0x34 sets ai1 = 12.34, which is the
                                        // form getMessage writes.
                                        case 0x0C:
                                        case 0x0D:
                                            {
                                                byte ai = (byte)(data[i + j++] & 0x1F);
                                                string ttt = ConvertBCDtoStr(data[i + j++]) + ConvertBCDtoStr(data[i + j++]);
                                                double Sig = (double)double.Parse(ttt) / 100;

                                                result.addSensor("ai" + ai.ToString(), Sig);
                                                break;
                                            }
                                        // Tags 0xE0 to 0xFF: the same input numbering, with a
                                        // four-byte float value instead of BCD.
                                        case 0x0E:
                                        case 0x0F:
                                            {
                                                byte ai = (byte)(data[i + j++] & 0x1F);
                                                byte[] tmp = new byte[4];
                                                tmp[0] = data[i + j++];
                                                tmp[1] = data[i + j++];
                                                tmp[2] = data[i + j++];
                                                tmp[3] = data[i + j++];
                                                float f = BitConverter.ToSingle(tmp, 0);

                                                result.addSensor("ai" + ai.ToString(), f);
                                                break;
                                            }

                                    }

                                    if (tagStart == j)
                                        j = TagCount;
                                }


                                if (TagCount < j)
                                    return null;

                                i += TagCount;
                                break;
                            }
                        // Counter and sensor section, framed like 0x1F. Tags are dispatched on
                        // their high nibble.
                        case 0x5F:
                            {  //Четвёртая секция данных дискретных входов (DI)
                                //W (Tag Count) x 1 B Таблица сенсоров / параметров
                                i++;
                                int TagCount = data[i++];
                                int j = 0;
                                while (j < TagCount)
                                {
                                    int tagStart = j;
                                    switch ((data[i + j] & 0xF0) >> 4)
                                    {
                                        // Tags 0x10 to 0x19: a length byte, then a little-endian
                                        // counter. For example, 0x11 0x02 0x10 0x27 sets cnt1 =
                                        // 10000. Tag 0x1A uses the same layout for rfid1, and tags
                                        // 0x1B to 0x1F consume only the tag byte.
                                        case 0x01:
                                            {  //BML
                                                byte cntTag = (byte)(data[i + j++] & 0x0F);
                                                if (cntTag < 0x0A)
                                                {
                                                    int cntLength = data[i + j++];
                                                    long Info = 0;
                                                    for (int k = 0; k < cntLength; k++)
                                                    {
                                                        // Math.Pow(256, k) is the weight of the k-th byte,
                                                        // least significant first; the sum goes through
                                                        // double before the cast.
                                                        Info += (long)(Math.Pow(256, k) * data[i + j++]);
                                                    }
                                                    result.addSensor("cnt" + cntTag.ToString(), (double)Info);
                                                }
                                                if (cntTag == 0x0A)
                                                {
                                                    int rfidLength = data[i + j++];
                                                    UInt64 Info = 0;
                                                    for (int k = 0; k < rfidLength; k++)
                                                    {
                                                        Info += (ulong)Math.Pow(256, k) * data[i + j++];
                                                    }
                                                    result.addSensorUInt64("rfid1", Info);
                                                }
                                                break;
                                            } //BML

                                        // V3_parsing_can reads its own tag and length bytes and
                                        // returns the offset just past what it consumed, which
                                        // becomes the new j.
                                        case 0x02:
                                            {  //CAN
                                                j = V3_parsing_can(data, result, i, j);
                                                break;
                                            }

                                        case 0x03:
                                            {  //LLS
                                                switch ((byte)(data[i + j++] & 0x0F))
                                                {
                                                    // Only tag 0x35 is decoded, as a little-endian
                                                    // 16-bit level recorded under lls1. Other low
                                                    // nibbles consume only the tag byte.
                                                    case 0x05:
                                                        { //1 Mb /16 bit Absolute value
                                                            result.addSensor("lls1", (data[i + j++] + data[i + j++] * 256));
                                                            break;
                                                        }
                                                }
                                                break;
                                            } //LLS
                                        // Tag 0x4N: level sensor N, two little-endian bytes. This
                                        // is the form getMessage writes for lls1 to lls8.
                                        case 0x04:
                                            {  //LLSX
                                                byte i2 = (byte)(data[i + j++] & 0x0F);
                                                result.addSensor("lls" + i2.ToString(), (data[i + j++] + data[i + j++] * 256));
                                                break;
                                            } //LLSx

                                        // Tags 0x51 to 0x54: extra inputs, expanded into dop_di1
                                        // onward with the same least-significant-bit-first order
                                        // as section 0x4F.
                                        case 0x05:
                                            {
                                                switch ((byte)(data[i + j++] & 0x0F))
                                                {
                                                    case 0x01:
                                                        {     //BYTE 
                                                            string bin_Result = "";
                                                            bin_Result = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result.Length < 8)
                                                                bin_Result = "0" + bin_Result;

                                                            for (int p = 7; p >= 0; p--)
                                                            {
                                                                if (bin_Result[p] == '1')
                                                                    result.addSensor("dop_di" + (8 - p).ToString(), 1);
                                                                else
                                                                    result.addSensor("dop_di" + (8 - p).ToString(), 0);

                                                            }
                                                            break;
                                                        }
                                                    case 0x02:
                                                        {     //INT 
                                                            string bin_Result = "";
                                                            bin_Result = Convert.ToString((data[i + j++]), 2);
                                                            while (bin_Result.Length < 8)
                                                                bin_Result = "0" + bin_Result;

                                                            string bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            for (int p = 15; p >= 0; p--)
                                                            {
                                                                if (bin_Result[p] == '1')
                                                                    result.addSensor("dop_di" + (16 - p).ToString(), 1);
                                                                else
                                                                    result.addSensor("dop_di" + (16 - p).ToString(), 0);

                                                            }
                                                            break;
                                                        }
                                                    case 0x03:
                                                        {   //LONG
                                                            string bin_Result = "";
                                                            // PadLeft(8, '0') produces the same eight-character
                                                            // string as the padding loops in the other branches.
                                                            bin_Result = Convert.ToString(data[i + j++], 2).PadLeft(8, '0');

                                                            string bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2).PadLeft(8, '0');
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2).PadLeft(8, '0');
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            for (int p = 23; p >= 0; p--)
                                                            {
                                                                if (bin_Result[p] == '1')
                                                                    result.addSensor("dop_di" + (24 - p).ToString(), 1);
                                                                else
                                                                    result.addSensor("dop_di" + (24 - p).ToString(), 0);

                                                            }
                                                            break;
                                                        }
                                                    case 0x04:
                                                        {
                                                            string bin_Result = "";
                                                            bin_Result = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result.Length < 8)
                                                                bin_Result = "0" + bin_Result;

                                                            string bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            for (int p = 31; p >= 0; p--)
                                                            {
                                                                if (bin_Result[p] == '1')
                                                                    result.addSensor("dop_di" + (32 - p).ToString(), 1);
                                                                else
                                                                    result.addSensor("dop_di" + (32 - p).ToString(), 0);

                                                            }

                                                            break;
                                                        }
                                                }
                                                break;
                                            }

                                        // Tags 0x61 to 0x64: extra outputs, expanded into dop_do1
                                        // onward with the same bit order.
                                        case 0x06:
                                            {  //DO	Статус цифровых выходов 1-8
                                                byte digital_state = (byte)(data[i + j++] & 0x0F);
                                                switch (digital_state)
                                                {
                                                    case 0x01:
                                                        {     //BYTE 
                                                            string bin_Result = "";
                                                            bin_Result = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result.Length < 8)
                                                                bin_Result = "0" + bin_Result;

                                                            for (int p = 7; p >= 0; p--)
                                                            {
                                                                if (bin_Result[p] == '1')
                                                                    result.addSensor("dop_do" + (8 - p).ToString(), 1);
                                                                else
                                                                    result.addSensor("dop_do" + (8 - p).ToString(), 0);

                                                            }
                                                            break;
                                                        }
                                                    case 0x02:
                                                        {     //INT 
                                                            string bin_Result = "";
                                                            bin_Result = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result.Length < 8)
                                                                bin_Result = "0" + bin_Result;

                                                            string bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            for (int p = 15; p >= 0; p--)
                                                            {
                                                                if (bin_Result[p] == '1')
                                                                    result.addSensor("dop_do" + (16 - p).ToString(), 1);
                                                                else
                                                                    result.addSensor("dop_do" + (16 - p).ToString(), 0);

                                                            }
                                                            break;
                                                        }
                                                    case 0x03:
                                                        {     //LONG
                                                            string bin_Result = "";
                                                            bin_Result = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result.Length < 8)
                                                                bin_Result = "0" + bin_Result;

                                                            string bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            for (int p = 23; p >= 0; p--)
                                                            {
                                                                if (bin_Result[p] == '1')
                                                                    result.addSensor("dop_do" + (24 - p).ToString(), 1);
                                                                else
                                                                    result.addSensor("dop_do" + (24 - p).ToString(), 0);

                                                            }
                                                            break;
                                                        }
                                                    case 0x04:
                                                        {     //LONG
                                                            string bin_Result = "";
                                                            bin_Result = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result.Length < 8)
                                                                bin_Result = "0" + bin_Result;

                                                            string bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            bin_Result2 = "";
                                                            bin_Result2 = Convert.ToString(data[i + j++], 2);
                                                            while (bin_Result2.Length < 8)
                                                                bin_Result2 = "0" + bin_Result2;
                                                            bin_Result = bin_Result2 + bin_Result;
                                                            for (int p = 31; p >= 0; p--)
                                                            {
                                                                if (bin_Result[p] == '1')
                                                                    result.addSensor("dop_do" + (32 - p).ToString(), 1);
                                                                else
                                                                    result.addSensor("dop_do" + (32 - p).ToString(), 0);

                                                            }
                                                            break;
                                                        }
                                                }
                                                break;
                                            }

                                        // Tag 0x7N: a four-byte float recorded as dop_aiN.
                                        case 0x07: //TERM
                                            {
                                                byte ai = (byte)(data[i + j++] & 0x0F);
                                                byte[] tmp = new byte[4];
                                                tmp[0] = data[i + j++];
                                                tmp[1] = data[i + j++];
                                                tmp[2] = data[i + j++];
                                                tmp[3] = data[i + j++];
                                                float f = BitConverter.ToSingle(tmp, 0);
                                                result.addSensor("dop_ai" + ai.ToString(), f);
                                                break;
                                            }
                                        // Tag 0x8N: a signed temperature byte whose number is
                                        // shifted by 15, so 0x81 becomes therm16 and 0x8F therm30.
                                        case 0x08: //TERM
                                            {
                                                byte term = (byte)(data[i + j++] & 0x0F);
                                                sbyte temp = (sbyte)data[i + j++];

                                                result.addSensor("therm" + (term + 15).ToString(), temp);
                                                break;
                                            }
                                    }

                                    if (tagStart == j)
                                        j = TagCount;
                                }



                                if (TagCount < j)
                                    return null;

                                i += TagCount;
                                break;
                            }


                        // Photo section, framed like 0x1F. The name, id, mask and time tags set
                        // values that the data tag (0x50) uses, so they must come before it.
                        // photoName is declared for the whole method, so names accumulate across
                        // photo sections of one frame.
                        case 0x6F:
                            {  //Пятая секция информации о фотографиях
                                //W (Tag Count) x 1 B Таблица сенсоров / параметров
                                i++;
                                int TagCount = data[i++];
                                int photoId = 0;
                                int photoMask = 0;
                                // Defaults used when a tag is absent: id 0, mask 0 and
                                // DateTime.MinValue as the photo time.
                                DateTime photoTime = DateTime.MinValue;
                                int j = 0;
                                while (j < TagCount)
                                {
                                    int tagStart = j;
                                    switch ((data[i + j] & 0xF0) >> 4)
                                    {
                                        case 0x01:
                                            {  //Имя и параметры
                                                // Tag 0x1N is followed by N name characters, one
                                                // byte each, so a name holds at most 15 characters
                                                // per tag.
                                                byte NameLength = (byte)(data[i + j++] & 0x0F);
                                                for(int k =0;k<NameLength;k++)
                                                    photoName += Convert.ToChar(data[i + j++]).ToString();
                                                break;
                                            }
                                        case 0x02:
                                            {  //ID
                                                // Only the exact tag 0x24 is read, followed by a
                                                // four-byte id. Any other 0x2N byte consumes
                                                // nothing, which ends the section through the stall
                                                // check.
                                                if (data[i + j] == (byte)0x24)
                                                {
                                                    j++;
                                                    photoId = ByteConverter.getIntFromLI(data, i + j);
                                                    j += 4;
                                                }

                                                break;
                                            }
                                        case 0x03:
                                            {  //Маска
                                                // Only the exact tag 0x34 is read, with a four-byte
                                                // mask. A mask of 0 is what later makes the data tag
                                                // start a new photo.
                                                if (data[i + j] == (byte)0x34)
                                                {
                                                    j++;
                                                    photoMask = ByteConverter.getIntFromLI(data, i + j);
                                                    j += 4;
                                                }
                                                break;
                                            }

                                        case 0x04:
                                            {  //timestamp
                                                // Only the exact tag 0x44 is read: four
                                                // little-endian bytes of seconds since the Unix
                                                // epoch, as in the navigation date tags.
                                                if (data[i + j] == (byte)0x44)
                                                {
                                                    j++;
                                                    long _unixTimeStamp = data[i + j++] + data[i + j++] * 256 + data[i + j++] * 256 * 256 + data[i + j++] * 256 * 256 * 256;
                                                    System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0);
                                                    photoTime = dt.AddSeconds(_unixTimeStamp);
                                                }
                                                break;
                                            }

                                        case 0x05:
                                            {  //Добавляем данные
                                                // Tag 0x50: every remaining byte of the section is
                                                // photo data. A mask of 0 first starts a new photo
                                                // through ToNewPhoto with the collected time, name
                                                // and id. Then ToAppendPhoto receives the chunk
                                                // together with the mask. j ends equal to TagCount,
                                                // which finishes the section.
                                                if (data[i + j] == (byte)0x50)
                                                {
                                                    j++;
                                                    // Example: with TagCount 200 and the data tag at
                                                    // offset 15, j is 16 after the tag, so the chunk is
                                                    // 200 - 16 = 184 bytes.
                                                    int bufLenth = TagCount - j;
                                                    if(photoMask == 0)
                                                        ToNewPhoto(photoTime, photoName, photoId);

                                                    ToAppendPhoto(data, i + j, bufLenth,photoMask);
                                                    
                                                    j += bufLenth;
                                                }
                                                break;
                                            }
                                    }

                                    if (tagStart == j)
                                        j = TagCount;
                                }



                                if (TagCount < j)
                                    return null;

                                i += TagCount;
                                break;
                            }

                        // Satellite diagnostics section, framed like 0x1F. Each pass of the loop
                        // reads one fixed-order block: the SNR list, the tracked list, two state
                        // bytes and HDOP.
                        case 0x7F:
                            {  //Шестая секция параметров GPS 7.1
                                //W (Tag Count) x 1 B Таблица сенсоров / параметров
                                i++;
                                int TagCount = data[i++];
                                int j = 0;
                                while (j < TagCount)
                                {
                                    int tagStart = j;
                                    //Информация по спутникам
                                    byte SatCount = data[i + j++];
                                    // SatCount counts bytes rather than satellites. Each iteration
                                    // reads an id and an SNR byte and adds 2, so a count of 6
                                    // gives three pairs.
                                    for (int k = 0; k < SatCount; k += 2)
                                    {
                                        byte SatID = (byte)(data[i + j++]);
                                        byte SatSNR = (byte)(data[i + j++]);
                                        // The SNR is BCD, and 255 means no value, recorded as -1.
                                        // A byte that is not valid BCD makes TryParse fail and set
                                        // value to 0.
                                        int value = -1;
                                        if (SatSNR != 255)
                                            int.TryParse(ConvertBCDtoStr(SatSNR), out value);
                                        result.addSensor("debug_vissat_snr_" + ConvertBCDtoStr(SatID), value);
                                    }

                                    // Next comes a count and that many tracked satellite ids. Each
                                    // is recorded as 1 under debug_trksat_ followed by the id's
                                    // two hex digits.
                                    byte SatCount1 = data[i + j++];
                                    for (int k = 0; k < SatCount1; k++)
                                    {
                                        byte SatID = (byte)(data[i + j++]);
                                        result.addSensor("debug_trksat_" + ConvertBCDtoStr(SatID), 1);
                                    }
                                    /*as*/
                                    result.addSensor("debug_bad_sat", (byte)data[i + j++]);

                                    /*ant*/
                                    result.addSensor("debug_gps_ant_state", (byte)data[i + j++]);
                                    /*hdop */
                                    int value1 = 99;
                                    // HDOP is BCD in tenths: 0x25 gives 2.5. 0x99 keeps the
                                    // default 99 and so gives 9.9, the same as parsing it would.
                                    byte dopByte = (byte)data[i + j++];
                                    if (dopByte != 0x99)
                                        int.TryParse(ConvertBCDtoStr(dopByte), out value1);
                                    result.addSensor("debug_hdop", (double)value1 / 10);

                                    // A block always consumes bytes, so this fallback only matters
                                    // if the loop is changed; an overrun is still caught below.
                                    if (tagStart == j)
                                        j = TagCount;
                                }
                                if (TagCount < j)
                                    return null;

                                i += TagCount;
                                break;
                            }

                        // Motion section, framed like 0x1F, read with IntUsed as the byte offset.
                        // For formats not recognised, the low nibble of the tag is the payload
                        // length, so the tag can be skipped: 0x13 skips three bytes.
                        case 0x8F:
                            {  //Седьмая секция параметров ACT-2
                                i++;
                                int TagCount = data[i++];
                                int IntUsed = 0;
                                while (IntUsed < TagCount)
                                {
                                    int tagStart = IntUsed;
                                    byte tt = (byte)((data[i + IntUsed] & 0xF0) >> 4);
                                    // A tag with high nibble 0 marks the end of the useful data;
                                    // the rest of the section is skipped.
                                    if (tt == 0x00)
                                    {
                                        IntUsed = TagCount;
                                        break;
                                    }

                                    switch (tt)
                                    {
                                        case 0x01:
                                            {

                                                byte Tag = (byte)(data[i + IntUsed++] & 0x0F);

                                                switch (Tag)
                                                {
                                                    case 0x08:
                                                    case 0x0C:
                                                        {
                                                            // Tag 0x18 holds the x and y maxima and minima as
                                                            // four signed 16-bit values in hundredths, 8 bytes.
                                                            // Tag 0x1C adds z, 12 bytes in all. For example, a
                                                            // raw 981 gives 9.81.
                                                            result.addSensor("acc_x_max", ((double)ByteConverter.getShortFromLI(data, i + IntUsed))/100);
                                                            IntUsed += 2;
                                                            result.addSensor("acc_x_min", ((double)ByteConverter.getShortFromLI(data, i + IntUsed)) / 100);
                                                            IntUsed += 2;
                                                            result.addSensor("acc_y_max", ((double)ByteConverter.getShortFromLI(data, i + IntUsed)) / 100);
                                                            IntUsed += 2;
                                                            result.addSensor("acc_y_min", ((double)ByteConverter.getShortFromLI(data, i + IntUsed)) / 100);
                                                            IntUsed += 2;
                                                            if (Tag == 0x0C)
                                                            {
                                                                result.addSensor("acc_z_max", ((double)ByteConverter.getShortFromLI(data, i + IntUsed)) / 100);
                                                                IntUsed += 2;
                                                                result.addSensor("acc_z_min", ((double)ByteConverter.getShortFromLI(data, i + IntUsed)) / 100);
                                                                IntUsed += 2;
                                                            }
                                                            break;
                                                        }
                                                    default:
                                                        // Unknown formats are passed over by their size in
                                                        // the low nibble, which keeps the following tags
                                                        // aligned.
                                                        IntUsed += Tag; break;
                                                }
                                                break;
                                            }

                                        case 0x02:
                                            {  //Информация по угловой скорости
                                                // Tag 0x21: one byte in tenths, so 125 gives 12.5.
                                                // Other formats are skipped by their length.
                                                byte Tag = (byte)(data[i + IntUsed++] & 0x0F);
                                                if (Tag == 0x01)
                                                    result.addSensor("asi15_max", (double)data[i + IntUsed++] / 10);
                                                else
                                                    IntUsed += Tag;
                                                break;
                                            }

                                        case 0x03:
                                            {
                                                // Tag 0x33: three one-byte counters in a fixed
                                                // order. Other formats are skipped by their length.
                                                byte Tag = (byte)(data[i + IntUsed++] & 0x0F);
                                                if (Tag == 0x03)
                                                {
                                                    result.addSensor("cnt_acc", (double)data[i + IntUsed++]);
                                                    result.addSensor("cnt_brake", (double)data[i + IntUsed++]);
                                                    result.addSensor("cnt_acc_y", (double)data[i + IntUsed++]);
                                                }
                                                else
                                                    IntUsed += Tag;
                                                break;
                                            }

                                            /*l1m*/
                                        case 0x04:
                                            { //Информация по состоянию
                                                // Tag 0x42: a signed 16-bit act2, replacing the 0
                                                // recorded at the start of the method.
                                                byte Tag = (byte)(data[i + IntUsed++] & 0x0F);
                                                switch (Tag)
                                                {
                                                    case 0x02:
                                                        {
                                                            result.addSensor("act2", ByteConverter.getShortFromLI(data, i + IntUsed));
                                                            IntUsed += 2;
                                                            break;
                                                        }
                                                    default:
                                                        IntUsed += Tag;
                                                        break;
                                                }//switch tag

                                                break;
                                            }
                                        /*u control*/
                                        case 0x05:
                                            {
                                                // Tag 0x56: six bytes, ai11 as 16-bit, ai13 in
                                                // tenths, ai12 as 16-bit, then ai14 in tenths.
                                                byte Tag = (byte)(data[i + IntUsed++] & 0x0F);
                                                switch (Tag)
                                                {
                                                    case 0x06:
                                                        {
                                                            result.addSensor("ai11", ByteConverter.getShortFromLI(data, i + IntUsed));
                                                            IntUsed += 2;
                                                            result.addSensor("ai13", (double)data[i + IntUsed] / 10);
                                                            IntUsed++;
                                                            result.addSensor("ai12", ByteConverter.getShortFromLI(data, i + IntUsed));
                                                            IntUsed += 2;
                                                            result.addSensor("ai14", (double)data[i + IntUsed] / 10);
                                                            IntUsed++;
                                                            break;
                                                        }
                                                    default:
                                                        IntUsed += Tag;
                                                        break;
                                                }
                                                break;
                                            }
                                        /*fuel sens*/
                                        case 0x06:
                                            {
                                                // Tag 0x6F: fifteen bytes in three groups of a
                                                // 16-bit value, a byte in tenths and another 16-bit
                                                // value, giving ai15/ai18/ai21, then ai16/ai19/ai22,
                                                // then ai17/ai20/ai23.
                                                byte Tag = (byte)(data[i + IntUsed++] & 0x0F);
                                                switch (Tag)
                                                {
                                                    case 0x0F:
                                                        {
                                                            result.addSensor("ai15", ByteConverter.getShortFromLI(data, i + IntUsed));
                                                            IntUsed += 2;
                                                            result.addSensor("ai18", (double)data[i + IntUsed] / 10);
                                                            IntUsed++;
                                                            result.addSensor("ai21", ByteConverter.getShortFromLI(data, i + IntUsed));
                                                            IntUsed += 2;
                                                            result.addSensor("ai16", ByteConverter.getShortFromLI(data, i + IntUsed));
                                                            IntUsed += 2;
                                                            result.addSensor("ai19", (double)data[i + IntUsed] / 10);
                                                            IntUsed++;
                                                            result.addSensor("ai22", ByteConverter.getShortFromLI(data, i + IntUsed));
                                                            IntUsed += 2;
                                                            result.addSensor("ai17", ByteConverter.getShortFromLI(data, i + IntUsed));
                                                            IntUsed += 2;
                                                            result.addSensor("ai20", (double)data[i + IntUsed] / 10);
                                                            IntUsed++;
                                                            result.addSensor("ai23", ByteConverter.getShortFromLI(data, i + IntUsed));
                                                            IntUsed += 2;
                                                            break;
                                                        }
                                                    default:
                                                        IntUsed += Tag;
                                                        break;
                                                }//switch tag




                                                break;
                                            }

                                    }

                                    //Если не получилось считать предыдущим парсером - обрезаем 
                                    if (tagStart == IntUsed)
                                        IntUsed = TagCount;
                                }

                                // Tags whose declared sizes run past the section mark it as
                                // malformed, and the record is dropped.
                                if (TagCount < IntUsed)
                                    return null;

                                i += TagCount;
                                break;
                            }

                        // Universal sensor section. The helper sets i itself: to where its records
                        // ended, to the section end on an unknown type, or past the declared
                        // length on an exception.
                        case 0x9F:
                            {
                                ParseUniversalSensorsData(result, data, ref i);
                                break;
                            }

                        // Fixed-order section: a status byte, a sensor byte, one byte that is
                        // skipped, then two optional card blocks.
                        case 0xAF:
                            {   //Секция данных Файлов АСМП-2
                                i++;
                                int TagCount = data[i++];
                                int IntUsed = 0;
                                try
                                {
                                    /*Основная информация*/
                                    bool new_inf = false;
                                    bool old_inf = false;
                                    // Bits 2-3 equal to 2 make act1 valid, taken from bits 0-1.
                                    // Bits 6-7 equal to 2 make act2 valid, taken from bits 4-5.
                                    // For example, 0x86 has bits 6-7 = 2 and bits 4-5 = 0, so act2
                                    // = 0; its bits 2-3 are 1, so act1 is not recorded.
                                    if (((data[i] & 0x0C) >> 2) == 0x02)
                                        new_inf = true;
                                    if (((data[i] & ((0x03) << (2 * 3))) >> (2 * 3)) == 0x02)
                                        old_inf = true;
                                    if (new_inf)
                                        result.addSensor("act1", (data[i] & (0x03))); /* act1*/
                                    if (old_inf)
                                        result.addSensor("act2", ((data[i] & 0x30) >> 4));  /* act2*/

                                    // The next byte gives di10 to di12 from bits 0-2 and di13 from
                                    // bit 4. The byte after it is skipped, since IntUsed then
                                    // moves by 2.
                                    IntUsed++;
                                    /*Данные датчиков*/
                                    result.addSensor("di10", ByteConverter.getBit(data[i + IntUsed], 0));
                                    result.addSensor("di11", ByteConverter.getBit(data[i + IntUsed], 1));
                                    result.addSensor("di12", ByteConverter.getBit(data[i + IntUsed], 2));
                                    result.addSensor("di13", ByteConverter.getBit(data[i + IntUsed], 4)); /*изменен порядок следования битов*/
                                    // Each card block is a flag byte; only 1, with room left in
                                    // the section, introduces data. Any other flag records 0 for
                                    // the card.
                                    IntUsed += 2;

                                    /*RFID 1*/
                                    if ((data[i + IntUsed++] == 0x01) && (TagCount > IntUsed))
                                    {
                                        try
                                        {
                                            // Layout: len1, the code bytes, len2, then the text
                                            // bytes. The two length reads advance IntUsed by two,
                                            // and adding len1 + len2 afterwards steps past both
                                            // payloads.
                                            byte len1 = data[i + IntUsed++];
                                            byte[] data1 = new byte[len1];
                                            for (int j = 0; j < len1; j++)
                                                data1[j] = data[i + IntUsed + j];
                                            byte len2 = data[i + IntUsed++ + len1];
                                            byte[] data2 = new byte[len2];
                                            for (int j = 0; j < len2; j++)
                                                data2[j] = data[i + IntUsed + len1 + j];

                                            Encoding enc2 = Encoding.GetEncoding("UTF-8");
                                            Encoding enc1 = Encoding.GetEncoding("Windows-1251");

                                            if (len1 > 0)
                                                try
                                                {
                                                    byte[] buf1 = Encoding.Convert(enc1, enc2, data1);
                                                    // The numeric card value is characters 3 to 13 of
                                                    // the code text, parsed as UInt64. Text shorter than
                                                    // 14 characters, or with non-digits there, throws
                                                    // and is skipped silently.
                                                    result.addSensorUInt64("rfid2", UInt64.Parse(enc2.GetString(buf1).Substring(3, 11)));
                                                }
                                                catch { }

                                            if (len2 > 0)
                                                try
                                                {
                                                    byte[] buf1 = Encoding.Convert(enc1, enc2, data2);
                                                    result.addSensor("sometext1", enc2.GetString(buf1));
                                                }
                                                catch { }

                                            // Moves past both payloads so that the second card
                                            // block's flag is read next.
                                            IntUsed += len1 + len2;
                                        }
                                        catch { }
                                    }
                                    else
                                        result.addSensorUInt64("rfid2", 0);



                                    /*RFID 2*/
                                    if ((data[i + IntUsed++] == 0x01) && ( TagCount > IntUsed))
                                    {
                                        // The second card block has the same layout and is stored
                                        // as rfid3 and sometext2.
                                        try
                                        {
                                            byte len1 = data[i + IntUsed++];
                                            byte[] data1 = new byte[len1];
                                            for (int j = 0; j < len1; j++)
                                                data1[j] = data[i + IntUsed + j];
                                            byte len2 = data[i + IntUsed++ + len1];
                                            byte[] data2 = new byte[len2];
                                            for (int j = 0; j < len2; j++)
                                                data2[j] = data[i + IntUsed + len1 + j];

                                            Encoding enc2 = Encoding.GetEncoding("UTF-8");
                                            Encoding enc1 = Encoding.GetEncoding("Windows-1251");

                                            if (len1 > 0)
                                                try
                                                {
                                                    byte[] buf1 = Encoding.Convert(enc1, enc2, data1);
                                                    result.addSensorUInt64("rfid3", UInt64.Parse(enc2.GetString(buf1).Substring(3, 11)));
                                                }
                                                catch { }


                                            if (len2 > 0)
                                                try
                                                {
                                                    byte[] buf1 = Encoding.Convert(enc1, enc2, data2);
                                                    result.addSensor("sometext2", enc2.GetString(buf1));
                                                }
                                                catch { }

                                            IntUsed += len1 + len2;
                                        }
                                        catch { }
                                    }
                                    else
                                        result.addSensorUInt64("rfid3", 0);

                                }
                                catch { }
                                // All errors in this section are swallowed, so only this length
                                // check can reject the record.
                                if (TagCount < IntUsed)
                                    return null;

                                i += TagCount;
                                break;
                            }

                        // CAN section: each tag's high nibble is the value number and its low
                        // nibble the size, 1 to 6 bytes little-endian. For example, 0x32 0x10 0x27
                        // sets can3 = 10000. Any other size consumes only the tag byte, so the
                        // loop always advances.
                        case 0xCF:
                            {  //Восьмая секция параметров CAN
                                i++;
                                int TagCount = data[i++];
                                int IntUsed = 0;
                                while (IntUsed < TagCount)
                                {
                                    #region
                                    byte CAN_Num = (byte)((data[i + IntUsed] & 0xF0) >> 4);

                                    byte Tag = (byte)(data[i + IntUsed++] & 0x0F);

                                    if (Tag == 0x01)
                                        result.addSensorUInt64("can" + CAN_Num.ToString(), (data[i + IntUsed++]));

                                    if (Tag == 0x02)
                                        result.addSensorUInt64("can" + CAN_Num.ToString(), (uint)(data[i + IntUsed++] + data[i + IntUsed++] * 256));

                                    if (Tag == 0x03)
                                        result.addSensorUInt64("can" + CAN_Num.ToString(), (uint)(data[i + IntUsed++] + data[i + IntUsed++] * 256 + data[i + IntUsed++] * 256 * 256));

                                    if (Tag == 0x04)
                                        result.addSensorUInt64("can" + CAN_Num.ToString(), (uint)(data[i + IntUsed++] + data[i + IntUsed++] * 256 + data[i + IntUsed++] * 256 * 256 + data[i + IntUsed++] * 256 * 256 * 256));

                                    // Sizes 5 and 6 use ulong arithmetic, since weights of 256^4
                                    // and above do not fit in int.
                                    if (Tag == 0x05)
                                        result.addSensorUInt64("can" + CAN_Num.ToString(), data[i + IntUsed++] + data[i + IntUsed++] * 256ul + data[i + IntUsed++] * 256ul * 256ul + data[i + IntUsed++] * 256ul * 256ul * 256ul + data[i + IntUsed++] * 256ul * 256ul * 256ul * 256ul);

                                    if (Tag == 0x06)
                                        result.addSensorUInt64("can" + CAN_Num.ToString(), data[i + IntUsed++] + data[i + IntUsed++] * 256ul + data[i + IntUsed++] * 256ul * 256ul + data[i + IntUsed++] * 256ul * 256ul * 256ul + data[i + IntUsed++] * 256ul * 256ul * 256ul * 256ul + data[i + IntUsed++] * 256ul * 256ul * 256ul * 256ul * 256ul);
                                    #endregion
                                }

                                if (TagCount < IntUsed)
                                    return null;

                                i += TagCount;
                                break;
                            }

                        // Bluetooth sensor section. As with 0x9F, the helper moves i to the next
                        // section.
                        case 0xDF:
                            {
                                #region
                                ParseBleData(result, data, ref i);
                                #endregion
                            }
                            break;

                        // This section has a fixed layout, and its helper also moves i past the
                        // section.
                        case 0xEF:
                            {
                                #region
                                ParseMovonMdas9Data(result, data, ref i);
                                #endregion
                            }
                            break;

                        // Unknown section ids are skipped by their length byte, which keeps the
                        // parser aligned on the next section.
                        default:
                            {  //Неизвестная секция
                                i++;
                                int tmpLength = data[i++];
                                i += tmpLength;
                                break;
                            }
                    }
                    // A section that left i where it began would be read again forever, so the
                    // record is dropped.
                    if (sectionStart == i)
                        return null;
                }
                // Unless some navigation tag reported fix state 3, sat is recorded as 0.
                if (sat == false)
                    result.addSensor("sat", 0);

            }
            catch (Exception ex)
            {
                // Any out-of-range index or parse failure in any section drops the whole record.
                ToLog("razbor_fort_v3_1 error", ex);
                return null;
            }

            return result;
        }

        /// <summary>
        /// Converts DDMM.mmmm to decimal degrees, keeping the sign. For example, 5545.5 gives 55 +
        /// 45.5 / 60 ≈ 55.758333, and -5545.5 gives the negative. getMessage applies the inverse
        /// before sending.
        /// </summary>
        private double ConvertFromFortLatLon(double value)
        {
            double absValue = Math.Abs(value);
            int degrees = (int)(absValue / 100);
            absValue -= degrees * 100;
            absValue = degrees + absValue / 60;
            return value < 0 ? -1 * absValue : absValue;
        }

        /// <summary>
        /// Decodes one CAN summary tag at data[lenD + l5f]: the low nibble picks the format and the
        /// next byte is the payload length. Returns the offset past what was read. Other formats,
        /// and format 1 with a length other than 20 or 28, consume only the tag and length bytes.
        /// </summary>
        private static int V3_parsing_can(byte[] data, MTInfo paket, int lenD, int l5f)
        {
            byte tag = (byte)(data[lenD + l5f++] & 0x0F);
            int go8len = data[lenD + l5f++];
            if (tag == 0x01)
            {
                // Lengths 28 and 20 decode the same fields in the same order.
                if (go8len == 28)
                {
                    paket.addSensor("can_speed", (double)data[lenD + l5f++]);
                    paket.addSensor("can_gas", (double)data[lenD + l5f++]);
                    // Six BCD bytes make twelve digits in tenths. For example, 00 00 00 01 23 45
                    // gives 12345 / 10 = 1234.5.
                    string tmp = ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]);
                    paket.addSensor("can_drt", double.Parse(tmp) / 10);
                    byte usl = (byte)data[lenD + l5f++];
                    // A tank level of 0 is left out rather than recorded.
                    if (usl > 0)
                    {
                        paket.addSensor("can_tank1", (double)usl);
                    }
                    tmp = ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]);
                    // Two BCD bytes give the rpm in whole units: 0x12 0x34 gives 1234.
                    paket.addSensor("can_rpm", (double)int.Parse(tmp));
                    // A four-byte weight block. When its first byte is nonzero, the high nibble
                    // numbers the weight sensor, and the next three bytes, high byte first, give
                    // the value in tenths. The block is skipped either way.
                    if (data[lenD + l5f] != 0)
                    {
                        try
                        {
                            int sm = data[lenD + l5f + 1] * 256 * 256 + data[lenD + l5f + 2] * 256 + data[lenD + l5f + 3];
                            paket.addSensor("can_weight" + (((data[lenD + l5f] & 0xF0) >> 4)).ToString(), sm / 10.0);
                        }
                        catch { }
                        l5f++; l5f++; l5f++; l5f++;
                    }
                    else
                    {
                        l5f++; l5f++; l5f++; l5f++;
                    }
                    tmp = ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]);
                    // Engine hours and distance are each twelve BCD digits in hundredths.
                    paket.addSensor("can_mh", double.Parse(tmp) / 100);
                    tmp = ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]);
                    paket.addSensor("can_dist", double.Parse(tmp) / 100);
                    // Coolant temperature is offset by 40, so a byte of 130 gives 90 and a byte of
                    // 0 gives -40.
                    paket.addSensor("can_eng_temp", (double)(data[lenD + l5f++] - 40));
                }
                if (go8len == 20)
                {
                    paket.addSensor("can_speed", (double)data[lenD + l5f++]);
                    paket.addSensor("can_gas", (double)data[lenD + l5f++]);
                    string tmp = ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]);
                    paket.addSensor("can_drt", double.Parse(tmp) / 10);
                    byte usl = (byte)data[lenD + l5f++];
                    if (usl > 0)
                    {
                        paket.addSensor("can_tank1", (double)usl);
                    }
                    tmp = ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]);
                    paket.addSensor("can_rpm", (double)int.Parse(tmp));
                    if (data[lenD + l5f] != 0)
                    {
                        try
                        {
                            int sm = data[lenD + l5f + 1] * 256 * 256 + data[lenD + l5f + 2] * 256 + data[lenD + l5f + 3];
                            paket.addSensor("can_weight" + (((data[lenD + l5f] & 0xF0) >> 4)).ToString(), sm / 10.0);
                        }
                        catch { }

                        l5f++; l5f++; l5f++; l5f++;
                    }
                    else
                    {
                        l5f++; l5f++; l5f++; l5f++;
                    }
                    tmp = ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]);
                    paket.addSensor("can_mh", double.Parse(tmp) / 100);
                    tmp = ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]) + ConvertBCDtoStr(data[lenD + l5f++]);
                    paket.addSensor("can_dist", double.Parse(tmp) / 100);
                    paket.addSensor("can_eng_temp", (double)(data[lenD + l5f++] - 40));
                }
            }
            // Format 2: a flag byte tells which groups follow, in bit order 7 down to 0.
            if (tag == 0x02)
            {
                int start = l5f;
                byte b1 = data[lenD + l5f++];
                // Bit 7: a speed byte, rpm as little-endian 16-bit, then temperature offset by 40.
                if ((b1 & ((0x01) << (7))) > 0)
                {
                    paket.addSensor("can_speed", (double)data[lenD + l5f++]);
                    int rpm = data[lenD + l5f++] + data[lenD + l5f++] * 256;
                    paket.addSensor("can_rpm", (double)rpm);
                    paket.addSensor("can_eng_temp", (double)(data[lenD + l5f++] - 40));
                }
                // Bits 6, 5 and 4 each add a little-endian 32-bit value, divided by 2, 20 and 200
                // respectively.
                if ((b1 & ((0x01) << (6))) > 0)
                {
                    uint tmp = (uint)(data[lenD + l5f++] + data[lenD + l5f++] * 256 + data[lenD + l5f++] * 256 * 256 + data[lenD + l5f++] * 256 * 256 * 256);
                    paket.addSensor("can_drt", (double)tmp / 2);
                }
                if ((b1 & ((0x01) << (5))) > 0)
                {
                    uint tmp = (uint)(data[lenD + l5f++] + data[lenD + l5f++] * 256 + data[lenD + l5f++] * 256 * 256 + data[lenD + l5f++] * 256 * 256 * 256);
                    paket.addSensor("can_mh", (double)tmp / 20);
                }
                if ((b1 & ((0x01) << (4))) > 0)
                {
                    uint tmp = (uint)(data[lenD + l5f++] + data[lenD + l5f++] * 256 + data[lenD + l5f++] * 256 * 256 + data[lenD + l5f++] * 256 * 256 * 256);
                    paket.addSensor("can_dist", (double)tmp / 200);
                }
                // Bits 1-3 count the tank bytes that follow (0 to 7), each multiplied by 0.4. For
                // example, flag 0x85 gives (0x85 >> 1) & 7 = 2 tanks, with bits 7 and 0 also set.
                byte tizik = (byte)((b1 >> 1) & 7);
                for (int i = 1; i <= tizik; i++)
                {
                    paket.addSensor("can_tank" + i.ToString(), ((double)data[lenD + l5f++]) * 0.4);
                }
                // Bit 0: the rest of the payload, up to go8len bytes counted from the flag byte,
                // is 3-byte little-endian weights in halves, numbered from can_weight1.
                if ((b1 & ((0x01) << (0))) > 0)
                {
                    int lvs = 1;
                    while (l5f - start < go8len)
                    {
                        int lwes;
                        try
                        {
                            lwes = data[lenD + l5f++] + data[lenD + l5f++] * 256 + data[lenD + l5f++] * 256 * 256;
                            paket.addSensor("can_weight" + (lvs++).ToString(), (double)lwes / 2);
                        }
                        catch { }
                    }
                }
            }
            // The returned offset lets section 0x5F continue right after this tag.
            return l5f;
        }

        /// <summary>
        /// Returns the first of rfid1 to rfid9 that has a value, treating NaN from getSensorValue
        /// as absent, so rfid1 wins over rfid2.
        /// </summary>
        private double GetRfid(MTInfo mtInfo)
        {
            for (int i = 1; i < 10; i++)
            {
                double val = mtInfo.getSensorValue("rfid" + i);
                if (!double.IsNaN(val))
                    return val;
            }
            return double.NaN;
        }

        /// <summary>
        /// Encodes each record as one type-4 frame and concatenates the frames. Each frame has the
        /// header DA 04 0B, a length, a header type, the IMEI when it changes, sections 0x1F, 0x3F,
        /// 0x2F, 0x4F and 0x5F (empty ones removed), a CRC and the next mc value. If any record
        /// throws, the whole batch returns null.
        /// </summary>
        public override byte[] getMessage(List<MTInfo> pakets)
        {
            List<byte> paket = new List<byte>();
            string oldImei = "";
            foreach (MTInfo mtInfo in pakets)
            {
                try
                {
                    int startPaket = paket.Count;
                    // nosat becomes true when sat exceeds 3. When true, the full navigation tag is
                    // written; when false, the status-section date and a 0x21 fix tag are written
                    // instead.
                    double d = mtInfo.getSensorValue("sat");
                    bool nosat = false;
                    if (!double.IsNaN(d))
                    {
                        if (d > 3)
                            nosat = true;
                    }

                    double d1 = double.NaN;
                    paket.Add(0xDA);
                    paket.Add(0x04);
                    paket.Add(0x0B);
                    // Placeholders for the big-endian length, filled in once the frame body is
                    // complete.
                    paket.Add(0);
                    paket.Add(0);
                    bool newParavoz = false;
                    // The first record gets an IMEI-bearing header.
                    if (string.IsNullOrEmpty(oldImei))
                    {
                        newParavoz = true;
                        oldImei = mtInfo.IMEI;
                    }

                    // After that, a new header with the IMEI is sent only when a non-empty IMEI
                    // differs from the previous one; an empty IMEI keeps the previous one.
                    if (!string.IsNullOrEmpty(mtInfo.IMEI) && mtInfo.IMEI != oldImei)
                    {
                        oldImei = mtInfo.IMEI;
                        newParavoz = true;
                    }

                    // bb = 1 selects 0x5E or 0x5B, and anything else selects 0x5D or 0x5A,
                    // matching how ProcessData and Razbor_Fort_v3_1 read them.
                    d1 = mtInfo.getSensorValue("bb");
                    if (d1 == 1)
                    {
                        if (newParavoz)
                            paket.Add(0x5E);
                        else
                            paket.Add(0x5B);
                    }
                    else
                    {
                        if (newParavoz)
                            paket.Add(0x5D);
                        else
                            paket.Add(0x5A);
                    }


                    // The IMEI is padded to 15 digits and packed as BCD behind a zero digit, the
                    // inverse of Substring(1) in checkProtocol. For example, "123456789012345"
                    // gives 01 23 45 67 89 01 23 45.
                    string stringIMEI = mtInfo.IMEI.PadLeft(15, '0');
                    if (newParavoz)
                    {
                        paket.Add(ConvertStrtoBCD("0" + stringIMEI.Substring(0, 1)));
                        paket.Add(ConvertStrtoBCD(stringIMEI.Substring(1, 2)));
                        paket.Add(ConvertStrtoBCD(stringIMEI.Substring(3, 2)));
                        paket.Add(ConvertStrtoBCD(stringIMEI.Substring(5, 2)));
                        paket.Add(ConvertStrtoBCD(stringIMEI.Substring(7, 2)));
                        paket.Add(ConvertStrtoBCD(stringIMEI.Substring(9, 2)));
                        paket.Add(ConvertStrtoBCD(stringIMEI.Substring(11, 2)));
                        paket.Add(ConvertStrtoBCD(stringIMEI.Substring(13, 2)));
                    }
                    paket.Add(0x1F);       //Первая секция
                    // go7len counts the section's bytes and is written at go7pos afterwards. It is
                    // a byte, so a section must stay under 256 bytes.
                    byte go7len = 0;
                    int go7pos = paket.Count;
                    paket.Add(0);

                    if (!nosat)
                    {
                        // Written as BCD day, month, year, hour, minute and second, the layout of
                        // tag 0x16 in the decoder.
                        paket.Add(0x16);         //2.1 - дата 
                        paket.Add(ConvertStrtoBCD(mtInfo.MTDate.ToString("dd")));
                        paket.Add(ConvertStrtoBCD(mtInfo.MTDate.ToString("MM")));
                        paket.Add(ConvertStrtoBCD(mtInfo.MTDate.ToString("yy")));
                        paket.Add(ConvertStrtoBCD(mtInfo.MTDate.ToString("HH")));
                        paket.Add(ConvertStrtoBCD(mtInfo.MTDate.ToString("mm")));
                        paket.Add(ConvertStrtoBCD(mtInfo.MTDate.ToString("ss")));
                        go7len += 7;
                    }

                    d1 = mtInfo.getSensorValue("caseopen");
                    if (!double.IsNaN(d1))
                    {
                        // Only the tag byte is written. The decoder reads its low nibble, 1, as
                        // the caseopen value.
                        paket.Add(0x21);         // 2.2.2 - состояние корпуса
                        go7len += 1;
                    }

                    d1 = mtInfo.getSensorValue("state");
                    if (!double.IsNaN(d1))
                    {
                        // The smallest of the 1- to 4-byte forms is chosen, little-endian. For
                        // example, 300 gives 0x32 0x2C 0x01.
                        int che = (int)d1;
                        if (che <= 255)
                        {
                            paket.Add(0x31);
                            paket.Add((byte)che);
                            go7len += 2;
                        }
                        else if (che > 255 && che <= 65535)
                        {
                            paket.Add(0x32);
                            paket.Add((byte)che);
                            paket.Add((byte)(che >> 8));
                            go7len += 3;
                        }
                        else if (che > 65535 && che <= (16777215))
                        {
                            paket.Add(0x33);
                            paket.Add((byte)che);
                            paket.Add((byte)(che >> 8));
                            paket.Add((byte)(che >> 16));
                            go7len += 4;
                        }
                        else if (che > 16777215)
                        {
                            paket.Add(0x34);
                            paket.Add((byte)che);
                            paket.Add((byte)(che >> 8));
                            paket.Add((byte)(che >> 16));
                            paket.Add((byte)(che >> 24));
                            go7len += 5;
                        }
                    }

                    // act is encoded the same way, with tags 0x41 to 0x44.
                    d1 = mtInfo.getSensorValue("act");
                    if (!double.IsNaN(d1))
                    {
                        int che = (int)d1;
                        if (che <= 255)
                        {
                            paket.Add(0x41);
                            paket.Add((byte)che);
                            go7len += 2;
                        }
                        else if (che > 255 && che <= 65535)
                        {
                            paket.Add(0x42);
                            paket.Add((byte)che);
                            paket.Add((byte)(che >> 8));
                            go7len += 3;
                        }
                        else if (che > 65535 && che <= (16777215))
                        {
                            paket.Add(0x43);
                            paket.Add((byte)che);
                            paket.Add((byte)(che >> 8));
                            paket.Add((byte)(che >> 16));
                            go7len += 4;
                        }
                        else if (che > 16777215)
                        {
                            paket.Add(0x44);
                            paket.Add((byte)che);
                            paket.Add((byte)(che >> 8));
                            paket.Add((byte)(che >> 16));
                            paket.Add((byte)(che >> 24));
                            go7len += 5;
                        }
                    }

                    d1 = mtInfo.getSensorValue("extpwr");
                    if (!double.IsNaN(d1))
                    {
                        // Volts become four BCD digits in hundredths, capped at 99.99. For
                        // example, 12.34 gives "1234", that is 0x12 0x34, and 5.1 gives "0510",
                        // that is 0x05 0x10.
                        double x = (d1 * 100);
                        x = Math.Round(x);
                        if (x > 9999) x = 9999;
                        string tt = x.ToString();
                        while (tt.Length < 4)
                            tt = "0" + tt;

                        paket.Add(0x62);         // 2.2.6
                        paket.Add(ConvertStrtoBCD(tt.Substring(0, 2)));
                        paket.Add(ConvertStrtoBCD(tt.Substring(2, 2)));
                        go7len += 3;
                    }

                    d1 = mtInfo.getSensorValue("intpwr");
                    if (!double.IsNaN(d1))
                    {
                        double x = (d1 * 100);
                        x = Math.Round(x);
                        if (x > 9999) x = 9999;
                        string tt = x.ToString();
                        while (tt.Length < 4)
                            tt = "0" + tt;
                        paket.Add(0x52);        // 2.2.5
                        paket.Add(ConvertStrtoBCD(tt.Substring(0, 2)));
                        paket.Add(ConvertStrtoBCD(tt.Substring(2, 2)));
                        go7len += 3;
                    }

                    // An empty section loses both its id and its length byte, so no zero-length
                    // section is sent.
                    if (go7len == 0)
                        paket.RemoveRange(go7pos - 1, 2);
                    else
                        paket[go7pos] = go7len;

                    // Network section; it is removed below when neither wifi nor gsm has a value.
                    paket.Add(0x3F);       //2-я секция
                    go7len = 0;
                    go7pos = paket.Count;
                    paket.Add(0);

                    d1 = mtInfo.getSensorValue("wifi");
                    if (!double.IsNaN(d1))
                    {
                        // One raw byte follows the tag, which the decoder reads back as a signed
                        // value.
                        paket.Add(0x31);         // 2.3.3 - wifi
                        paket.Add((byte)d1);
                        go7len += 2;
                    }

                    d1 = mtInfo.getSensorValue("gsm");
                    if (!double.IsNaN(d1))
                    {
                        // The percentage goes back to a level of 0 to 31, truncated: 100 gives 31
                        // and 50 gives 15.5, sent as 15.
                        double x = (d1 * 31d / 100d);
                        byte tmp = (byte)x;
                        if (tmp > 31)
                            tmp = 31;
                        paket.Add((byte)(0xC0 + tmp));
                        go7len++;
                    }

                    if (go7len == 0)
                        paket.RemoveRange(go7pos - 1, 2);
                    else
                        paket[go7pos] = go7len;

                    // Navigation section. It always holds a fix tag and the date, so it is never
                    // removed.
                    paket.Add(0x2F);       // 3-я секция
                    go7len = 0;
                    go7pos = paket.Count;
                    paket.Add(0);        // размер секции

                    // The fix tag 0x23 reports state 3 and is followed by tag 0x42 with 14 binary
                    // bytes. Otherwise only 0x21, state 1, is written.
                    if (nosat)
                    {  //coo. nav. valid
                        paket.Add(0x23); // 2.2.3 NAV Основная информация о координатах и основных параметрах навигации
                        go7len++;
                        paket.Add(0x42);
                        d1 = mtInfo.getSensorValue("lat");
                        if (double.IsNaN(d1))
                            d1 = 0;
                        // Decimal degrees go back to DDMM.mmmm: 55.758333 gives 5500 + 0.758333 *
                        // 60 = 5545.5. The int cast truncates toward zero, so a negative value
                        // keeps its sign in both parts.
                        d1 = ((int)d1) * 100 + (d1 - (int)d1) * 60;
                        byte[] tmp = BitConverter.GetBytes((float)d1);
                        paket.Add(tmp[0]);
                        paket.Add(tmp[1]);
                        paket.Add(tmp[2]);
                        paket.Add(tmp[3]);
                        d1 = mtInfo.getSensorValue("lon");
                        if (double.IsNaN(d1))
                            d1 = 0;
                        d1 = ((int)d1) * 100 + (d1 - (int)d1) * 60;
                        tmp = BitConverter.GetBytes((float)d1);
                        paket.Add(tmp[0]);
                        paket.Add(tmp[1]);
                        paket.Add(tmp[2]);
                        paket.Add(tmp[3]);
                        d1 = mtInfo.getSensorValue("speed");
                        if (double.IsNaN(d1))
                            d1 = 0;
                        // Speed goes out in tenths as a little-endian 16-bit value, so 12.3 gives
                        // 123; course and altitude are whole units.
                        d1 *= 10;
                        int itmp = (int)d1;
                        paket.Add((byte)itmp);
                        paket.Add((byte)(itmp >> 8));
                        d1 = mtInfo.getSensorValue("angle");
                        if (double.IsNaN(d1))
                            d1 = 0;
                        itmp = (int)d1;
                        paket.Add((byte)itmp);
                        paket.Add((byte)(itmp >> 8));
                        d1 = mtInfo.getSensorValue("alt");
                        if (double.IsNaN(d1))
                            d1 = 0;
                        itmp = (int)d1;
                        paket.Add((byte)itmp);
                        paket.Add((byte)(itmp >> 8));
                        // Counts the 0x42 tag and its 14 bytes; the 0x23 tag was counted when it
                        // was added.
                        go7len += 15;
                    }
                    else
                    {  //coo. nav. invalid
                        // Fix state 1 tells the decoder there is no position; the record's sat
                        // value is then 3 or less, or missing.
                        paket.Add(0x21);
                        go7len++;
                    }

                    // The date is always present here, even when the status section carries it
                    // too.
                    paket.Add(0x16);         //2.1 - дата
                    paket.Add(ConvertStrtoBCD(mtInfo.MTDate.ToString("dd")));
                    paket.Add(ConvertStrtoBCD(mtInfo.MTDate.ToString("MM")));
                    paket.Add(ConvertStrtoBCD(mtInfo.MTDate.ToString("yy")));
                    paket.Add(ConvertStrtoBCD(mtInfo.MTDate.ToString("HH")));
                    paket.Add(ConvertStrtoBCD(mtInfo.MTDate.ToString("mm")));
                    paket.Add(ConvertStrtoBCD(mtInfo.MTDate.ToString("ss")));
                    go7len += 7;

                    d1 = mtInfo.getSensorValue("vissat");
                    if (!double.IsNaN(d1))
                    {
                        // Counts above 31 are capped, because the count shares the tag byte's low
                        // five bits.
                        byte tmp = (byte)d1;
                        if (tmp > 31)
                            tmp = 31;
                        paket.Add((byte)(0xC0 + tmp));
                        go7len++;
                    }

                    d1 = mtInfo.getSensorValue("sat");
                    if (!double.IsNaN(d1))
                    {
                        byte tmp = (byte)d1;
                        if (tmp > 31)
                            tmp = 31;
                        paket.Add((byte)(0xE0 + tmp));
                        go7len++;
                    }

                    d1 = mtInfo.getSensorValue("dist");
                    if (!double.IsNaN(d1))
                    {
                        // Tag 0x60 followed by a four-byte float, the format the decoder reads as
                        // dist.
                        paket.Add(0x60);
                        go7len += 5;
                        byte[] tmp = BitConverter.GetBytes((float)d1);
                        paket.Add(tmp[0]);
                        paket.Add(tmp[1]);
                        paket.Add(tmp[2]);
                        paket.Add(tmp[3]);
                    }

                    paket[go7pos] = go7len;

                    // Input and output section; it is removed below when nothing was added.
                    paket.Add(0x4F);       // 4-я секция
                    go7len = 0;
                    go7pos = paket.Count;
                    paket.Add(0);        // размер секции

                    // Inputs and outputs are written only when a sensor named exactly "di" exists.
                    // Each set is 16 bits, least significant bit first, in the layout the decoder
                    // reads for tags 0x12 and 0x22.
                    int di = 16;
                    if (double.IsNaN(mtInfo.getSensorValue("di")))
                        di = 0;

                    if (di > 0)
                    {
                        byte di1 = 0, di2 = 0;
                        paket.Add(0x12);      // 1/12 - 8byte
                        go7len += 3;
                        for (int k = 1; k <= di; k++)
                        {
                            if (k <= 8)
                            {
                                byte tmp = 0x00;
                                if (mtInfo.getSensorValue("di" + k.ToString()) == 1)
                                    tmp = (byte)((0x01) << (k - 1));
                                di1 |= tmp;
                            }

                            if ((k > 8) && (k <= 16))
                            {
                                byte tmp = 0x00;
                                if (mtInfo.getSensorValue("di" + k.ToString()) == 1)
                                    tmp = (byte)((0x01) << (k - 9));
                                di2 |= tmp;
                            }

                        }
                        paket.Add(di1);
                        paket.Add(di2);
                    }

                    // The output block is gated on the same "di" sensor as the inputs.
                    di = 16;
                    if (double.IsNaN(mtInfo.getSensorValue("di")))
                        di = 0;
                    if (di > 0)
                    {
                        byte do1 = 0, do2 = 0;
                        paket.Add(0x22);      // 2/2 - 8byte
                        go7len += 3;
                        for (int k = 1; k <= di; k++)
                        {
                            if (k <= 8)
                            {
                                byte tmp = 0x00;
                                if (mtInfo.getSensorValue("do" + k.ToString()) == 1)
                                    tmp = (byte)((0x01) << (k - 1));
                                do1 |= tmp;
                            }

                            if ((k > 8) && (k <= 16))
                            {
                                byte tmp = 0x00;
                                if (mtInfo.getSensorValue("do" + k.ToString()) == 1)
                                    tmp = (byte)((0x01) << (k - 9));
                                do2 |= tmp;
                            }

                        }
                        paket.Add(do1);
                        paket.Add(do2);
                    }

                    for (int k = 1; k <= 2; k++)
                    {
                        d1 = mtInfo.getSensorValue("ai" + k.ToString());
                        if (!double.IsNaN(d1))
                        {
                            // Tags 0xC1 and 0xC2, each with four BCD digits in hundredths, like
                            // the power values.
                            paket.Add((byte)(0xC0 + k));     // 4.3/k - 16bit
                            go7len += 3;
                            double x = (d1 * 100);
                            x = Math.Round(x);
                            if (x > 9999) x = 9999;
                            string tt = x.ToString();
                            while (tt.Length < 4)
                                tt = "0" + tt;
                            paket.Add(ConvertStrtoBCD(tt.Substring(0, 2)));
                            paket.Add(ConvertStrtoBCD(tt.Substring(2, 2)));
                        }
                    }

                    for (int k = 1; k <= 4; k++)
                    {
                        d1 = mtInfo.getSensorValue("therm" + k.ToString());
                        if (!double.IsNaN(d1))
                        {
                            // Tags 0x31 to 0x34, each followed by one rounded temperature byte.
                            paket.Add((byte)(0x30 + k));
                            go7len += 2;
                            paket.Add((byte)Math.Round(d1));
                        }
                    }

                    if (go7len == 0)
                        paket.RemoveRange(go7pos - 1, 2);
                    else
                        paket[go7pos] = go7len;


                    // Counter section; it is removed below when nothing was added.
                    paket.Add(0x5F);       // 5-я секция bml
                    go7len = 0;
                    go7pos = paket.Count;
                    paket.Add(0);        // размер секции

                    // Tags 0x11 to 0x14, then a size byte and 1 to 6 little-endian bytes chosen by
                    // magnitude. For example, 70000 (0x011170) gives 0x03, 0x70, 0x11, 0x01.
                    for (int k = 1; k <= 4; k++)
                    {
                        d1 = mtInfo.getSensorValue("cnt" + k.ToString());
                        if (!double.IsNaN(d1))
                        {
                            paket.Add((byte)(0x10 + k));
                            long x = (long)d1;
                            if (x <= 255)
                            {
                                paket.Add(0x01);
                                paket.Add((byte)(x));
                                go7len += 3;
                            }
                            else if (x <= 65535)
                            {
                                paket.Add(0x02);
                                paket.Add((byte)(x));
                                paket.Add((byte)(x >> 8));
                                go7len += 4;
                            }
                            else if (x <= 16777215)
                            {
                                paket.Add(0x03);
                                paket.Add((byte)(x));
                                paket.Add((byte)(x >> 8));
                                paket.Add((byte)(x >> 16));
                                go7len += 5;
                            }
                            else if (x <= 4294967295)
                            {
                                paket.Add(0x04);
                                paket.Add((byte)(x));
                                paket.Add((byte)(x >> 8));
                                paket.Add((byte)(x >> 16));
                                paket.Add((byte)(x >> 24));
                                go7len += 6;
                            }
                            else if (x <= 1099511627775)
                            {
                                paket.Add(0x05);
                                paket.Add((byte)(x));
                                paket.Add((byte)(x >> 8));
                                paket.Add((byte)(x >> 16));
                                paket.Add((byte)(x >> 24));
                                paket.Add((byte)(x >> 32));
                                go7len += 7;
                            }
                            else
                            {
                                paket.Add(0x06);
                                paket.Add((byte)(x));
                                paket.Add((byte)(x >> 8));
                                paket.Add((byte)(x >> 16));
                                paket.Add((byte)(x >> 24));
                                paket.Add((byte)(x >> 32));
                                paket.Add((byte)(x >> 40));
                                go7len += 8;
                            }
                        }
                    }

                    // Tag 0x1A carries the first available rfid value in 1 to 8 bytes, in the same
                    // size-prefixed form as the counters.
                    d1 = GetRfid(mtInfo);
                    if (!double.IsNaN(d1))
                    {
                        paket.Add(0x1A);
                        UInt64 x = (UInt64)d1;
                        if (x <= 255)
                        {
                            paket.Add(0x01);
                            paket.Add((byte)(x));
                            go7len += 3;
                        }
                        else if (x <= 65535)
                        {
                            paket.Add(0x02);
                            paket.Add((byte)(x));
                            paket.Add((byte)(x >> 8));
                            go7len += 4;
                        }
                        else if (x <= 16777215)
                        {
                            paket.Add(0x03);
                            paket.Add((byte)(x));
                            paket.Add((byte)(x >> 8));
                            paket.Add((byte)(x >> 16));
                            go7len += 5;
                        }
                        else if (x <= 4294967295)
                        {
                            paket.Add(0x04);
                            paket.Add((byte)(x));
                            paket.Add((byte)(x >> 8));
                            paket.Add((byte)(x >> 16));
                            paket.Add((byte)(x >> 24));
                            go7len += 6;
                        }
                        else if (x <= 1099511627775)
                        {
                            paket.Add(0x05);
                            paket.Add((byte)(x));
                            paket.Add((byte)(x >> 8));
                            paket.Add((byte)(x >> 16));
                            paket.Add((byte)(x >> 24));
                            paket.Add((byte)(x >> 32));
                            go7len += 7;
                        }
                        else if (x <= 281474976710655)
                        {
                            paket.Add(0x06);
                            paket.Add((byte)(x));
                            paket.Add((byte)(x >> 8));
                            paket.Add((byte)(x >> 16));
                            paket.Add((byte)(x >> 24));
                            paket.Add((byte)(x >> 32));
                            paket.Add((byte)(x >> 40));
                            go7len += 8;
                        }
                        else if (x <= 72057594037927935)
                        {
                            paket.Add(0x07);
                            paket.Add((byte)(x));
                            paket.Add((byte)(x >> 8));
                            paket.Add((byte)(x >> 16));
                            paket.Add((byte)(x >> 24));
                            paket.Add((byte)(x >> 32));
                            paket.Add((byte)(x >> 40));
                            paket.Add((byte)(x >> 48));
                            go7len += 9;
                        }
                        else
                        {
                            paket.Add(0x08);
                            paket.Add((byte)(x));
                            paket.Add((byte)(x >> 8));
                            paket.Add((byte)(x >> 16));
                            paket.Add((byte)(x >> 24));
                            paket.Add((byte)(x >> 32));
                            paket.Add((byte)(x >> 40));
                            paket.Add((byte)(x >> 48));
                            paket.Add((byte)(x >> 56));
                            go7len += 10;
                        }
                    }

                    // Tags 0x41 to 0x48 with two little-endian bytes each, the form the decoder
                    // reads as lls1 to lls8.
                    for (int k = 1; k <= 8; k++)
                    {
                        d1 = mtInfo.getSensorValue("lls" + k.ToString());
                        if (!double.IsNaN(d1))
                        {
                            int x = (int)d1;
                            paket.Add((byte)(0x40 + k));
                            go7len += 3;
                            paket.Add((byte)x);
                            paket.Add((byte)(x >> 8));
                        }
                    }

                    if (go7len == 0)
                        paket.RemoveRange(go7pos - 1, 2);
                    else
                        paket[go7pos] = go7len;

                    //dlina
                    paket[startPaket + 3] = (byte)((paket.Count - startPaket + 3) >> 8);
                    // Bytes 3 and 4 (the high byte is set just above) hold the full frame length.
                    // The + 3 counts the two CRC bytes and the number byte not yet added, so a
                    // 40-byte body gives 43.
                    paket[startPaket + 4] = (byte)(paket.Count - startPaket + 3);

                    // Two zero bytes fill the CRC slot while the CRC is computed, matching how
                    // ProcessData verifies it.
                    paket.Add(0);
                    paket.Add(0);
                    ushort chu = CRC.CRC_16(paket.ToArray(), startPaket, paket.Count - startPaket);
                    // The CRC is stored low byte first, the order ProcessData reads.
                    paket[paket.Count - 2] = (byte)chu;
                    paket[paket.Count - 1] = (byte)(chu >> 8);
                    // Each frame gets the next counter value, wrapping at 255. checkMessageAnswer
                    // compares against the last value used.
                    paket.Add(mc++);
                }
                catch { return null; }
            }
            return paket.ToArray();
        }

        /// <summary>
        /// Accepts a reply ending in 23 followed by the number of the last frame sent. After frames
        /// 7, 8 and 9, mc is 10, so the reply must end with 23 09. When mc has wrapped to 0, the
        /// expected number is 255.
        /// </summary>
        public override bool checkMessageAnswer(byte[] data, int len)
        {
            try
            {
                // Fewer than two bytes cannot hold the 23 and the number.
                if (len < 2)
                    return false;

                if (data.Length < 2)
                    return false;

                // Only the final two bytes of the received data are compared; anything before them
                // is ignored.
                if (data[len - 2] == 0x23 && data[len - 1] == (byte)(mc - 1))
                    return true;
            }
            catch (Exception err)
            {
                ToLog("checkMessageAnswer error", err);
            }
            return false;
        }

        /// <summary>
        /// Two decimal digits become one packed-BCD byte: "45" gives 0x45, and "7" is padded to
        /// "07", giving 0x07. A non-digit makes Convert.ToByte throw FormatException, which
        /// getMessage's catch turns into a null batch.
        /// </summary>
        private static byte ConvertStrtoBCD(string str)
        {
            byte BCD = 0;
            str = str.PadLeft(2, '0');
            byte t1 = Convert.ToByte(str[0].ToString(), 10);
            byte t2 = Convert.ToByte(str[1].ToString(), 10);
            BCD = (byte)(t1 << 4);
            BCD += t2;
            return BCD;
        }

        /// <summary>
        /// Reads a Bluetooth sensor section. After the id and length comes one byte that numbers
        /// the sensor (mac), then parameter-type bytes, each followed by a fixed-size value. Sensor
        /// names are offset by mac: mac 3 gives freq203, therm203 and cnt203, and can303 through
        /// can353. An unknown type throws, is logged and ends the section early. sectionStartIndex
        /// always moves to the section end.
        /// </summary>
        private void ParseBleData(MTInfo result, byte[] packet, ref int sectionStartIndex)
        {
            int idx = sectionStartIndex + 1; // пропускаем секцию
            // This is the total section size, including its id and length bytes: a length byte of
            // 10 gives 12.
            int packetLength = 2 + packet[idx++]; // длина секции
            try
            {
                byte mac = packet[idx++];
                // freq, therm and cnt use 200 + mac; the can names add 300 to 350 to mac instead.
                int sensorStartIndex = 200 + mac;
                while (idx < sectionStartIndex + packetLength)
                {
                    BluetoothParamType paramType = (BluetoothParamType)packet[idx++];
                    switch (paramType)
                    {
                        // Frequency and total consumption are 32-bit values in thousandths, and
                        // temperature a signed 16-bit value in tenths. The two masks are raw
                        // 32-bit values and battery level is one byte. Pressure, angle and battery
                        // power are unsigned 16-bit values in tenths.
                        case BluetoothParamType.Frequency:
                            {
                                result.addSensor("freq" + sensorStartIndex, ByteConverter.getUintFromLI(packet, idx) / 1000.0);
                                idx += 4;
                                break;
                            }
                        case BluetoothParamType.Temperature:
                            {
                                result.addSensor("therm" + sensorStartIndex, ByteConverter.getShortFromLI(packet, idx) / 10.0);
                                idx += 2;
                                break;
                            }
                        case BluetoothParamType.MalfunctionMask:
                            {
                                result.addSensor("can" + (300 + mac), ByteConverter.getUintFromLI(packet, idx));
                                idx += 4;
                                break;
                            }
                        case BluetoothParamType.UnitEventsMask:
                            {
                                result.addSensor("can" + (310 + mac), ByteConverter.getUintFromLI(packet, idx));
                                idx += 4;
                                break;
                            }
                        case BluetoothParamType.TotalFuelConsumtion:
                            {
                                result.addSensor("cnt" + sensorStartIndex, ByteConverter.getUintFromLI(packet, idx) / 1000.0);
                                idx += 4;
                                break;
                            }
                        case BluetoothParamType.BatteryLevel:
                            {
                                result.addSensor("can" + (320 + mac), packet[idx]);
                                idx += 1;
                                break;
                            }
                        case BluetoothParamType.PneumaticSystemPressure:
                            {
                                result.addSensor("can" + (330 + mac), ByteConverter.getUshortFromLI(packet, idx) / 10.0);
                                idx += 2;
                                break;
                            }
                        case BluetoothParamType.DeflectionAngle:
                            {
                                result.addSensor("can" + (340 + mac), ByteConverter.getUshortFromLI(packet, idx) / 10.0);
                                idx += 2;
                                break;
                            }
                        case BluetoothParamType.BatteryPower:
                            {
                                result.addSensor("can" + (350 + mac), ByteConverter.getUshortFromLI(packet, idx) / 10.0);
                                idx += 2;
                                break;
                            }

                        default:
                            // An unknown type cannot be sized, so throwing abandons the rest of
                            // the section; the index still moves to the section end below.
                            throw new Exception(string.Format("Неизвестный тип параметра ({0}).", paramType));
                    }
                }
            }
            catch (Exception e)
            {
                ToLog("Ошибка обработки секции \"Датчики BLE\": " + e.Message, e);
            }

            // Moves to the next section id whether or not parsing finished, keeping the caller's
            // loop aligned.
            sectionStartIndex = sectionStartIndex + packetLength;
        }

        #region MOVON MDAS-9

        /// <summary>
        /// Reads a fixed-layout section of ten flag bits and three single bytes. di500 to di507
        /// come from the first byte and di508 and di509 from bits 0-1 of the second. Then can500 is
        /// in tenths, can501 is raw, and can502 is offset by -128, so 0x90 gives 16. The index
        /// moves to the section end even if reading fails.
        /// </summary>
        private void ParseMovonMdas9Data(MTInfo result, byte[] packet, ref int sectionStartIndex)
        {
            int idx = sectionStartIndex + 1; // пропускаем секцию
            // The total section size including id and length; it, not the five bytes read, decides
            // where the next section starts.
            int packetLength = 2 + packet[idx++]; // длина секции
            try
            {
                result.addSensor("di500", (packet[idx] & 0x01) == 0 ? 0 : 1);
                result.addSensor("di501", (packet[idx] & 0x02) == 0 ? 0 : 1);
                result.addSensor("di502", (packet[idx] & 0x04) == 0 ? 0 : 1);
                result.addSensor("di503", (packet[idx] & 0x08) == 0 ? 0 : 1);
                result.addSensor("di504", (packet[idx] & 0x10) == 0 ? 0 : 1);
                result.addSensor("di505", (packet[idx] & 0x20) == 0 ? 0 : 1);
                result.addSensor("di506", (packet[idx] & 0x40) == 0 ? 0 : 1);
                result.addSensor("di507", (packet[idx] & 0x80) == 0 ? 0 : 1);
                idx++;
                result.addSensor("di508", (packet[idx] & 0x01) == 0 ? 0 : 1);
                result.addSensor("di509", (packet[idx] & 0x02) == 0 ? 0 : 1);
                idx++;
                result.addSensor("can500", packet[idx++] * 0.1);
                result.addSensor("can501", packet[idx++]);
                result.addSensor("can502", packet[idx++] - 128);
            }
            catch (Exception e)
            {
                ToLog("Ошибка обработки секции \"MOVON MDAS-9\": " + e.Message, e);
            }

            sectionStartIndex = sectionStartIndex + packetLength;
        }

        #endregion

        #region парсинг универсальных датчиков
        /// <summary>
        /// Splits a reason code into up to two three-digit parts and maps them to can601 (range 300
        /// to 350) and can602 (range 400 to 450). For example, 301405 gives 301 and 405, so can601
        /// = 2 and can602 = 6. A value of 420 alone gives can601 = 0 and can602 = 21.
        /// </summary>
        private void FillGeofencesEntries(MTInfo result, uint reasonValue)
        {
            uint firstReason = 0, secondReason = 0;
            // A value below 1000 is a single part; otherwise the thousands form the first part and
            // the remainder the second.
            if (reasonValue < 1000)
                firstReason = reasonValue;
            else
            {
                firstReason = reasonValue / 1000;
                secondReason = reasonValue % 1000;
            }

            result.addSensor("can601", GetGeofenceValue(firstReason, secondReason, 300, 350));
            result.addSensor("can602", GetGeofenceValue(firstReason, secondReason, 400, 450));
        }

        /// <summary>
        /// Returns the position within [minValue, maxValue], counted from 1, preferring the first
        /// part; 0 when neither part falls inside. For example, 350 in the range 300 to 350 gives
        /// 51.
        /// </summary>
        private uint GetGeofenceValue(uint firstReason, uint secondReason, uint minValue, uint maxValue)
        {
            uint result = 0;
            if (firstReason >= minValue && firstReason <= maxValue)
            {
                result = firstReason - minValue + 1;
            }
            else
            {
                if (secondReason >= minValue && secondReason <= maxValue)
                {
                    result = secondReason - minValue + 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads a section of records, each a 16-bit id, a one-byte type and a value whose size the
        /// type decides. The id picks a sensor name and an optional multiplier and offset. Ids 151
        /// and 152 are unpacked into state fields directly. An unknown type ends the section with
        /// the index at its end. An exception moves the index past the declared length. Otherwise
        /// the index ends where the last record stopped.
        /// </summary>
        private void ParseUniversalSensorsData(MTInfo result, byte[] packet, ref int sectionStartIndex)
        {
            // The length byte counts only the records that follow it, so the section spans 2 +
            // packetLength bytes.
            int packetLength = packet[sectionStartIndex + 1];
            try
            {
                int idx = sectionStartIndex + 2;
                int endIdx = idx + packetLength;
                while (idx < endIdx)
                {
                    int universalSensorId = ByteConverter.getUshortFromLI(packet, idx);
                    idx += 2;
                    int universalSensorType = packet[idx];
                    idx++;
                    string sensorName = string.Empty;
                    double mltp = 1;
                    double offs = 0;
                    bool needProcessValue = true;
                    // Ids 5 to 20, 29 to 44 and 46 to 93 map onto the consecutive names can359 to
                    // can438 through three offsets: id 5 gives can359, id 29 gives can375, and id
                    // 46 gives can391.
                    switch(universalSensorId)
                    {
                        case 1:
                            sensorName = "device_msg";
                            break;
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                        case 9:
                        case 10:
                        case 11:
                        case 12:
                            sensorName = string.Format("can{0}", 354 + universalSensorId);
                            break;
                        case 13:
                        case 14:
                        case 15:
                        case 16:
                        case 17:
                        case 18:
                        case 19:
                        case 20:
                            sensorName = string.Format("can{0}", 354 + universalSensorId);
                            break;
                        case 29:
                        case 30:
                        case 31:
                        case 32:
                        case 33:
                        case 34:
                        case 35:
                        case 36:
                            sensorName = string.Format("can{0}", 346 + universalSensorId);
                            // Ids 29 to 36 are scaled to hundredths and ids 37 to 44 to tenths.
                            mltp = 0.01;
                            break;
                        case 37:
                        case 38:
                        case 39:
                        case 40:
                        case 41:
                        case 42:
                        case 43:
                        case 44:
                            sensorName = string.Format("can{0}", 346 + universalSensorId);
                            mltp = 0.1;
                            break;
                        case 46:
                        case 47:
                        case 48:
                        case 49:
                        case 50:
                        case 51:
                        case 52:
                        case 53:
                            sensorName = string.Format("can{0}", 345 + universalSensorId);
                            break;
                        case 54:
                        case 55:
                        case 56:
                        case 57:
                        case 58:
                        case 59:
                        case 60:
                        case 61:
                            sensorName = string.Format("can{0}", 345 + universalSensorId);
                            break;
                        case 62:
                        case 63:
                        case 64:
                        case 65:
                        case 66:
                        case 67:
                        case 68:
                        case 69:
                            sensorName = string.Format("can{0}", 345 + universalSensorId);
                            mltp = 0.01;
                            break;
                        case 70:
                        case 71:
                        case 72:
                        case 73:
                        case 74:
                        case 75:
                        case 76:
                        case 77:
                            sensorName = string.Format("can{0}", 345 + universalSensorId);
                            mltp = 0.01;
                            // Ids 70 to 93 are in hundredths, offset by -320. For example, a raw
                            // 33000 gives 330 - 320 = 10.
                            offs = -320;
                            break;
                       case 78:
                        case 79:
                        case 80:
                        case 81:
                        case 82:
                        case 83:
                        case 84:
                        case 85:
                            sensorName = string.Format("can{0}", 345 + universalSensorId);
                            mltp = 0.01;
                            offs = -320;
                            break;
                        case 86:
                        case 87:
                        case 88:
                        case 89:
                        case 90:
                        case 91:
                        case 92:
                        case 93:
                            sensorName = string.Format("can{0}", 345 + universalSensorId);
                            mltp = 0.01;
                            offs = -320;
                            break;
                        case 95:
                            // Id 95 maps to can600 in tenths; ids 153 to 158 map to can603 to
                            // can608.
                            sensorName = "can600";
                            mltp = 0.1;
                            break;
                        case 151:
                            needProcessValue = false;
                            // Four bytes are split into eight 4-bit states: byte idx + 3 feeds
                            // state2 and state3, and byte idx feeds state8 and state9. The type
                            // byte is ignored, and exactly four bytes are consumed.
                            result.addSensor("state2", ByteConverter.GetPartByte(packet[idx + 3], 0, 4));
                            result.addSensor("state3", ByteConverter.GetPartByte(packet[idx + 3], 4, 4));
                            result.addSensor("state4", ByteConverter.GetPartByte(packet[idx + 2], 0, 4));
                            result.addSensor("state5", ByteConverter.GetPartByte(packet[idx + 2], 4, 4));
                            result.addSensor("state6", ByteConverter.GetPartByte(packet[idx + 1], 0, 4));
                            result.addSensor("state7", ByteConverter.GetPartByte(packet[idx + 1], 4, 4));
                            result.addSensor("state8", ByteConverter.GetPartByte(packet[idx], 0, 4));
                            result.addSensor("state9", ByteConverter.GetPartByte(packet[idx], 4, 4));
                            idx += 4;
                            break; // конкатенированные дополнительные состояния устройства 1-9 (состав каждого – 4  бита, используются для  хранения значений 0-15)
                        case 152:
                            needProcessValue = false;
                            // One byte is split into four 2-bit states, state10 to state13, again
                            // ignoring the type byte.
                            result.addSensor("state10", ByteConverter.GetPartByte(packet[idx], 0, 2));
                            result.addSensor("state11", ByteConverter.GetPartByte(packet[idx], 2, 2));
                            result.addSensor("state12", ByteConverter.GetPartByte(packet[idx], 4, 2));
                            result.addSensor("state13", ByteConverter.GetPartByte(packet[idx], 6, 2));
                            idx++;
                            break; // конкатенированные дополнительные состояния устройства 10-13 (состав каждого – 2 бита, используются для  хранения значений 0-3)        
                        case 153:
                            sensorName = "can603";
                            // Height in steps of 5 with an offset: a raw 40000 gives 200000 -
                            // 160635 = 39365.
                            mltp = 5.0;
                            offs = -160635;
                            break; // высота, м, запас -160635..490645 м раз. –  5 м
                        case 154:
                            sensorName = "can604";
                            mltp = 0.05;
                            break; // ускорение, м/c², запас 0..327.675 м/c², раз.
                        case 155:
                            sensorName = "can605";
                            mltp = 0.001;
                            break; // Создано для расширения списка общих датчиков, уже используемых в большинстве протоколов. Сырое значение (до конвертации согласно описанию Sensor Multiplier), использованное при преобразовании данных в JSON-массив, которое позволит получить исходное значение датчика  "Напряжение встроенного аккумулятора", согласно его описанию в начале настоящего документа.
                        case 156:
                            sensorName = "can606";
                            mltp = 0.4;
                            break; // Создано для расширения списка общих датчиков, уже используемых в большинстве протоколов. Сырое значение (до конвертации согласно описанию Sensor Multiplier), использованное при преобразовании данных в JSON-массив, которое позволит получить исходное значение датчика  "Объём топлива в баке 1", согласно его описанию в начале настоящего документа.
                        case 157:
                            sensorName = "can607";
                            break; // Создано для расширения списка общих датчиков, уже используемых в большинстве протоколов. Сырое значение (до конвертации согласно описанию Sensor Multiplier), использованное при преобразовании данных в JSON-массив, которое позволит получить исходное значение датчика  "Температура охлаждающей жидкости двигателя", согласно его описанию в начале настоящего документ
                        case 158:
                            sensorName = "can608";
                            mltp = 0.4;
                            break; // Создано для расширения списка общих датчиков, уже используемых в большинстве протоколов. Сырое значение (до конвертации согласно описанию Sensor Multiplier), использованное при преобразовании данных в JSON-массив, которое позволит получить исходное значение датчика  "Текущий уровень топлива", согласно его описанию в начале настоящего документа
                        default:
                            // Unlisted ids, including 21 to 28 and 45, get a name built from the
                            // id and the type, for example universal_id_148_type_7.
                            sensorName = string.Format("universal_id_{0}_type_{1}", universalSensorId, universalSensorType);
                            break;
                    }

                    // These ids are fully handled, and continue also skips the value decoding and
                    // scaling below.
                    if (!needProcessValue)
                        continue;

                    bool addSensorFlag = true;
                    double value = 0;
                    // Types 1 to 10 are fixed-size numbers converted to double; the value's size
                    // comes from the type alone.
                    switch (universalSensorType)
                        {
                            case 1: // 1 байт целое со знаком
                                value = (sbyte)packet[idx];
                                idx++;
                                break;
                            case 2: // 2 байта целое со знаком в little indian
                                value = ByteConverter.getShortFromLI(packet, idx);
                                idx += 2;
                                break;
                            case 3: // 4 байта целое со знаком в little indian
                                value = ByteConverter.getIntFromLI(packet, idx);
                                idx += 4;
                                break;
                            case 4: // 8 байт целое со знаком в little indian
                                value = ByteConverter.getLongFromLI(packet, idx);
                                idx += 8;
                                break;
                            case 5: // 1 байт целое без знака
                                value = packet[idx];
                                idx++;
                                break;
                            case 6: // 2 байта целое без знака в little indian
                                value = ByteConverter.getUshortFromLI(packet, idx);
                                idx += 2;
                                break;
                            case 7: // 4 байта целое без знака в little indian
                                value = ByteConverter.getUintFromLI(packet, idx);
                                // Id 148 also fills the two geofence fields, and its value is
                                // still recorded under its default name.
                                if (universalSensorId == 148) // geofence
                                {
                                    FillGeofencesEntries(result, ByteConverter.getUintFromLI(packet, idx));
                                }
                                idx += 4;
                                break;
                            case 8: // 8 байта целое без знака в little indian
                                value = ByteConverter.getUlongFromLI(packet, idx);
                                idx += 8;
                                break;
                            case 9: // 4 байта с плавающей точкой в little indian
                                value = ByteConverter.getFloatFromLI(packet, idx);
                                idx += 4;
                                break;
                            case 10: // 8 байт с плавающей точкой в little indian
                                value = ByteConverter.getDoubleFromLI(packet, idx);
                                idx += 8;
                                break;
                            case 11: // строка ASCII
                                addSensorFlag = false;
                                // Strings and raw bytes carry a one-byte length, so each holds at
                                // most 255 bytes.
                                int strLength = packet[idx];
                                idx++;
                                string asciiStr = ByteConverter.getStringAscii(packet, idx, strLength);
                                result.addSensor(sensorName, asciiStr);
                                // Text from id 1 is also passed to RecivedText, like the text
                                // replies handled in ProcessData.
                                if (universalSensorId == 1)
                                    RecivedText(asciiStr);
                                idx += strLength;
                                break;
                            case 12: // массив байт (raw)
                                addSensorFlag = false;
                                int rawLength = packet[idx];
                                idx++;
                                switch (universalSensorId)
                                {
                                    // Id 2: up to three status bytes, each recorded only when the
                                    // raw length covers it.
                                    case 2:
                                        if (rawLength > 0)
                                        {
                                            result.addSensor("prespro_last_contact", packet[idx]);
                                        }
                                        if (rawLength > 1)
                                        {
                                            result.addSensor("prespro_status", packet[idx + 1]);
                                        }
                                        if (rawLength > 2)
                                        {
                                            result.addSensor("prespro_tires_cnt", packet[idx + 2]);
                                        }
                                        break;
                                    case 3:
                                        // Id 3: the first byte numbers the tire and names the
                                        // following values. For example, tire 4 gives
                                        // prespro_4_psi, prespro_4_temperature and
                                        // prespro_4_alarm.
                                        int tireNum = 0;
                                        if (rawLength > 0)
                                        {
                                            tireNum = packet[idx];
                                        }
                                        if (rawLength > 1)
                                        {
                                            result.addSensor("prespro_" + tireNum + "_psi", packet[idx + 1]);
                                        }
                                        if (rawLength > 2)
                                        {
                                            result.addSensor("prespro_" + tireNum + "_temperature", packet[idx + 2]);
                                        }
                                        if (rawLength > 3)
                                        {
                                            result.addSensor("prespro_" + tireNum + "_alarm", packet[idx + 3]);
                                        }
                                        break;
                                    default:
                                        // Any other raw id is stored as a hex string of its bytes.
                                        result.addSensor(sensorName, ByteConverter.GetHexString(packet, idx, rawLength));
                                        break;
                                }
                                
                                idx += rawLength;
                                break;
                            case 14: // строка UTF-8
                                addSensorFlag = false;
                                int utfLength = packet[idx];
                                idx++;
                                // Type 14 is read with the same getStringAscii helper as type 11.
                                string utfStr = ByteConverter.getStringAscii(packet, idx, utfLength);
                                result.addSensor(sensorName, utfStr);
                                idx += utfLength;
                                break;
                            default:
                                // An unknown type gives no size for its value, so the rest of the
                                // section is skipped and the method returns.
                                sectionStartIndex = endIdx;
                                ToLog(string.Format("Ошибка обработки секции данных универсальных датчиков: неизвестный Sensor Type ({0}).", universalSensorType));
                                return;
                        }

                        if (addSensorFlag)
                        {
                            // The multiplier is skipped for 0 and for 1, where it would not change
                            // the value. The offset always applies, so a raw 0 for ids 70 to 93
                            // gives -320.
                            if (value != 0 && mltp != 1)
                                value *= mltp;
                            value += offs;
                            result.addSensor(sensorName, value);
                        }
                }

                // This is normally endIdx. Razbor_Fort_v3_1 resumes its section loop from here,
                // and its no-progress check relies on the index having moved.
                sectionStartIndex = idx;
            }
            catch (Exception e)
            {
                // An exception skips the declared section size, so the next section is read from
                // its start.
                sectionStartIndex = sectionStartIndex + (2 + packetLength);
                ToLog("Ошибка обработки данных универсальных датчиков: " + e.Message, e);
            }
        }
        #endregion

    }
}
