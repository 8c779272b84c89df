/*
 * Terminal type for hardware 09.50 on an STM32F413VG, with 104-byte packets and true for both
 * IsEraGlonassTerminal and IsUveosTerminal.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort112EGMTType : FortType
    {
        public Fort112EGMTType()
        {
            this.hw = new List<string>() { "09.50" };
            this.productName = "FORT 112 EG-MT";
            this.rm = "РМ-24T1";
            this.microControllerOnBoardType = MicroControllerType.STM32F413VG;
        }
        /// <summary>
        /// Both size queries return 104, replacing the base defaults of 77 and 85.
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
        /// Ignores its arguments and always returns true.
        /// </summary>
        public override bool IsUveosTerminal(string hw = "", string sw = "")
        {
            return true;
        }
    }
}
