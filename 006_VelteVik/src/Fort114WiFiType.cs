/*
 * Terminal type for hardware 05.30 on an STM32F413VG, with a firmware URL, terminal name and its
 * own packet sizes.
 */
using System.Collections.Generic;

namespace VelteVik
{
    public class Fort114WiFiType : FortType
    {
        public Fort114WiFiType()
        {
            this.hw = new List<string>() { "05.30" };
            this.productName = "FORT-114 WiFi";
            this.URL = "firmware.example/fw/114/wifi";
            this.terminalName = "114 WiFi";
            this.rm = "РМ-28 WIFI";
            this.microControllerOnBoardType = MicroControllerType.STM32F413VG;
        }

        /// <summary>
        /// A fixed 512-byte limit for any firmware, instead of the base 248.
        /// </summary>
        public override int GetMaxPacketSize(double sw)
        {
            return 512;
        }
        /// <summary>
        /// 87 instead of the base 85; the empty-config size stays at 77.
        /// </summary>
        public override int GetPacketSizeWithDefaultConfig()
        { 
            return 87; 
        }
    }
}
