// Stand-in for LibUsbDotNet (USB access library; not served by the registry here). There is no USB device on this
// machine: the device list is empty, so UsbFinder finds nothing and UsbFortDevice.Connect reports "Device not connected".
// Only the members 005_ObvaTro calls; the device-side types are abstract, since no device exists to implement them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public abstract class UsbDevice
    {
        public static event EventHandler<UsbError> UsbErrorEvent;
        public static UsbRegDeviceList AllDevices { get; } = new UsbRegDeviceList(new UsbRegistry[0]);
        public static void Exit() { }

        public abstract bool IsOpen { get; }
        public abstract UsbDeviceInfo Info { get; }
        public abstract ReadOnlyCollection<UsbConfigInfo> Configs { get; }
        public abstract IList ActiveEndpoints { get; }
        public abstract bool Open();
        public abstract bool Close();
        public abstract UsbEndpointReader OpenEndpointReader(ReadEndpointID id);
        public abstract UsbEndpointWriter OpenEndpointWriter(WriteEndpointID id);
    }

    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);
        bool ClaimInterface(int interfaceId);
        bool ReleaseInterface(int interfaceId);
        bool ResetDevice();
    }

    public abstract class UsbEndpointBase : IDisposable
    {
        public abstract UsbEndpointInfo EndpointInfo { get; }
        public abstract void Abort();
        public abstract void Dispose();
    }

    public abstract class UsbEndpointReader : UsbEndpointBase
    {
        public event EventHandler<EndpointDataEventArgs> DataReceived;
        public bool DataReceivedEnabled { get; set; }
    }

    public abstract class UsbEndpointWriter : UsbEndpointBase
    {
        public abstract ErrorCode Write(byte[] buffer, int timeout, out int transferLength);
    }

    public class UsbError : EventArgs
    {
        public UsbError(ErrorCode errorCode, int win32ErrorNumber, string description)
        {
            ErrorCode = errorCode;
            Win32ErrorNumber = win32ErrorNumber;
            Description = description;
        }
        public ErrorCode ErrorCode { get; }
        public int Win32ErrorNumber { get; }
        public string Description { get; }
        public override string ToString() { return $"{ErrorCode} ({Win32ErrorNumber}): {Description}"; }
    }
}

namespace LibUsbDotNet.Info
{
    public abstract class UsbDeviceInfo
    {
        public abstract string SerialString { get; }
    }

    public class UsbConfigInfo
    {
        public ReadOnlyCollection<UsbInterfaceInfo> InterfaceInfoList { get; set; }
    }

    public class UsbInterfaceInfo
    {
        public ReadOnlyCollection<UsbEndpointInfo> EndpointInfoList { get; set; }
    }

    public class UsbEndpointInfo
    {
        public UsbEndpointDescriptor Descriptor { get; set; }
    }

    public class UsbEndpointDescriptor
    {
        public byte Attributes { get; set; }
        public short MaxPacketSize { get; set; }
        public byte EndpointID { get; set; }
    }
}

namespace LibUsbDotNet.Main
{
    public enum ReadEndpointID : byte { Ep01 = 0x81, Ep02, Ep03, Ep04, Ep05, Ep06 }

    public enum WriteEndpointID : byte { Ep01 = 0x01, Ep02, Ep03, Ep04, Ep05, Ep06 }

    public enum ErrorCode { None = 0 }

    public class EndpointDataEventArgs : EventArgs
    {
        public EndpointDataEventArgs(byte[] buffer, int count) { Buffer = buffer; Count = count; }
        public byte[] Buffer { get; }
        public int Count { get; }
    }

    public class UsbDeviceFinder
    {
        public UsbDeviceFinder(int vid, int pid) { Vid = vid; Pid = pid; }
        public int Vid { get; }
        public int Pid { get; }
    }

    public abstract class UsbRegistry
    {
        public abstract int Vid { get; }
        public abstract int Pid { get; }
        public abstract UsbDevice Device { get; }
    }

    public class UsbRegDeviceList : IEnumerable<UsbRegistry>
    {
        private readonly List<UsbRegistry> registries;
        public UsbRegDeviceList(IEnumerable<UsbRegistry> items) { registries = items.ToList(); }
        public UsbRegDeviceList FindAll(UsbDeviceFinder finder)
        {
            return new UsbRegDeviceList(registries.Where(r => r.Vid == finder.Vid && r.Pid == finder.Pid));
        }
        public IEnumerator<UsbRegistry> GetEnumerator() { return registries.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
