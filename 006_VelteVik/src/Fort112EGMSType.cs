/*
 * Terminal type for hardware 09.70 on an STM32F413VG; it reports both IsEraGlonassTerminal and
 * IsUveosTerminal as true.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort112EGMSType : FortType
    {
        public Fort112EGMSType()
        {
            this.hw = new List<string>() { "09.70" };
            this.productName = "FORT 112 EG-MS";
            this.rm = "РМ-24S";
            this.microControllerOnBoardType = MicroControllerType.STM32F413VG;
        }
        /// <summary>
        /// 104 bytes for both empty and default configuration, instead of the base 77 and 85.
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
        /// Returns true whatever versions are passed.
        /// </summary>
        public override bool IsUveosTerminal(string hw = "", string sw = "")
        {
            return true;
        }
    }
}
