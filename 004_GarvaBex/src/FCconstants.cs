namespace GarvaBex
{
    /// <summary>
    /// Аппаратные версии терминалов (см. HW в типах FortType)
    /// </summary>
    public static class FCconstants
    {
        public const string FORT_114_HW = "05.20";
        public const string FORT_114S_HW = "05.25";
        public const string FORT_114WIFI_HW = "05.30";
        public const string FORT_114M_HW = "05.40";
        public const string FORT_114_PLUS_HW = "05.50";
        public const string FORT_112_EGM_HW = "09.30";
        public const string FORT_112_EGMT_HW = "09.50";
    }
}
