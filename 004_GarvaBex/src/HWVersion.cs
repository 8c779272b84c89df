using VelteVik;

namespace GarvaBex
{
    /// <summary>
    /// Аппаратная версия: открытого файла конфигурации и подключённого терминала
    /// </summary>
    public class HWVersion
    {
        public string FileHWFull = string.Empty;
        public string TrackerHWFull = string.Empty;

        // номер вида "05.20" - первые 5 символов полной версии
        public string FileHWNumber { get { return FortType.HWsubstring(FileHWFull); } }
        public string TrackerHWNumber { get { return FortType.HWsubstring(TrackerHWFull); } }
        public bool FileHWEmpty { get { return string.IsNullOrEmpty(FileHWFull); } }

        /// <summary>
        /// Название модели подключённого терминала
        /// </summary>
        public string GetModel()
        {
            return FortType.GetFortTypeByHW(TrackerHWNumber)?.ProductName ?? string.Empty;
        }
    }
}
