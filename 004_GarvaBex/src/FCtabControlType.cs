using System.Windows.Forms;

namespace GarvaBex
{
    public enum FCtabControlType 
    {
        /// <summary>
        /// UnknownType is 0, the default for an unset tab control type.
        /// </summary>
        UnknownType = 0x00,
        MainTabControl = 0x01, //main tabs
        SubTabControl = 0x02, //tabs inside tabpages (for example "CAN parser tab inside CAN tabpage")
    }
}
