using System;

namespace ObvaTro.Bluetooth
{
    /// <summary>
    /// Event arguments for device found event
    /// </summary>
    public class DeviceFoundEventArgs : EventArgs
    {
        
        /// <summary>
        /// Initializes a new isntance of the DeviceFoundEventArgs class
        /// </summary>
        public DeviceFoundEventArgs() : base()
        {
           
        }
    }
}
