/*
 * Enumerations for debug commands, debug state request kinds and debug output interfaces. The last
 * two are stored as bytes, and several of their members carry Description texts that can be read
 * through System.ComponentModel.
 */
using System.ComponentModel;

namespace VelteVik
{
    public enum DebugCommands
    {
        BUILDTIME = 0,
        LDR,
        IGN_OFF,
        ERA_KEY,
    }

    public enum DebugStateRequestTypes : byte
    {
        None = 0,
        [Description("Set DebugLevel")] DEBUG_LEVEL_SET = 1,
        [Description("Set DebugIF")] DEBUG_IF_SET = 2,
        [Description("Get DebugState")] DEBUG_STATE_REQUEST = 3,
    }

    public enum DebugIF : byte
    {
        [Description("COM Порт 0")] SERIAL0 = 0,
        [Description("COM Порт 1")] SERIAL1 = 1,
        [Description("COM Порт 2")] SERIAL2 = 2,
        [Description("COM Порт 3")] SERIAL3 = 3,
        [Description("COM Порт 4")] SERIAL4 = 4,
        GPRS = 10,
        FLASH = 11,
        RAW = 12,
        [Description("Через COM в USB-разъеме")]USB = 13,
        /// <summary>
        /// NULL takes 255, the largest byte value, well away from the other interface codes.
        /// </summary>
        NULL =  255,
    }
}
