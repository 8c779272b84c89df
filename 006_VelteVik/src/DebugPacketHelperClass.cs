/*
 * Captures CAN debug packets from a FortManager, can record them to a text file, and can replay
 * such a file into the same manager as if the frames came from the device. StartCanCaptcher
 * subscribes to DebugPacketReceived, and each binary CAN debug packet is parsed and passed to
 * CanDbgReceived2. While recording is on, each packet is also kept in canMessages.
 * StartCanSaveToFile turns recording on and chooses the file, and StopCanRecording or
 * StopCanCaptcher later writes the collected frames to it. The emulator uses the same canMessages
 * list, so starting or stopping either mode clears what the other collected.
 */
using VelteVik.Can;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace VelteVik
{
    public class DebugPacketHelperClass
    {
        private FortManager fortManager;
        /// <summary>
        /// Shared buffer that holds the frames collected while recording, or the frames loaded for
        /// replay.
        /// </summary>
        private List<CanMsgClass> canMessages = new List<CanMsgClass>();
        private bool recording = false;
        /// <summary>
        /// Target file for recording; only a successful StartCanSaveToFile sets it.
        /// </summary>
        string emulateCanFile = string.Empty;

        private bool fakeCan = false;
        /// <summary>
        /// Index of the next frame to replay; it wraps to 0 after the last frame.
        /// </summary>
        int currentId = 0;

        public DebugPacketHelperClass(FortManager fortManager)
        {
            this.fortManager = fortManager;
        }
        internal void StartCanCaptcher()
        {
            fortManager.DebugPacketReceived += FortManager_DebugPacketReceived;
        }

        /**
         Для запуска эмуляции в формате "0;09D403FFFF001243535843BC80D6F4B201"
         file - имя файла, из которого будут читатьяс CAN сообщения
         */
        public void StartCanEmulator(string file)
        {
            // A missing file does nothing. Each line has the form "interval;hex". Lines with fewer
            // than two ';'-separated parts are skipped, which includes the "version 1" header
            // written by StartCanSaveToFile, and frames that parse to null are dropped.
            if (File.Exists(file))
            {
                canMessages.Clear();
                var fileLines = File.ReadAllLines(file);

                foreach (var line in fileLines)
                {

                    var blocks = line.Split(';');

                    if (blocks.Length >= 2)
                    {
                        var canMsg = VelteVik.Can.CanMsgClass.Parse(FM.Digy.ByteConverter.ConvertToByteArray(blocks[1]));

                        if (canMsg != null)
                        {
                            // int.Parse throws on a non-numeric first field, which stops the load
                            // part way. The value is the delay in ms applied after this frame is
                            // replayed.
                            canMsg.FakeInterval = int.Parse(blocks[0]);
                            canMessages.Add(canMsg);
                        }
                    }
                }

                currentId = 0;
                fakeCan = true;

                // Not awaited: the replay loop continues by itself, and this method returns at the
                // loop's first delay.
                StartFakeCan();
            }
        }

        /// <summary>
        /// Replays canMessages in a loop until fakeCan is cleared or the list is emptied; with 3
        /// frames the order is 0,1,2,0,1,… Each frame is parsed again from its Bin, so the manager
        /// gets a new object every time, and only a positive FakeInterval pauses the loop.
        /// </summary>
        private async void StartFakeCan()
        {

            while (fakeCan && canMessages.Count > 0)
            {
                var currentCan = canMessages[currentId++];

                if (currentId > canMessages.Count - 1)
                {
                    currentId = 0;
                }

                var can = VelteVik.Can.CanMsgClass.Parse(currentCan.Bin);
                fortManager?.CanDbgReceived2(can);

                if (currentCan.FakeInterval > 0)
                {
                    await Task.Delay(currentCan.FakeInterval);
                }

                
            }

        }

        /// <summary>
        /// Only binary packets with the CAN debug message id are treated as frames, and packets
        /// that fail to parse are ignored. While recording, every forwarded frame is also stored
        /// for WriteToFile.
        /// </summary>
        private void FortManager_DebugPacketReceived(VelteVik.FortPacket.DebugPacket debugPacket)
        {
            if (debugPacket.DebugMsgTypeId == DebugTypeId.ID_BIN && debugPacket.MsgId == DebugMsgId.ID_CAN_DBG)
            {
                var can = VelteVik.Can.CanMsgClass.Parse(debugPacket.Bin);

                if (can != null)
                {
                    fortManager?.CanDbgReceived2(can);

                    if (recording)
                    {
                        canMessages.Add(can);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes, writes an active recording to its file, then discards the buffer.
        /// </summary>
        internal void StopCanCaptcher()
        {
            fortManager.DebugPacketReceived -= FortManager_DebugPacketReceived;

            if (recording)
            {
                WriteToFile();
                recording = false;
            }

            canMessages.Clear();
        }

        /// <summary>
        /// Writes one line for each frame after the first, holding the gap in whole milliseconds
        /// since the previous frame: RcvTime 1000.0 ms then 1012.7 ms gives "12;&lt;hex&gt;". Lines
        /// are appended because StartCanSaveToFile already wrote the header. It then asks whether
        /// to open Explorer with the file selected.
        /// </summary>
        internal void WriteToFile()
        {
            var strList = new List<string>();

            for (int i = 1; i < canMessages.Count; i++)
            {
                var interval = (int)(canMessages[i].RcvTime - canMessages[i-1].RcvTime).TotalMilliseconds;

                strList.Add(string.Format("{0};{1}", interval, FM.Digy.ByteConverter.GetHexString(canMessages[i].Bin, 0, canMessages[i].Bin.Length)));
            }

            File.AppendAllLines(emulateCanFile, strList);

            var result = MessageBox.Show("Запись в файл " + emulateCanFile + " успешно завершена. Открыть папку с файлом?", "Успех!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

            if(result == DialogResult.Yes)
            {
                if (File.Exists(emulateCanFile))
                {
                    string argument = "/select, \"" + emulateCanFile + "\"";

                    Process.Start("explorer.exe", argument);
                }
            }
        }

        /// <summary>
        /// Ends recording but keeps the capture subscription, so frames are still forwarded but no
        /// longer stored.
        /// </summary>
        internal void StopCanRecording()
        {
            recording = false;

            WriteToFile();
            canMessages.Clear();
        }

        /// <summary>
        /// Clearing the list also ends the replay loop at its next check.
        /// </summary>
        internal void StopCanEmulator()
        {
            fortManager.DebugPacketReceived -= FortManager_DebugPacketReceived;
            fakeCan = false;
            canMessages.Clear();
        }

        /// <summary>
        /// Replaces any existing file with one that holds only the "version 1" header, then turns
        /// recording on. Any exception leaves recording off and returns false. Frames are collected
        /// only while StartCanCaptcher's subscription is active.
        /// </summary>
        internal bool StartCanSaveToFile(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }

                File.AppendAllLines(file, new List<string>() { "version 1" });
                
                recording = true;
                emulateCanFile = file;

                return true;
            }
            catch { }

            recording = false;
            return false;
        }
    }
}
