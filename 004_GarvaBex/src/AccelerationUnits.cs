namespace GarvaBex
{
    /// <summary>
    /// Единицы измерения ускорения в интерфейсе (м/с² или g)
    /// </summary>
    public class AccelerationUnits
    {
        public AccUnits Units;

        public AccelerationUnits(AccUnits units)
        {
            Units = units;
        }

        /// <summary>
        /// Переводит элементы стиля вождения в заданные единицы; remember - запомнить их как текущие единицы программы
        /// </summary>
        public static void SetAccUnits(AccelerationUnits units, bool remember)
        {
            if (remember)
                mainForm.Units = units.Units;
            if (mainForm.GetTabPage(TabPages.DrivingStyle) != null)
                FCcomboBox.SetAccelerationUnits((int)units.Units);
        }
    }
}
