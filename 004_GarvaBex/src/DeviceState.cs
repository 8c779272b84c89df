using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using FortProtocols;

namespace GarvaBex
{
    /// <summary>
    /// Раскладывает состояние терминала по элементам: значение датчика sensor_name, текст и лампочка sensor_name2_lamp,
    /// время последнего контакта и индикаторы - в элемент timeandstate
    /// </summary>
    public static class DeviceState
    {
        public static void SetDeviceState(MTInfo state, byte[] extended)
        {
            Control form = mainForm.MainFormObj;
            if (form != null && form.InvokeRequired)
            {
                form.Invoke((MethodInvoker)delegate { SetDeviceState(state, extended); });
                return;
            }
            if (mainForm.MainTabControl == null)
                return;

            foreach (FCtabItem item in mainForm.MainTabControl.TabPages.SelectMany(page => page.GetProperTabItems(false)))
            {
                if (!string.IsNullOrEmpty(item.StateSensorName) && !string.IsNullOrEmpty(item.StateSensorName2Lamp))
                    item.SetStateValue(SensorText(state, item.StateSensorName), SensorText(state, item.StateSensorName2Lamp));
                else if (!string.IsNullOrEmpty(item.StateSensorName))
                    item.SetStateValue(SensorText(state, item.StateSensorName));
            }

            foreach (FCtabItem item in mainForm.MainTabControl.GetItemsForGroupBoxes(TypeEnums.GroupBoxType.State, false))
            {
                if (item.Type == TypeEnums.ItemType.TimeAndState)
                    item.SetStateValue(state.MTDate.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"), extended == null ? null : new ExtendedState(extended));
            }
        }

        static string SensorText(MTInfo state, string sensor)
        {
            double value = state.getSensorValue(sensor);
            return double.IsNaN(value) ? string.Empty : value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
