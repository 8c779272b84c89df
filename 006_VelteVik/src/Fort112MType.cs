/*
 * Terminal type for hardware 05.10 on an STM32F413VG, and it also sets a firmware URL and terminal
 * name.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort112MType : FortType
    {
        public Fort112MType()
        {
            this.hw = new List<string>() { "05.10" };
            this.productName = "FORT 112 M";
            this.URL = "firmware.example/fw/112m";
            this.terminalName = "FORT-112M";
            this.rm = "РМ-23";
            this.microControllerOnBoardType = MicroControllerType.STM32F413VG;
        }
        /// <summary>
        /// 83 instead of the base 85; the empty-config size stays at the inherited 77.
        /// </summary>
        public override int GetPacketSizeWithDefaultConfig()
        {
            return 83;
        }
    }
}
