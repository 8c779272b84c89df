/*
 * Describes terminal models and picks the model that matches a hardware version string reported by
 * a terminal. Each public subclass fills the internal fields in its constructor and overrides the
 * size and capability queries where it differs. The static lookups find subclasses by reflection,
 * create an instance of each, and test it with CheckHwVersion. The byte readers take hardware and
 * software versions and a flag from a firmware image, at offsets chosen by the microcontroller
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteVik
{
    public class FortType
    {
        /// <summary>
        /// Accepted hardware versions, each in the five-character form that HWsubstring produces.
        /// </summary>
        internal List<string> hw = new List<string>();
        internal string productName = string.Empty;
        internal string rm = string.Empty;
        internal string URL = string.Empty;
        internal string terminalName = string.Empty;
        internal MicroControllerType microControllerOnBoardType;

        public List<string> HW { get { return hw; } }
        public string ProductName { get { return productName; } }
        public string BoardVersionRM { get { return rm; } }
        public string FirmwareURL { get { return URL; } }
        public string TerminalName { get { return terminalName; } }
        public MicroControllerType MicroControllerOnBoardType { get { return microControllerOnBoardType; } }

        /// <summary>
        /// Keeps only the first five characters, so "09.30 rev" gives "09.30". Null, empty or
        /// shorter input gives an empty string.
        /// </summary>
        public static string HWsubstring(string hwFromTerminal)
        {
            if (string.IsNullOrEmpty(hwFromTerminal))
                return string.Empty;

            if (hwFromTerminal.Length < 5)
                return string.Empty;

            return hwFromTerminal.Substring(0, 5);
        }

        public bool CheckHwVersion(string hwFromTerminal)
        {
            if (string.IsNullOrEmpty(hwFromTerminal))
                return false;

            // Exact match after trimming, so "09.3" never matches.
            if (hw.Contains(HWsubstring(hwFromTerminal)))
                return true;

            return false;
        }

        /// <summary>
        /// Scans only direct subclasses that are public in this assembly, creates a new instance of
        /// each, and returns the first match or null. When two types list the same version, as with
        /// 05.40, the result depends on reflection order; GetFortTypesByHW returns all of them.
        /// </summary>
        public static FortType GetFortTypeByHW(string hwFromTerminal)
        {
            if (string.IsNullOrEmpty(hwFromTerminal))
                return null;

            Type baseType = typeof(FortType);

            foreach (Type t in baseType.Assembly.ExportedTypes.Where(t => t.BaseType == baseType))
            {
                FortType ft = (FortType)Activator.CreateInstance(t);

                if (ft.CheckHwVersion(hwFromTerminal))
                    return ft;
            }
            return null;
        }
        public static List<FortType> GetFortTypesByHW(string hwFromTerminal)
        {
            List<FortType> fbb = new List<FortType>();

            if (string.IsNullOrEmpty(hwFromTerminal))
                return fbb;

            Type baseType = typeof(FortType);

            foreach (Type t in baseType.Assembly.ExportedTypes.Where(t => t.BaseType == baseType))
            {
                FortType ft = (FortType)Activator.CreateInstance(t);

                if (ft.CheckHwVersion(hwFromTerminal))
                    fbb.Add(ft);
            }

            return fbb;
        }

        /// <summary>
        /// Reads two bytes at fixed offsets for the microcontroller and formats each as two
        /// lowercase hex digits, joined by a dot: 0x02 and 0x00 give "02.00". For secured images of
        /// some versions, each byte is first XORed with a fixed mask. fwdata must be long enough
        /// for the offsets read, or the indexing throws.
        /// </summary>
        public string GetHwVerFromFile(byte[] fwdata, bool securedBin = false)
        {
            switch (MicroControllerOnBoardType)
            {
                case MicroControllerType.STM32F107VC:
                    // ST: Ф111GL 1.41 (новый загрузчик), ФМП112 1.41
                    return fwdata[481].ToString("x2") + "." + fwdata[480].ToString("x2");

                case MicroControllerType.STM32F407VG:
                    if (securedBin && hw.Contains("07.10"))
                        return ((byte)(fwdata[393] ^ 0x75)).ToString("x2") + "." + ((byte)(fwdata[392] ^ 0xcf)).ToString("x2");
                    else
                        // ST: Ф112EX 1.36+ (Чёрный 112 )
                        return fwdata[393].ToString("x2") + "." + fwdata[392].ToString("x2");

                case MicroControllerType.STM32F413VG:
                    if (securedBin)
                    {
                        if (hw.Contains("09.30") || hw.Contains("09.50") || hw.Contains("09.70") || hw.Contains("09.72"))
                        {
                            return ((byte)(fwdata[473] ^ 0x00)).ToString("x2") + "." + ((byte)(fwdata[472] ^ 0x2D)).ToString("x2");
                        }
                    }
                    return fwdata[473].ToString("x2") + "." + fwdata[472].ToString("x2");

                // This family gives a version only for secured images of 05.40 or 05.50, and an
                // empty string otherwise.
                case MicroControllerType.AT32F435VGT7:
                    if (securedBin)
                    {
                        if (hw.Contains("05.40"))
                        {
                            return ((byte)(fwdata[0] ^ 0x5c)).ToString("x2") + "." + ((byte)(fwdata[1] ^ 0x5c)).ToString("x2");
                        }
                        else if (hw.Contains("05.50"))
                        {
                            return ((byte)(fwdata[0] ^ 0xa4)).ToString("x2") + "." + ((byte)(fwdata[1] ^ 0xa4)).ToString("x2");
                        }
                    }
                    return string.Empty;

                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Uses the same "hh.hh" format and always removes a fixed XOR mask; other microcontrollers
        /// give an empty string.
        /// </summary>
        public string GetSwVerFromFile(byte[] fwdata)
        {
            switch (MicroControllerOnBoardType)
            {
                case MicroControllerType.STM32F407VG:
                    // ST: Ф112EX 1.36+ (Чёрный 112 )
                    return ((byte)(fwdata[393] ^ 0x75)).ToString("x2") + "." + ((byte)(fwdata[392] ^ 0xcf)).ToString("x2");

                case MicroControllerType.STM32F413VG:
                    return ((byte)(fwdata[475] ^ 0xa1)).ToString("x2") + "." + ((byte)(fwdata[474] ^ 0xb2)).ToString("x2");

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// True only when the unmasked flag byte is exactly 1; other microcontrollers always give
        /// false.
        /// </summary>
        public bool EraByteExistsInFile(byte[] fwdata)
        {
            switch (MicroControllerOnBoardType)
            {
                case MicroControllerType.STM32F407VG:
                    return ((byte)(fwdata[397] ^ 0xd2)) == 1;

                case MicroControllerType.STM32F413VG:
                    return ((byte)(fwdata[477] ^ 0xf6)) == 1;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Looks up the type from hw and then asks it. If no type matches, GetFortTypeByHW returns
        /// null and this call throws NullReferenceException; the two size helpers below behave the
        /// same way.
        /// </summary>
        public static int GetMaxPacketSize(string hw, double sw)
        {
            return GetFortTypeByHW(hw).GetMaxPacketSize(sw);
        }
        /// <summary>
        /// The base limit is 248; some subclasses raise it to 512, and some do so only from
        /// firmware 1.6 on.
        /// </summary>
        public virtual int GetMaxPacketSize(double sw)
        {
            return 248;
        }

        public static int GetPacketSizeWithEmptyConfig(string  hw)
        {
            return GetFortTypeByHW(hw).GetPacketSizeWithEmptyConfig();
        }

        public static int GetPacketSizeWithDefaultConfig(string hw)
        {
            return GetFortTypeByHW(hw).GetPacketSizeWithDefaultConfig();
        }

        /// <summary>
        /// The defaults are 77 for an empty config and 85 for the default config, and subclasses
        /// override one or both.
        /// </summary>
        public virtual int GetPacketSizeWithEmptyConfig()
        {
            return 77;
        }

        public virtual int GetPacketSizeWithDefaultConfig()
        {
            return 85;
        }

        public virtual bool IsEraGlonassTerminal()
        {
            return false;
        }

        //<! UVEOS
        public virtual bool IsUveosTerminal(string hw = "", string sw = "")
        {
            return false;
        }

        //<! ASN
        public virtual bool IsAsnTerminal(string hw = "", string sw = "")
        {
            return false;
        }
    }
}
