/*
 * UsbDeviceInfo classifies one Windows PnP entity from its Description text and takes an ID or
 * IMEI out of its DeviceID. UsbFinder lists all entities through the WMI class Win32_PnPEntity and
 * keeps the classified ones, keyed by DeviceID. Its other methods enumerate devices through
 * LibUsbDotNet by two vendor/product ID pairs. Each found device is wrapped as a UsbFortDevice
 * named by the part of its serial string after '!'. GetFortDevice(UsbDeviceInfo) links the two
 * views by matching that name against FortIMEI.
 */
using LanviTor;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Management;
using XF;

namespace ObvaTro
{
    public class UsbDeviceInfo
    {
        #region [Properties]

        public string DeviceID { get; private set; }

        public string PnpDeviceID { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// True for either DFU kind. GetFortAndDfuDevices keeps entries where this or FortUSB is
        /// set.
        /// </summary>
        public bool FortDFU { get => ATDFU || STDFU; }

        public bool ATDFU { get; private set; }

        public bool STDFU { get; private set; }

        public bool FortUSB { get; private set; }

        public string FortIMEI { get; private set; }
        public string ID { get; private set; }

        #endregion

        public UsbDeviceInfo(string deviceID, string pnpDeviceID, string description)
        {
            DeviceID = deviceID;
            PnpDeviceID = pnpDeviceID;
            Description = description;

            // A missing description leaves every flag false, so GetFortAndDfuDevices drops the
            // entity.
            if (String.IsNullOrEmpty(Description))
            {
                return;
            }

            // The checks run in this order and the first match wins, so a description containing
            // both DFU and Mode is STDFU even if it also contains AT32 DFU IAP. DeviceID must be
            // non-null once a check matches, since it is split.
            if (Description.Contains("DFU") && Description.Contains("Mode"))
            {
                STDFU = true;

                // For a DeviceID like A\B\C the ID is C; with fewer than three parts it becomes
                // UNKNOWN.
                var m = DeviceID.Split('\\');
                if (m.Length < 3)
                {
                    ID = "UNKNOWN";
                }
                else
                {
                    ID = m[2];
                }

                return;
            }

            if (Description.Contains("AT32 DFU IAP"))
            {
                ATDFU = true;
                var m = DeviceID.Split('\\');
                if (m.Length < 3)
                {
                    ID = "UNKNOWN";
                }
                else
                {
                    ID = m[2];
                }

                return;
            }

            if (Description.Contains("FORT"))
            {
                FortUSB = true;
                // For a DeviceID like A!B the IMEI is B, and without '!' it is empty. Only the
                // second part is kept, so A!B!C also gives B.
                var m = DeviceID.Split('!');
                if (m.Length < 2)
                {
                    FortIMEI = "";
                }
                else
                {
                    FortIMEI = m[1];
                }

                return;
            }
        }

        public override string ToString()
        {
            return $"DeviceId: {DeviceID}{Environment.NewLine}PnpDeviceID: {PnpDeviceID}{Environment.NewLine}Description: {Description}";
        }
    }

    public static class UsbFinder
    {

        /// <summary>
        /// UsbDeviceFinder takes the vendor ID first, then the product ID. Both finders share the
        /// vendor and differ only in product.
        /// </summary>
        static UsbDeviceFinder usbFinderFort111 = new UsbDeviceFinder(0x483, 0xF111);
        static UsbDeviceFinder usbFinderFort112 = new UsbDeviceFinder(0x483, 0xF112);

        /// <summary>
        /// Windows only, since it relies on System.Management. Two entities with the same DeviceID
        /// would make Dictionary.Add throw.
        /// </summary>
        public static Dictionary<string, UsbDeviceInfo> GetFortAndDfuDevices()
        {
            Dictionary<string, UsbDeviceInfo> deviceInfos = new Dictionary<string, UsbDeviceInfo>();
            foreach (UsbDeviceInfo item in GetUsbDevices())
            {
                if (item.FortDFU || item.FortUSB)
                {
                    deviceInfos.Add(item.DeviceID, item);
                }
            }

            return deviceInfos;
        }

        private static List<UsbDeviceInfo> GetUsbDevices()
        {
            List<UsbDeviceInfo> devices = new List<UsbDeviceInfo>();

            ManagementObjectCollection collection;
            using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_PnPEntity"))
            {
                // The searcher is disposed right after Get; the collection is enumerated
                // afterwards and disposed explicitly below.
                collection = searcher.Get();
            }

            foreach (var device in collection)
            {
                // Missing WMI properties become null rather than throwing.
                devices.Add(new UsbDeviceInfo(
                device.GetPropertyValue("DeviceID")?.ToString(),
                device.GetPropertyValue("PNPDeviceID")?.ToString(),
                device.GetPropertyValue("Description")?.ToString()
                ));
            }

            collection.Dispose();

            return devices;
        }

