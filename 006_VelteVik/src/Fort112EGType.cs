/*
 * Terminal type for hardware 07.10 on an STM32F407VG, with 104-byte packets and true for both
 * IsEraGlonassTerminal and IsUveosTerminal.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort112EGType : FortType
    {
        public Fort112EGType()
        {
            this.hw = new List<string>() { "07.10" };
            this.productName = "FORT 112 EG";
            this.rm = "РМ-17";
            this.microControllerOnBoardType = MicroControllerType.STM32F407VG;
        }
        /// <summary>
        /// 104 bytes for both configurations, replacing the base 77 and 85.
        /// </summary>
        public override int GetPacketSizeWithEmptyConfig()
        {
            return 104;
        }
        public override int GetPacketSizeWithDefaultConfig()
        {
            return 104;
        }

        public override bool IsEraGlonassTerminal()
        {
            return true;
        }

        /// <summary>
        /// Always true, whatever arguments are given.
        /// </summary>
        public override bool IsUveosTerminal(string hw = "", string sw = "")
        {
            return true;
        }
    }
}
