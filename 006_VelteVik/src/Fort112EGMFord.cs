/*
 * Terminal type for hardware 09.40 on an STM32F413VG that answers true to IsEraGlonassTerminal.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort112EGMFord : FortType
    {
        public Fort112EGMFord()
        {
            this.hw = new List<string>() { "09.40" };
            this.productName = "FORT 112 EG-M Ford";
            this.rm = "РМ-24";
            this.microControllerOnBoardType = MicroControllerType.STM32F413VG;
        }
        /// <summary>
        /// Both packet sizes are 104, which replaces the base 77 for empty config and 85 for
        /// default config.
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
    }
}
