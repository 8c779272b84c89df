/*
 * Wraps an optional FortDevice so callers can read its IMEI and channel type without null checks.
 * When no device is held, the accessors fall back to an empty string and FortChanneltype.None;
 * this happens with the parameterless constructor or a null argument.
 */
using ObvaTro;

namespace GarvaBex
{
    public class Device
    {
        FortDevice deviceInfo { get; set; }

        public Device()
        {
        }

        public Device(FortDevice fortDevice)
        {
            this.deviceInfo = fortDevice;
        }

        public bool IsNull {
            get { return deviceInfo == null; }
        }


        public string GetIMEI()
        {
            if(this.IsNull)
            {
                return string.Empty;
            }
            else
            {
                return deviceInfo.FortIMEI;
            }
        }

        /// <summary>
        /// Returns the wrapped device as is, which may be null.
        /// </summary>
        public FortDevice GetDevice()
        {
            return deviceInfo;
        }
        public FortChanneltype ChanelType
        {
            get
            {
                if (this.IsNull)
                {
                    return FortChanneltype.None;
                }
                else
                {
                    return deviceInfo.Channeltype;
                }
            }
        }
    }
}
