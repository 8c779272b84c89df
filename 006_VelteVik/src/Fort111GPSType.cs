/*
 * Terminal type for hardware 02.00 or 03.00 on an STM32F107VC; it inherits all sizes and
 * capability answers.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort111GPSType : FortType
    {
        public Fort111GPSType()
        {
            this.hw = new List<string>() { "02.00", "03.00" };
            this.productName = "FORT-111GPS";
            this.rm = "РМ-09";
            this.microControllerOnBoardType = MicroControllerType.STM32F107VC;
        }
    }
}
