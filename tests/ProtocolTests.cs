using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FM.Digy;
using FortProtocols;
using Protocols;
using Xunit;

namespace Tests
{
    /// <summary>The FORT-111 parser (003 Protocols.Protocol) over the FortProtocols stand-in.</summary>
    public class ProtocolTests
    {
        // 0x02 frame: IMEI 356789012345678, date 15.06.2024 12:34:56, extpwr 12.34, packet number 1
        internal const string Login = "DA020B001F5D03567890123456781F07161506241234561F03621234AA5501";
        // the same with a position section (2F, format 2: lat/lon floats 0, speed 605 = 60.5 km/h, angle, alt)
        const string WithPosition = "DA020B00305D03567890123456781F07161506241234561F036212342F0F4200000000000000005D0200000000AA5501";
        // the same record as a 0x04 frame (CRC-16 + packet number 0), as getMessage writes it
        const string Record04 = "DA040B00285D03567890123456781F0A161506241234566212342F092116150624123456E052BA00";

        static (List<MTInfo> records, List<string> answers) Feed(Tworker worker, params string[] frames)
        {
            var records = new List<MTInfo>();
            var answers = new List<string>();
            worker.ToDBevent += (info, name) => records.Add(info);
            worker.AnswerReady += answer => answers.Add(ByteConverter.GetHexString(answer));
            foreach (var bytes in frames.Select(ByteConverter.ConvertToByteArray))
                worker.ProcessData(bytes, bytes.Length);
            return (records, answers);
        }

        [Fact]
        public void RecordTakesDateAndSensorsFromTheBytesAndLoginGivesImei()
        {
            var login = ByteConverter.ConvertToByteArray(Login);
            Assert.True(new Protocol().checkProtocol(login, login.Length, out string imei));
            Assert.Equal("356789012345678", imei);

            var (records, answers) = Feed(new Protocol(), WithPosition.Substring(0, 20), WithPosition.Substring(20));
            var record = Assert.Single(records);
            Assert.Equal(60.5, record.getSensorValue("speed"), 6);
            Assert.Equal(new DateTime(2024, 6, 15, 12, 34, 56), record.MTDate);
            Assert.Equal("356789012345678", record.IMEI);
            Assert.Equal(12.34, record.getSensorValue("extpwr"), 6);
            Assert.Equal(new[] { "2301" }, answers);
        }

        [Fact]
        public void ServerHostSendsCommandInTheAckAndReencodesRecords()
        {
            var worker = new Protocol().getNew();
            worker.SendCommand(new Tmsg("GETPOS"));
            Assert.False(worker.CanSendCommand());
            var (records, answers) = Feed(worker, Login);
            Assert.Equal("2301" + ByteConverter.GetHexString(Encoding.ASCII.GetBytes("CMD@00$GETPOS#\0")), answers.Single());
            Assert.True(worker.CanSendCommand());

            byte[] message = worker.getMessage(records);
            Assert.Equal(Record04, ByteConverter.GetHexString(message));
            var again = Feed(new Protocol(), Record04).records.Single();
            Assert.Equal(records[0].MTDate, again.MTDate);
            Assert.Equal(12.34, again.getSensorValue("extpwr"), 6);
            Assert.True(worker.checkMessageAnswer(new byte[] { 0x23, 0x00 }, 2));
            Assert.False(worker.checkMessageAnswer(new byte[] { 0x23, 0x01 }, 2));

            // the inputs and outputs section: bit 0 is input/output 1, as the parser reads it
            var io = new MTInfo { MTDate = again.MTDate, IMEI = again.IMEI };
            foreach (string sensor in new[] { "di", "di16", "do1" }) io.addSensor(sensor, 1);
            var ioAgain = Feed(new Protocol(), ByteConverter.GetHexString(worker.getMessage(new List<MTInfo> { io }))).records.Single();
            Assert.Equal(new[] { 0.0, 1, 1, 0 }, new[] { "di1", "di16", "do1", "do7" }.Select(ioAgain.getSensorValue));
        }

        [Theory]
        [InlineData("FFFF" + Login, 1, "2301")]
        [InlineData("DA040B00285D03567890123456781F0A161506241234566212342F092116150624123456E0000000", 0, "2121")]
        [InlineData("DA020B001F5D03567890123456781F07161506241234561F03621234AA5601", 0, "2121")]
        public void GarbageIsSkippedAndBrokenFramesAreRefused(string stream, int recordCount, string answer)
        {
            var (records, answers) = Feed(new Protocol(), stream);
            Assert.Equal(recordCount, records.Count);
            Assert.Equal(new[] { answer }, answers);
        }
    }
}
