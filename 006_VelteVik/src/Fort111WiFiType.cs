/*
 * Terminal type matched only by hardware 03.00 on an STM32F107VC, with base-class defaults.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort111WiFiType : FortType
    {
        public Fort111WiFiType()
        {
            this.hw = new List<string>() { "03.00" };
            this.productName = "FORT-111 WIFI";
            this.rm = "РМ-09";
            this.microControllerOnBoardType = MicroControllerType.STM32F107VC;
        }
    }
}
