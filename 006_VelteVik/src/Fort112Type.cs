/*
 * Terminal type matched by hardware 03.00 on an STM32F407VG, with all base-class defaults.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort112Type : FortType
    {
        public Fort112Type()
        {
            this.hw = new List<string>() { "03.00" };
            this.productName = "FORT-112";
            this.rm = "РМ-11";
            this.microControllerOnBoardType = MicroControllerType.STM32F407VG;
        }
    }
}
