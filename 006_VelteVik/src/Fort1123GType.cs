/*
 * Terminal type for hardware 05.00 on an STM32F407VG; all sizes and capability checks come from
 * the base.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort1123GType : FortType
    {
        public Fort1123GType()
        {
            this.hw = new List<string>() { "05.00" };
            this.productName = "FORT-112 3G";
            this.rm = "РМ-12";
            this.microControllerOnBoardType = MicroControllerType.STM32F407VG;
        }
    }
}
