/*
 * Terminal type for hardware 05.20 on an STM32F413VG, whose maximum packet size depends on the
 * firmware version.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort114Type : FortType
    {
        public Fort114Type()
        {
            this.hw = new List<string>() { "05.20" };
            this.productName = "FORT-114";
            this.URL = "firmware.example/fw/114";
            this.terminalName = "FORT-114";
            this.rm = "РМ-28";
            this.microControllerOnBoardType = MicroControllerType.STM32F413VG;
        }

        /// <summary>
        /// Versions below 1.6 get 248, and 1.6 or later get 512; for example sw 1.59 gives 248 and
        /// 1.7 gives 512.
        /// </summary>
        public override int GetMaxPacketSize(double sw)
        {
            if (sw < 1.6)
                return 248;
            else
                return 512;
        }
    }
}
