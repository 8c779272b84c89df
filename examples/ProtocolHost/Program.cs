// Plays the server host for the FORT-111 parser (Protocols.Protocol) with the FortProtocols stand-in:
// detects the protocol and the IMEI from the first frame, gives the connection its own worker, decodes every
// record of every frame, sends one command inside the next acknowledgement, and re-encodes the records.
// Usage: mono ProtocolHost.exe <command text> <hex frame> [<hex frame> ...]
using FM.Digy;
using FortProtocols;
using Protocols;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ProtocolHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: ProtocolHost <command text> <hex frame> [<hex frame> ...]");
                return 2;
            }
            var frames = args.Skip(1).Select(ByteConverter.ConvertToByteArray).ToList();
            var prototype = new Protocol();
            if (!prototype.checkProtocol(frames[0], frames[0].Length, out string imei))
            {
                Console.WriteLine("first frame is not a FORT-111 frame with an IMEI");
                return 1;
            }
            Console.WriteLine($"{prototype.Name} terminal, IMEI {imei}");

            Tworker worker = prototype.getNew();
            worker.IMEI = imei;
            var records = new List<MTInfo>();
            worker.ToDBevent += (info, name) =>
            {
                records.Add(info);
                Console.WriteLine($"record {info.MTDate:yyyy-MM-dd HH:mm:ss} IMEI {info.IMEI}: " +
                    string.Join(", ", info.Sensors.OrderBy(s => s.Key).Select(s => $"{s.Key}={s.Value}")));
            };
            worker.TextReceived += text => Console.WriteLine("text from terminal: " + text);
            worker.CommandSent += command => Console.WriteLine("command sent: " + command.Message);
            worker.AnswerReady += answer => Console.WriteLine("answer to terminal: " + ByteConverter.GetHexString(answer) +
                (answer.Length > 2 ? "  \"" + Encoding.GetEncoding("windows-1251").GetString(answer, 2, answer.Length - 2).TrimEnd('\0') + "\"" : ""));

            worker.SendCommand(new Tmsg(args[0]));
            foreach (var frame in frames)
                worker.ProcessData(frame, frame.Length);

            if (records.Count > 0)
                Console.WriteLine("records re-encoded: " + ByteConverter.GetHexString(worker.getMessage(records)));
            return 0;
        }
    }
}
