namespace Protocols {

    /// <summary>
    /// Members carry explicit numbers starting at 1, so the default value 0 matches no member of
    /// this enum.
    /// </summary>
    enum BluetoothParamType {
        /// Вывод данных о частоте вращения ротора ГГ
        Frequency = 1,

        /// Вывод данных о температуре двигатя
        Temperature = 2,

        /// Вывод данных о текущих неисправностях
        MalfunctionMask = 3,

        /// Вывод данных о текущих неисправностях и статусах ПА
        UnitEventsMask = 4,

        /// Вывод данных о расходе топлива
        TotalFuelConsumtion = 5,

        BatteryLevel = 6,

        /// Вывод данных о давление цифрового преобразователя
        PneumaticSystemPressure = 7,

        // Вывод данных о положении СВА
        DeflectionAngle = 8,

        /// Вывод данных о входном питании ПА
        BatteryPower = 9
    }
}
