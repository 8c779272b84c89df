/*
 * Terminal type for hardware 06.00 on an STM32F407VG, using every base-class default.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort112ExType : FortType
    {
        public Fort112ExType()
        {
            this.hw = new List<string>() { "06.00" };
            this.productName = "FORT-112EX";
            this.rm = "РМ-14";
            this.microControllerOnBoardType = MicroControllerType.STM32F407VG;
        }
    }
}
