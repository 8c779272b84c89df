/*
 * Terminal type for hardware 04.00 on an STM32F107VC, and it also sets a firmware URL and terminal
 * name.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort111MType : FortType
    {
        public Fort111MType()
        {
            this.hw = new List<string>() { "04.00" };
            this.productName = "FORT 111 M";
            this.URL = "firmware.example/fw/111m";
            this.terminalName = "FORT-111M";
            this.rm = "РМ-10";
            this.microControllerOnBoardType = MicroControllerType.STM32F107VC;
        }
        /// <summary>
        /// Returns 83 instead of the base 85; the empty-config size stays at the base 77.
        /// </summary>
        public override int GetPacketSizeWithDefaultConfig()
        {
            return 83;
        }
    }
}
