/*
 * Terminal type accepting hardware 02.00 or 03.00 on an STM32F107VC, and using every base-class
 * default.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort111GLType : FortType
    {
        public Fort111GLType()
        {
            this.hw = new List<string>() { "02.00", "03.00" };
            this.productName = "FORT-111GL";
            this.rm = "РМ-09";
            this.microControllerOnBoardType = MicroControllerType.STM32F107VC;
        }
    }
}
