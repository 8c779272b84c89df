/*
 * Terminal type for hardware 09.20 or 09.30 on an STM32F413VG, whose capability answers depend on
 * the exact hardware and software strings passed in.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort112EGMType : FortType
    {
        public Fort112EGMType()
        {
            this.hw = new List<string>() { "09.20", "09.30" };
            this.productName = "FORT 112 EG-M";
            this.rm = "РМ-24";
            this.microControllerOnBoardType = MicroControllerType.STM32F413VG;
        }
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
        /// True only when the hardware string contains "09.30" and the software string contains
        /// "1.67". Contains is a substring test, so "11.67" also matches, and the default empty
        /// arguments give false.
        /// </summary>
        public override bool IsUveosTerminal(string currHw = "", string currSw = "")
        {
            if (currHw.Contains("09.30") && currSw.Contains("1.67"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// True for any 09.20, or for 09.30 with software containing "1.62". For example, hw
        /// "09.30" with sw "1.67" gives false here but true from IsUveosTerminal.
        /// </summary>
        public override bool IsAsnTerminal(string currHw = "", string currSw = "")
        {
            if (currHw.Contains("09.20") || (currHw.Contains("09.30") && currSw.Contains("1.62")))
                return true;
            else
                return false;
        }
    }
}
