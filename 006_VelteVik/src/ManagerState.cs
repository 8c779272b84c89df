/*
 * Manager states are numbered from 0 (REST) upward, and each has a Description text. Processing is
 * an alias with the same value as FwUpdateProgress, which is 3.
 */
using System.ComponentModel;

namespace VelteVik
{
    public enum ManagerState
    {
        [Description("Нет команды на отправку")] REST = 0,

        [Description("Идет запрос GetParams")] SendGetParam,

        [Description("Идет запрос SetParams")] SendSetParam,

        [Description("Прошивка устройства")] FwUpdateProgress,

        [Description("Запрос Debug состояния")] DebugStateRequest,

        Processing = FwUpdateProgress
    };
}
