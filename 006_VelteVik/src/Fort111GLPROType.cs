/*
 * Terminal type matched by hardware versions 02.00 and 03.00, with its product name, board
 * revision and STM32F107VC microcontroller.
 */
using System.Collections.Generic;

namespace VelteVik
{
    class Fort111GLPROType : FortType
    {
        public Fort111GLPROType()
        {
            this.hw = new List<string>() { "02.00", "03.00" };
            this.productName = "FORT-111GL PRO";
            this.rm = "РМ-09";
            this.microControllerOnBoardType = MicroControllerType.STM32F107VC;
        }
    }
}
