using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace GarvaBex
{
    /// <summary>
    /// Настройки программы, хранятся в %LOCALAPPDATA%/TalriVo/config.cfg
    /// </summary>
    public class Config
    {
        public int TcpPort = 65060;
        public bool EnableMapCache = true;
        public bool ShowTooltips = true;
        public AccUnits Units = AccUnits.Meters;
        public MapProvider MapProvider = MapProvider.OpenStreetMap;
        public CurrentLanguage Language = CurrentLanguage.Ru;
        public int NewsFileVer;
        public bool NewsUnread;
        public bool ShowNews = true;
        public bool ShowDeviceConnectedMessage = true;
        public bool LoadImages = true;
        public ApplicationVersion SkipVersion = new ApplicationVersion();
        public List<DrivingStyleProfile> DrivingStyleProfiles = new List<DrivingStyleProfile>();

        /// <summary>
        /// Читает настройки из файла; нет файла или он испорчен - остаются значения по умолчанию
        /// </summary>
        public void Load(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return;
                }

                Config loaded;
                using (var stream = File.OpenRead(path))
                {
                    loaded = (Config)new XmlSerializer(typeof(Config)).Deserialize(stream);
                }

                foreach (var field in typeof(Config).GetFields())
                {
                    if (field.GetValue(loaded) != null)
                    {
                        field.SetValue(this, field.GetValue(loaded));
                    }
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При чтении файла настроек произошла ошибка: " + ex.ToString());
            }
        }

        public void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(Config)).Serialize(stream, this);
            }
        }
    }
}
