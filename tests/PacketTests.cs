using System;
using System.Collections.Generic;
using System.Linq;
using FM.Digy;
using ObvaTro;
using VelteVik;
using VelteVik.FortPacket;
using Xunit;

namespace Tests
{
    // The rules the parameter jobs rest on.
    public class PacketTests
    {
        static byte[] Hex(string s) => ByteConverter.ConvertToByteArray(s.Replace(" ", ""));

        static UsbFortPacket Frame(string hex, bool addCrc = false)
        {
            var bytes = Hex(hex).ToList();
            if (addCrc) bytes.Add(CRC.Calculate(bytes));
            var framer = new UsbFortPacketManager();
            return bytes.Select(framer.ProcessNextByte).Last(p => p != null);
        }

        [Theory]
        [InlineData(5, false, "", "7E 01 00 03 05 2A")]
        [InlineData(635, false, "", "7E 01 00 04 42 7B 0A")]
        [InlineData(261, true, "csft", "7E 01 00 09 C1 05 63 73 66 74 00 1C")]
        public void UserPacketEncodesShortAndLongIdsAndTheWriteFlag(int id, bool write, string text, string frame)
        {
            var p = new VarIdClass(id.ToString());
            if (write) p.SetStringData(text);
            List<byte> bytes = UserPacket.GetRequestPacket(p, write).GetBytes();
            bytes.Add(CRC.Calculate(bytes));
            Assert.Equal(Hex(frame), bytes);
        }

        [Theory]
        [InlineData("7E 01 00 06 42 7B 34 12", 635, false, false, "34 12")]
        [InlineData("7E 01 00 04 95 00", 21, true, false, "00")]
        [InlineData("7E 01 00 05 C1 05 01", 261, true, true, "01")]
        public void UserPacketDecodesAnswers(string head, int id, bool write, bool error, string data)
        {
            var p = new UserPacket(Frame(head, true));
            Assert.Equal((id, write, error), (p.Parameter.IdNum, p.IsWrite, p.isError));
            Assert.Equal(Hex(data), p.Parameter.GetBytes());
        }

        [Theory]
        [InlineData(VarId.GSM_ROAM_UPDATE_PERIOD, "3C 00", 60u)] // 24: the table's conflict entry would be a byte array
        [InlineData(VarId.GET_TIME, "01 02 03 04", 0x04030201u)]
        public void TypedGettersKnowTheConfiguratorsIds(VarId id, string data, uint value)
        {
            var v = new VarIdClass(id);
            v.SetByteArrayData(Hex(data).ToList());
            Assert.Equal(value, v.GetUIntData());
            Assert.Equal(value.ToString(), v.GetTextViewOfData());
        }

        [Fact]
        public void AWordRefusesAValueBeyondItsRange()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new VarIdClass(VarId.NT_MAIN_TIMEOUT).SetUIntValue(70000));
        }

        [Theory]
        [InlineData("7E 02 11 00 18 01 13 43 46 47 20 55 50 44 41 54 45 20 43 4F 4D 50 4C 45 54 45 30 75", false, "CFG UPDATE COMPLETE", "0")]
        [InlineData("7E 02 23 00 0D 01 00 05 00 00 00 40 00 00 40 C0", true, "", "2;-3;")]   // ID_FLOAT_ARR: floats from byte 8
        public void DebugPacketDecodesTextAndFloatArrayFrames(string frame, bool addCrc, string comment, string message)
        {
            var p = new DebugPacket(Frame(frame, addCrc));
            Assert.Equal((DebugTaskId.MASTER, comment, message), (p.TaskId, p.Comment, p.Message));
        }
    }
}
