/*
 * Terminal type for hardware 05.40 on an AT32F435VGT7, with a firmware URL, terminal name and a
 * 512-byte packet limit.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort114MType : FortType
    {
        public Fort114MType()
        {
            this.hw = new List<string>() { "05.40" };
            this.productName = "FORT-114 M";
            this.URL = "firmware.example/fw/114m";
            this.terminalName = "FORT-114M";
            this.rm = "РМ-31";
            this.microControllerOnBoardType = MicroControllerType.AT32F435VGT7;
        }

        /// <summary>
        /// The limit is 512 whatever the firmware version, instead of the base 248.
        /// </summary>
        public override int GetMaxPacketSize(double sw)
        {
            return 512;
        }
    }
}