        /// <summary>
        /// Выдает список обнаруженных fort-устройств
        /// </summary>
        /// <returns></returns>
        /// <deprecated>Обнаружение через LibUsbDotNet перестало работать</deprecated>
        [Obsolete("Obsolete", false)]
        public static List<UsbFortDevice> GetFortDevices()
        {
            // Still reached through CheckConnectFortDevice, which UsbFortDevice.Connect calls. The
            // 0xF112 finder is searched first, then 0xF111. Any exception is swallowed, and the
            // devices collected so far are returned.
            List<UsbFortDevice> fortDeviceList = new List<UsbFortDevice>();

            try
            {
                // Получаем список всех найденных устройств
                UsbRegDeviceList allDevices = UsbDevice.AllDevices;

                // Фильтруем устройства 1155:61714(т.е.дального типа-F)
                UsbRegDeviceList fortUsbDevices = allDevices.FindAll(usbFinderFort112);
                fortDeviceList.AddRange(ParseFromListRegistries(fortUsbDevices));

                // Фильтруем устройства 1155:61713 (т.е.дального типа-E)
                fortUsbDevices = allDevices.FindAll(usbFinderFort111);
                fortDeviceList.AddRange(ParseFromListRegistries(fortUsbDevices));

            }
            catch
            {

            }


            return fortDeviceList;
        }
        /// <summary>
        /// Returns the first 0xF112 device whose name equals usbDeviceInfo.FortIMEI, then tries the
        /// 0xF111 devices the same way. Returns null if none matches or enumeration throws. A null
        /// FortIMEI never matches, since parsed names are never null. Each call creates new
        /// wrappers for all matching registries.
        /// </summary>
        public static UsbFortDevice GetFortDevice(UsbDeviceInfo usbDeviceInfo)
        {

            try
            {
                // Получаем список всех найденных устройств
                UsbRegDeviceList allDevices = UsbDevice.AllDevices;

                // Фильтруем устройства 1155:61714(т.е.дального типа-F)
                UsbRegDeviceList fortUsbDevices = allDevices.FindAll(usbFinderFort112);
                UsbFortDevice fortDev = ParseFromListRegistries(fortUsbDevices).Find(x => x.UsbDeviceName == usbDeviceInfo.FortIMEI);

                if (fortDev != null)
                {
                    return fortDev;
                }

                // Фильтруем устройства 1155:61713 (т.е.дального типа-E)
                fortUsbDevices = allDevices.FindAll(usbFinderFort111);
                fortDev = ParseFromListRegistries(fortUsbDevices).Find(x => x.UsbDeviceName == usbDeviceInfo.FortIMEI);

                if (fortDev != null)
                {
                    return fortDev;
                }
            }
            catch
            {

            }


            return null;
        }

        private static List<UsbFortDevice> ParseFromListRegistries(UsbRegDeviceList deviceList)
        {
            List<UsbFortDevice> fortDeviceList = new List<UsbFortDevice>();

            try
            {
                foreach (UsbRegistry usbRegistry in deviceList)
                {
                    string usbDeviceName = "";
                    // For a serial string A!B the name is B. Without '!' the name is empty, so all
                    // such devices share the empty name.
                    String[] nameParts = usbRegistry.Device.Info.SerialString.Split('!'); ;
                    if (nameParts.Length < 2)
                        usbDeviceName = "";
                    else
                        usbDeviceName = nameParts[1];
                    // Each wrapper is created unopened; Connect opens it later. An exception on
                    // one registry ends the loop, and the wrappers built before it are returned.
                    UsbFortDevice fortDevice = new UsbFortDevice(usbRegistry.Device, usbDeviceName);
                    fortDeviceList.Add(fortDevice);
                }

            }
            catch
            {

            }


            return fortDeviceList;
        }

        /// <summary>
        /// Выдает первое найденное устройство
        /// </summary>
        /// <returns></returns>
        /// <deprecated>Обнаружение через LibUsbDotNet перестало работать</deprecated>
        [Obsolete("Obsolete", false)]
        public static UsbFortDevice GetFortDevice()
        {
            var UsbDevices = GetFortDevices();

            if (UsbDevices == null)
            {
                return null;
            }
            
            // Firstor default лучше, так как вернет null если ничего не найдено
            return UsbDevices.FirstOrDefault();
        }

        /// <summary>
        /// Проверяет подключение устройства по его имени
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        /// <deprecated>Обнаружение через LibUsbDotNet перестало работать</deprecated>
        [Obsolete("Obsolete", false)]
        public static bool CheckConnectFortDevice(string name)
        {
            // Compares names one by one over a fresh enumeration, so each call costs a full USB
            // scan.
            foreach (var dev in GetFortDevices())
            {
                if (dev.UsbDeviceName == name)
                    return true;
            }

            return false;
        }


    }
}
