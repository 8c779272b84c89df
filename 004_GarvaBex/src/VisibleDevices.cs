/*
 * Keeps a list of devices in which each IMEI appears at most once. Add skips a device whose IMEI
 * is already present, and Contains, Remove and Find all compare by GetIMEI. Devices without a
 * wrapped FortDevice all report an empty IMEI, so only the first of them is kept.
 */
using System;
using System.Collections.Generic;


namespace GarvaBex
{
    public class VisibleDevices
    {
        List<Device> devicesList = new List<Device>();

        public VisibleDevices()
        {

        }

        /// <summary>
        /// Builds a new list on each read, in insertion order; changing it leaves the stored
        /// devices untouched.
        /// </summary>
        public List<string> DevicesIMEIs
        {
            get
            {
                List<string> result = new List<string>();
                foreach (Device d in devicesList)
                {
                    result.Add(d.GetIMEI());
                }

                return result;
            }
        }

        public int Count
        {
            get
            {
                return devicesList.Count;
            }
        }

        public void Add(Device device)
        {
            if (this.Contains(device))
            {
                return;
            }
            else
            {
                devicesList.Add(device);
            }
        }

        public bool Contains(Device device)
        {
            foreach (Device d in devicesList)
            {
                if (d.GetIMEI() == device.GetIMEI())
                {
                    return true;
                }
            }
            return false;
        }

        public void Remove(Device device)
        {
            int size = devicesList.Count;
            if(!this.Contains(device))
            {
                return;
            }
            else
            {
                // Stops at the first match, which is the only one because Add rejects duplicates.
                for(int i = 0; i < size; i++)
                {
                    if(devicesList[i].GetIMEI()==device.GetIMEI())
                    {
                        devicesList.Remove(devicesList[i]);
                        return;
                    }
                }
            }
        }

        public Device Find(String device)
        {
            try
            {
                // Returns null when no device has this IMEI; errors are logged and also end in
                // null.
                return devicesList.Find(
                (dev) =>
                {
                    return dev.GetIMEI() == device; //поиск по imei
                });
            }
            catch(Exception e)
            {
                mainForm.AddToLog("Произошла ошибка при поиске терминала в списке видимых: " + e.ToString());
            }
            return null;
        }

    }
}
