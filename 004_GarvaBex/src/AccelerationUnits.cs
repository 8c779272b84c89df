using VelteVik;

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
            // единицы меняются у порогов ускорения (F_ID_MDM_SIZE) на вкладке стиля вождения; нет их - менять нечего
            if (mainForm.GetTabPage(TabPages.DrivingStyle)?.GetProperTabItems().Exists(x => x.VarIdObject.Id == VarId.F_ID_MDM_SIZE) == true)
                FCcomboBox.SetAccelerationUnits((int)units.Units);
        }
    }
}
