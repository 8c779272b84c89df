/*
 * Device over a LibUsbDotNet UsbDevice. Connect first confirms the named device is present and
 * opens it. On a whole device it then selects configuration 1 and claims interface 0. Finally it
 * opens a reader and a writer on 64-byte bulk endpoints of the second interface entry. Incoming
 * endpoint data is fed to ProcessNewData, while SendPacket writes synchronously. Disconnect stops
 * reading, releases the endpoints and the interface, closes the device and shuts down the library
 * through UsbDevice.Exit.
 */
using LanviTor;
using LibUsbDotNet;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;
using System;
using System.Collections.Generic;

namespace ObvaTro
{
    public class UsbFortDevice : FortDevice
    {
        /// <summary>
        /// Set by the constructor and cleared by DisposeDevice. Disconnect and ResetDevice
        /// dereference it without a null check, so it must be set when they run.
        /// </summary>
        public UsbDevice usbDevice;
        public string UsbDeviceName { get => usbDeviceName; }
        private UsbDeviceInfo usbDeviceInfo;

        /// <summary>
        /// The part of the serial string after '!', which Connect uses to find the device again
        /// among enumerated devices.
        /// </summary>
        private string usbDeviceName = string.Empty;
        /// <summary>
        /// True while Disconnect runs, so SendPacket refuses to write during teardown. It is reset
        /// on both the success path and the error path.
        /// </summary>
        private bool usbClosingProcess = false;


        private UsbEndpointReader USBreader;
        private UsbEndpointWriter USBwriter;
        ReadEndpointID readEndPoint = ReadEndpointID.Ep01;
        WriteEndpointID writeEndPoint = WriteEndpointID.Ep03;

        public UsbFortDevice(UsbDevice _usbDevice, string _usbDeviceName)
        {
            usbDevice = _usbDevice;
            usbDeviceName = _usbDeviceName;
        }

        /// <summary>
        /// Copies the IMEI and the ID from the PnP entry and picks the channel type: DFU when
        /// either DFU flag is set, otherwise USB.
        /// </summary>
        public void AddUsbDeviceInfo(UsbDeviceInfo value)
        {
            usbDeviceInfo = value;
            imei = usbDeviceInfo.FortIMEI;
            id = usbDeviceInfo.ID;
            if (usbDeviceInfo.FortDFU)
                channeltype = FortChanneltype.DFU;
            else
                channeltype = FortChanneltype.USB;
        }

        public override bool Connect()
        {
            try
            {
                //Удостовериться что  необходимое устройство есть в списке устройств 
                // если не найдено то ошибку вывести и возвращаемся

                if (isConnect)
                {
                    // Already connected, so nothing is reopened or re-subscribed.
                    AddToLog(Translator.GetTranslate("Device has initialized"));
                    return true;
                }

                // Re-enumerates every matching USB device each time, so Connect fails early with
                // lastError set when the device is not present.
                if(!UsbFinder.CheckConnectFortDevice(usbDeviceName))
                {
                    lastError = Translator.GetTranslate("Device not connected");
                    AddToLog(lastError);
                    return false;
                }
                //Активируем соединение с контроллером
                usbDevice.Open();

                // В случае микроконтроллера, нужно установить конфигурацию и заблокировать интерфейс
                if (usbDevice is IUsbDevice wholeUsbDevice)
                {
                    // This is a "whole" USB device. Before it can be used,
                    // the desired configuration and interface must be selected.
                    wholeUsbDevice.SetConfiguration(1);
                    wholeUsbDevice.ClaimInterface(0);
                }

                // Uses configuration 0's second interface entry. On a device with fewer than two
                // interfaces the index throws, and the catch turns that into false.
                for (int i = 0; i < usbDevice.Configs[0].InterfaceInfoList[1].EndpointInfoList.Count; ++i)
                {
                    UsbEndpointInfo endpointInfo = usbDevice.Configs[0].InterfaceInfoList[1].EndpointInfoList[i];

                    // Attributes 2 is the USB bulk transfer type. Addresses with the high bit set
                    // (0x81 to 0x86) are IN endpoints and become the reader; 0x01 to 0x06 are OUT
                    // endpoints and become the writer. If several match, the last one found is
                    // used.
                    if ((endpointInfo.Descriptor.Attributes == 2) && (endpointInfo.Descriptor.MaxPacketSize == 64))
                        switch (endpointInfo.Descriptor.EndpointID)
                        {
                            case 0x81:
                                USBreader = usbDevice.OpenEndpointReader(ReadEndpointID.Ep01);
                                break;
                            case 0x82:
                                USBreader = usbDevice.OpenEndpointReader(ReadEndpointID.Ep02);
                                break;
                            case 0x83:
                                USBreader = usbDevice.OpenEndpointReader(ReadEndpointID.Ep03);
                                break;
                            case 0x84:
                                USBreader = usbDevice.OpenEndpointReader(ReadEndpointID.Ep04);
                                break;
                            case 0x85:
                                USBreader = usbDevice.OpenEndpointReader(ReadEndpointID.Ep05);
                                break;
                            case 0x86:
                                USBreader = usbDevice.OpenEndpointReader(ReadEndpointID.Ep06);
                                break;
                            case 0x01:
                                USBwriter = usbDevice.OpenEndpointWriter(WriteEndpointID.Ep01);
                                break;
                            case 0x02:
                                USBwriter = usbDevice.OpenEndpointWriter(WriteEndpointID.Ep02);
                                break;
                            case 0x03:
                                USBwriter = usbDevice.OpenEndpointWriter(WriteEndpointID.Ep03);
                                break;
                            case 0x04:
                                USBwriter = usbDevice.OpenEndpointWriter(WriteEndpointID.Ep04);
                                break;
                            case 0x05:
                                USBwriter = usbDevice.OpenEndpointWriter(WriteEndpointID.Ep05);
                                break;
                            case 0x06:
                                USBwriter = usbDevice.OpenEndpointWriter(WriteEndpointID.Ep06);
                                break;
                        }
                }

                // Both directions are required for a usable link.
                if (USBreader == null || USBwriter == null)
                {
                    AddToLog("Ошибка открытия USB порта: не найдены соответствующие Endpoint");
                    return false;
                }

                // Events are wired only after both endpoints exist; DataReceivedEnabled starts
                // delivery to OnRxEndPointData.
                USBreader.DataReceived += OnRxEndPointData;
                USBreader.DataReceivedEnabled = true;
                // UsbErrorEvent is static, so this handler receives errors from every device until
                // Disconnect removes it.
                UsbDevice.UsbErrorEvent += OnUsbError;

                isConnect = true;
                return true;
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                AddToLog("usbFortDevice connect error: " + lastError);
            }

            return false;
        }

