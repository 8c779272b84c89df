/*
 * Terminal type for hardware 05.50 on an AT32F435VGT7, with a firmware URL, terminal name and a
 * fixed 512-byte limit.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort114PlusType : FortType
    {
        public Fort114PlusType()
        {
            this.hw = new List<string>() { "05.50" };
            this.productName = "FORT-114 PLUS";
            this.URL = "firmware.example/fw/114p";
            this.terminalName = "FORT-114+";
            this.rm = "РМ-31E";
            this.microControllerOnBoardType = MicroControllerType.AT32F435VGT7;
        }

        /// <summary>
        /// The sw argument is ignored; the limit is always 512 instead of the base 248.
        /// </summary>
        public override int GetMaxPacketSize(double sw)
        {
            return 512;
        }
    }
}
