namespace GarvaBex
{
    /// <summary>
    /// Вложенные вкладки: значения равны id тегов subtab в new_user_vars.xml
    /// </summary>
    public enum SubtabPages
    {
        Servers = 100,      // TransportMonitoring
        HomeNetwork = 101,  // TransportMonitoring
        Roaming = 102,      // TransportMonitoring
        AltParams = 103,    // TransportMonitoring
        GSM = 110,          // Networks
        CAN = 120,          // InOuts
        CANMask = 121,      // InOuts
        NewCAN = 122,       // InOuts
        RS = 123,           // InOuts
        OneWire = 124,      // InOuts
        Buzzer = 125,       // InOuts
        TeachMode = 130,    // DrivingStyle
        WebUpgrade = 140    // Update
    }
}
