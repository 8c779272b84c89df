using System.Windows.Forms;

namespace GarvaBex
{
    /// <summary>
    /// Класс содержит перечисления, используемые в конфигураторе.
    /// </summary>
    public class TypeEnums
    {
        /// <summary>
        /// Допустимые результаты запроса сканирования окружения.
        /// </summary>
        public enum BleScanRequestResult
        {
            /// <summary>
            /// неопределённая ошибка
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// успех
            /// </summary>
            Success,
            /// <summary>
            /// не установлен флаг требования запроса сканирования
            /// </summary>
            FlagNotFound,
            /// <summary>
            /// устройство в отключённом состоянии
            /// </summary>
            DeviceNotFound,
            /// <summary>
            /// не установлен параметр обязательного сканирования bluetooth
            /// </summary>
            BluetoothParamNotFound,
            /// <summary>
            /// отключение bluetooth
            /// </summary>
            BluetoothOff,
            /// <summary>
            /// невозможна запись флага запроса сканирования
            /// </summary>
            FlagWritingFailed,
            /// <summary>
            /// отсутствует необходимое количество тегов для вывода данных
            /// </summary>
            DisplayBoxesNotFound
        }

        /// <summary>
        /// Допустимые типы групп, собранных в квадратных скобках объединения Grouped
        /// </summary>
        public enum GroupBoxType
        {
            /// <summary>
            /// неопределённый
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// группа состояния
            /// </summary>
            State,
            /// <summary>
            /// настройки протокола ШИНЫ
            /// </summary>
            CAN,
            /// <summary>
            /// долгосрочные настройки алгоритмикса
            /// </summary>
            Algorithmix,
            /// <summary>
            /// блок запроса сканирования окружения с целью сбора MAC-адресов
            /// </summary>
            BluetoothScanner
        }

        /// <summary>
        /// Типы элементов конфигуратора
        /// </summary>
        public enum ItemType
        {
            /// <summary>
            /// неопределённый
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// строка текста
            /// </summary>
            TextEdit,
            /// <summary>
            /// чек-бокс
            /// </summary>
            CheckBox,
            /// <summary>
            /// выпадающий список
            /// </summary>
            ComboBox,
            /// <summary>
            /// строка-лампочка (успех)
            /// </summary>
            Lamp,
            /// <summary>
            /// строка-лампочка с текстом (успех)
            /// </summary>
            LampTextEdit,
            /// <summary>
            /// строка с поворотным контролом для числовых значений
            /// </summary>
            NumericUpDown,
            /// <summary>
            /// строка ввода статьи фин.учёта
            /// </summary>
            Article,
            /// <summary>
            /// чек-лист инверсный
            /// </summary>
            CheckedListBox,
            /// <summary>
            /// строка ввода ЛПН
            /// </summary>
            LPN,
            /// <summary>
            /// кнопка
            /// </summary>
            Button,
            /// <summary>
            /// коментарий
            /// </summary>
            Comment,
            /// <summary>
            /// картинка
            /// </summary>
            Picture,
            /// <summary>
            /// скроллируемый список
            /// </summary>
            ListBox,
            /// <summary>
            /// строка ввода MAC-адреса Bluetooth
            /// </summary>
            BleMACaddress,
            /// <summary>
            /// строка запроса сканирования окружения с целью сбора MAC-адресов
            /// </summary>
            StateRequest,
            /// <summary>
            /// картинка с меняющися во времени изображениями
            /// </summary>
            PictureBox,
            /// <summary>
            /// показ времени последнего контакта
            /// </summary>
            TimeAndState,
            /// <summary>
            /// RichTextBox and Component carry no explicit values, so they take 18 and 19,
            /// following TimeAndState at 17. New members belong at the end so that the existing
            /// numbers stay the same.
            /// </summary>
            RichTextBox,
            Component
        }
    }

    /// <summary>
    /// Данные вкладок.
    /// В перечислении содержатся десятичные значения идентификаторов вкладок.
    /// </summary>
    public enum TabPages
    {
            /// <summary>
            /// Only Common is numbered explicitly, and each later tab takes the next value (State =
            /// 1 up to BlackBox = 13). Inserting or reordering members shifts every tab id after
            /// that point.
            /// </summary>
            Common = 0,
            State,
            Networks,
            InOuts,
            TransportMonitoring,
            Geofences,
            DrivingStyle,
            Orientation,
            PhoneBook,
            PowerControl,
            Algorithmix,
            Calculator,
            Update,
            BlackBox
    }

    /// <summary>
    /// Numbering starts at 1, so default(CurrentLanguage), which is 0, matches no named language.
    /// </summary>
    public enum CurrentLanguage
    {
        Ru = 1,
        En = 2
    }

    /// <summary>
    /// Типы закладок главных вкладок
    /// </summary>
    public enum FCtabControlType
    {
        UnknownType  = 0, //неопределённое значение
        MainTabControl = 1, //закладка с номерами главных вкладок (ряд закладок вверху окна)
        SubTabControl = 2  //закладка с номерами вложенных вкладок (ряд закладок вниху вкладки)
    }

    /// <summary>
    /// Типы маркеров на графиках трасс
    /// </summary>
    public enum MarkerTypeEnum
    {
        /// <summary>
        /// The values are explicit, so members can be reordered without changing their numbers.
        /// Unknown = 0 is also what an unassigned field holds.
        /// </summary>
        Unknown = 0,
        Acceleration = 1,
        Slowdowning = 2,
        SideAcceleration = 3,
        Time = 4,
        Speed = 5,
        Turning = 6
    };

    /// <summary>
    /// Единицы измерения а акселерометра, м/с.с или G
    /// </summary>
    public enum AccUnits
    {
        /// <summary>
        /// No values are given, so Meters = 0 is the default. An uninitialised field therefore
        /// reads as Meters, not Unknown or None. Reordering the members changes their numbers.
        /// </summary>
        Meters,
        G,
        Unknown,
        None
    };
}
