namespace GarvaBex
{
    /// <summary>
    /// Расширенное состояние терминала (EXT_INFO): по байту на индикатор - питание, GSM, Wi-Fi, Bluetooth, ГНСС
    /// </summary>
    public class ExtendedState
    {
        public string LedPWR = string.Empty;
        public string LedCOMGSM = string.Empty;
        public string LedCOMWIFI = string.Empty;
        public string LedCOMBLE = string.Empty;
        public string LedGNSS = string.Empty;

        public ExtendedState(byte[] bytes)
        {
            string[] leds = new string[5];
            for (int i = 0; i < leds.Length; i++)
                leds[i] = bytes != null && bytes.Length > i ? bytes[i].ToString() : string.Empty;
            LedPWR = leds[0];
            LedCOMGSM = leds[1];
            LedCOMWIFI = leds[2];
            LedCOMBLE = leds[3];
            LedGNSS = leds[4];
        }
    }
}
