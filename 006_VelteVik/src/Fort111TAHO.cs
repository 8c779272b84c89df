/*
 * Terminal type for hardware 04.10 on an STM32F107VC, and it keeps every base default for sizes
 * and capabilities.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort111TAHO : FortType
    {
        public Fort111TAHO()
        {
            this.hw = new List<string>() { "04.10" };
            this.productName = "FORT-111 TAHO";
            this.rm = "РМ-16";
            this.microControllerOnBoardType = MicroControllerType.STM32F107VC;
        }
    }
}
