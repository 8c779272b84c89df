/*
 * Holds CAN settings and converts them to and from a flat 34-byte layout. The layout is a 4-byte
 * option bit field, the speed, the priority filter count, three 4-byte diagnostic addresses, the
 * total filter count and fifteen spare bytes. FillArrayToWrite packs the public fields into
 * ArrayToWrite, which stays null until it is called. The list constructor unpacks the same layout
 * through ParseOptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GarvaBex
{
    public class CANConfig
    {
        /// <summary>
        /// The bit numbers refer to the option bit field, where bit 0 is the lowest bit of the
        /// first byte and bit 8 is the lowest bit of the second.
        /// </summary>
        public bool SilentMode;             //0 bit
        public bool ParseData;              //1 bit
        //2 spare bit
        public bool Use29bitDiag;           //3 bit
        public bool UseUDSDiagnostics;       //4 bit
        public bool UseOBD2Diagnostics;      //5 bit
        //6 spare bit
        //7 spare bit
        public bool IsJ1939DM1Enabled;       //8 bit

        /// <summary>
        /// Set from the UDS and OBD flags when parsing. When packing, it decides which of those two
        /// flags is written.
        /// </summary>
        public DiagnosticsType DiagnosticsType;

        public byte CANSpeed;
        public byte PriorityFiltersCount;

        public uint DiagFunctionalAddress;
        public uint DiagPhysicalAddress;
        public uint DiagResponseAddress;
        public byte TotalFiltersCount;

        /// <summary>
        /// Rebuilt as a new list on every FillArrayToWrite call.
        /// </summary>
        public List<byte> ArrayToWrite;

        public byte Spare1;
        public byte Spare2;
        public byte Spare3;
        public byte Spare4;
        public byte Spare5;
        public byte Spare6;
        public byte Spare7;
        public byte Spare8;
        public byte Spare9;
        public byte Spare10;
        public byte Spare11;
        public byte Spare12;
        public byte Spare13;
        public byte Spare14;
        public byte Spare15;

        public CANConfig()
        {

        }

        public void FillArrayToWrite()
        {
            BitArray bits = new BitArray(32, false);
            bits[0] = SilentMode;
            bits[1] = ParseData;
            bits[3] = Use29bitDiag;
            // Copies only the flag that belongs to the chosen type. With DiagnosticsType UDS, a
            // true UseOBD2Diagnostics still leaves bit 5 clear, and any other type writes neither
            // bit.
            switch (DiagnosticsType)
            {
                case DiagnosticsType.UDS:
                    bits[4] = UseUDSDiagnostics;
                    break;
                case DiagnosticsType.OBD:
                    bits[5] = UseOBD2Diagnostics;
                    break;
            }
            bits[8] = IsJ1939DM1Enabled;

            byte[] arr = new byte[4];
            // BitArray copies bit 0 into the lowest bit of arr[0], so SilentMode plus
            // IsJ1939DM1Enabled gives 01 01 00 00.
            bits.CopyTo(arr, 0);

            ArrayToWrite = new List<byte>()
            {
                arr[0],
                arr[1],
                arr[2],
                arr[3],
                CANSpeed,
                PriorityFiltersCount

            };
            // BitConverter writes each address in the machine's byte order, the same order
            // BitConverter.ToUInt32 reads in the list constructor.
            ArrayToWrite.AddRange(BitConverter.GetBytes(DiagFunctionalAddress));
            ArrayToWrite.AddRange(BitConverter.GetBytes(DiagPhysicalAddress));
            ArrayToWrite.AddRange(BitConverter.GetBytes(DiagResponseAddress));
            ArrayToWrite.Add(TotalFiltersCount);
            ArrayToWrite.Add(Spare1);
            ArrayToWrite.Add(Spare2);
            ArrayToWrite.Add(Spare3);
            ArrayToWrite.Add(Spare4);
            ArrayToWrite.Add(Spare5);
            ArrayToWrite.Add(Spare6);
            ArrayToWrite.Add(Spare7);
            ArrayToWrite.Add(Spare8);
            ArrayToWrite.Add(Spare9);
            ArrayToWrite.Add(Spare10);
            ArrayToWrite.Add(Spare11);
            ArrayToWrite.Add(Spare12);
            ArrayToWrite.Add(Spare13);
            ArrayToWrite.Add(Spare14);
            ArrayToWrite.Add(Spare15);
        }

        public CANConfig(List<byte> bytes)
        {
            var sArr = bytes.ToArray();

            int i = 0;
            // Needs at least 34 bytes; a shorter list throws from GetRange or an indexer.
            var opBytes = bytes.GetRange(i, 4);
            i += 4;
            ParseOptions(opBytes);
            CANSpeed = bytes[i++];
            PriorityFiltersCount = bytes[i++];
            DiagFunctionalAddress = BitConverter.ToUInt32(sArr, i); i += 4;
            DiagPhysicalAddress = BitConverter.ToUInt32(sArr, i); i += 4;
            DiagResponseAddress = BitConverter.ToUInt32(sArr, i); i += 4;
            // A stored count of 0 or 255 is replaced by 60, so only 1 to 254 come through
            // unchanged.
            TotalFiltersCount = (bytes[i] == 255) ? (byte)60 : (byte)((bytes[i] == 0) ? 60 : bytes[i]); i++;
            Spare1 = sArr[i++];
            Spare2 = sArr[i++];
            Spare3 = sArr[i++];
            Spare4 = sArr[i++];
            Spare5 = sArr[i++];
            Spare6 = sArr[i++];
            Spare7 = sArr[i++];
            Spare8 = sArr[i++];
            Spare9 = sArr[i++];
            Spare10 = sArr[i++];
            Spare11 = sArr[i++];
            Spare12 = sArr[i++];
            Spare13 = sArr[i++];
            Spare14 = sArr[i++];
            Spare15 = sArr[i++];
        }

        public void ParseOptions(List<byte> bytes)
        {
            // Reads only bits 0, 1, 3, 4, 5 and 8. The bare offset increments step over spare bits
            // 2, 6 and 7, and reading bit 8 needs at least two bytes.
            BitArray bits = new BitArray(bytes.ToArray());
            int offset = 0;
            SilentMode = bits[offset++];
            ParseData = bits[offset++];
            offset++;
            Use29bitDiag = bits[offset++];
            UseUDSDiagnostics = bits[offset++];
            UseOBD2Diagnostics = bits[offset++];

            // UDS takes precedence when both diagnostic flags are set.
            if(UseUDSDiagnostics)
            {
                DiagnosticsType = DiagnosticsType.UDS;
            }
            else if(UseOBD2Diagnostics)
            {
                DiagnosticsType = DiagnosticsType.OBD;
            }
            else
            {
                DiagnosticsType = DiagnosticsType.None;
            }

            offset++;
            offset++;
            IsJ1939DM1Enabled = bits[offset++];
        }
    }
}