        public override void Disconnect()
        {
            try
            {
                usbClosingProcess = true;

                // Endpoint and device teardown runs only when the device is open and marked
                // connected. The static unsubscribe and UsbDevice.Exit below run in every case.
                if (usbDevice.IsOpen && isConnect)
                {
                    isConnect = false;

                    // Если открыт ресивер по конечной точке, то закрой
                    if (USBreader != null)
                    {
                        // Delivery is disabled and the handler removed before Abort, so no data
                        // reaches ProcessNewData during teardown.
                        USBreader.DataReceivedEnabled = false;
                        USBreader.DataReceived -= OnRxEndPointData;
                        USBreader.Abort();
                        USBreader.Dispose();
                        USBreader = null;
                    }

                    // Если открыт писатель по конечной точке, то закрой
                    if (USBwriter != null)
                    {
                        USBwriter.Abort();
                        USBwriter.Dispose();
                        USBwriter = null;
                    }

                    if (usbDevice != null)
                    {
                        // Очистить активные endpoint (потом сообщит что НЕуказанная bat параметр ошибка)
                        usbDevice.ActiveEndpoints.Clear();

                        // В случае микроконтроллера, нужно установить освободить интерфейс
                        if (usbDevice is IUsbDevice wholeUsbDevice)
                        {
                            wholeUsbDevice.ReleaseInterface(0);
                        }

                        // Закрыть usb связь
                        usbDevice.Close();

                    }


                }

                // Отменяем обработчики событий
                UsbDevice.UsbErrorEvent -= OnUsbError;

                // Освобождаем USB stack
                UsbDevice.Exit();

                AddToLog(Translator.GetTranslate("USB close success"));
                // Cleared here and in the catch, so an error during teardown does not keep
                // blocking later sends.
                usbClosingProcess = false;
            }
            catch (Exception ex)
            {
                lastError = "Error in closing USB: " + ex.ToString();
                AddToLog("Ошибка закрытия USB порта -" + ex.ToString());
                usbClosingProcess = false;

            }
        }
        public override bool ResetDevice()
        {
            // If the device is not an IUsbDevice, the cast yields null and the call throws
            // NullReferenceException.
            return (usbDevice as IUsbDevice).ResetDevice(); ;
        }

        internal override void DisposeDevice()
        {

            // Only drops the reference; Dispose calls this after Disconnect has closed the device.
            usbDevice = null;

        }
        private void OnUsbError(object sender, UsbError e)
        {
            // This one pair of error code and Win32 error number is ignored; every other USB error
            // is logged.
            if (((int)e.ErrorCode == -16367) && (e.Win32ErrorNumber == 31)) // "A device attached to the system is not functioning.       A device attached to the system is not functioning."
                return;

            AddToLog("OnUsbError - " + e.ToString());
        }

        private void OnRxEndPointData(object sender, EndpointDataEventArgs e)
        {
            // Only e.Count bytes of e.Buffer are parsed, passed as ProcessNewData's length
            // argument.
            ProcessNewData(e.Count, e.Buffer);
        }

        public override bool SendPacket(List<byte> data)
        {

            // A missing writer or reader, or one without endpoint info, means the endpoints were
            // never opened or were released by Disconnect.
            if (usbDevice == null || USBwriter?.EndpointInfo == null || USBreader?.EndpointInfo == null)
            {
                AddToLog("USBDevice is disconnected from PC");
                return false;
            }


            // Refuses while the device is closed or while Disconnect is in progress.
            if (!usbDevice.IsOpen || usbClosingProcess)
            {
                return false;
            }

            try
            {
                int bytesWritten;

                // Вот эта часть просто не может вернуть ошибку LibUsbDotNetException, так как используется внутренняя буферизация
                ErrorCode returnValue = USBwriter.Write(data.ToArray(), 2000, out bytesWritten);

                // Write blocks for up to 2000 ms. Any error code other than None counts as
                // failure, and on failure a short write is also logged with both byte counts.
                if (returnValue == ErrorCode.None)
                {
                    return true;
                }
                else
                {
                    if (data.Count != bytesWritten)
                    {
                        AddToLog($"Something wrong... SendPacket {data.Count} bytes, but written to usb {bytesWritten} bytes!");
                    }
                    AddToLog("USBwriter.Write error: " + returnValue.ToString());
                }
            }
            catch (Exception ex)
            {
                AddToLog("SendPacket error: " + ex.ToString());
            }
            return false;
        }

    }
}
