/*
 * Terminal type for hardware 09.72 on an STM32F413VG, with 104-byte packets and true for
 * IsEraGlonassTerminal.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class TEDIX_V2_LTE_Type : FortType
    {
        public TEDIX_V2_LTE_Type()
        {
            this.hw = new List<string>() { "09.72" };
            this.productName = "TEDIX-V2-LTE";
            this.rm = "РМ-24T1";
            this.microControllerOnBoardType = MicroControllerType.STM32F413VG;
        }
        /// <summary>
        /// 104 bytes for both configurations, instead of the base 77 and 85.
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
        /// Unlike the other 104-byte types above, it keeps IsUveosTerminal false, the same as the
        /// base.
        /// </summary>
        public override bool IsUveosTerminal(string hw = "", string sw = "")
        {
            return false;
        }
    }
}
