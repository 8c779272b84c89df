/*
 * Terminal type for hardware 05.25 on an STM32F413VG, with a firmware URL, terminal name and a
 * 512-byte packet limit.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort114SType : FortType
    {
        public Fort114SType()
        {
            this.hw = new List<string>() { "05.25" };
            this.productName = "FORT-114 S";
            this.URL = "firmware.example/fw/114s";
            this.terminalName = "FORT-114S";
            this.rm = "РМ-28";
            this.microControllerOnBoardType = MicroControllerType.STM32F413VG;
        }

        /// <summary>
        /// Returns 512 for every firmware version, instead of the inherited 248.
        /// </summary>
        public override int GetMaxPacketSize(double sw)
        {
            return 512;
        }
    }
}
