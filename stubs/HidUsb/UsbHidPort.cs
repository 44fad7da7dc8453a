// Stand-in for HidUsb.UsbHidPort, the USB HID port of the outside HidUsb library. It opens no real
// device: it finds only the devices that a caller plugged in with Plug (none unless a test does),
// so by default it behaves as "no device connected".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace HidUsb
{
    public class UsbHidPort : IDisposable
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        private static readonly List<HidDevice> s_plugged = new List<HidDevice>();
        private IntPtr m_handle;

        public event EventHandler OnDeviceArrived;
        public event EventHandler OnDeviceRemoved;
        public event EventHandler<DataRecievedEventArgs> OnDataRecieved;

        public int[] VendorId { get; set; } = new int[0];
        public int[] ProductId { get; set; } = new int[0];
        public string ProductName { get; set; }
        public string ProductSerial { get; set; }
        public int VersionNumber { get; set; }
        /// <summary>Class GUID of HID devices.</summary>
        public Guid DeviceClass { get; } = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");
        public int DeviceIdx { get; private set; } = -1;
        public HidDevice[] Devices { get; private set; } = new HidDevice[0];
        public SpecifiedDevice SpecifiedDevice { get; set; }

        /// <summary>Connects a device to the machine, as far as every port can see.</summary>
        public static void Plug(HidDevice device)
        {
            lock (s_plugged) s_plugged.Add(device);
        }

        public static void Unplug(HidDevice device)
        {
            lock (s_plugged) s_plugged.Remove(device);
        }

        /// <summary>Lists the plugged devices whose vendor and product id pair is one of VendorId/ProductId.</summary>
        public void FindAllDevices()
        {
            lock (s_plugged)
            {
                Devices = s_plugged.Where(d => Enumerable.Range(0, Math.Min(VendorId.Length, ProductId.Length))
                    .Any(i => VendorId[i] == d.VendorID && ProductId[i] == d.ProductID)).ToArray();
            }
        }

        /// <summary>Opens the listed device with ProductSerial, or leaves SpecifiedDevice null when it is not there.</summary>
        public void CheckDevicePresent()
        {
            FindAllDevices();
            DeviceIdx = Array.FindIndex(Devices, d => d.ProductSerial == ProductSerial);
            SpecifiedDevice = DeviceIdx == -1 ? null : new SpecifiedDevice(this, Devices[DeviceIdx]);
        }

        public void RegisterHandle(IntPtr handle)
        {
            m_handle = handle;
        }

        /// <summary>Turns device-change window messages into OnDeviceArrived/OnDeviceRemoved.</summary>
        public void ParseMessages(ref Message m)
        {
            if (m.Msg != WM_DEVICECHANGE)
                return;
            if (m.WParam.ToInt32() == DBT_DEVICEARRIVAL)
                OnDeviceArrived?.Invoke(this, EventArgs.Empty);
            else if (m.WParam.ToInt32() == DBT_DEVICEREMOVECOMPLETE)
                OnDeviceRemoved?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseDataRecieved(byte[] data)
        {
            OnDataRecieved?.Invoke(this, new DataRecievedEventArgs(data));
        }

        public void Dispose()
        {
            SpecifiedDevice?.Dispose();
            SpecifiedDevice = null;
        }
    }

    /// <summary>A device as the port lists it. Answer gives the reports the device sends back for each report written to it.</summary>
    public class HidDevice
    {
        public int VendorID { get; set; }
        public int ProductID { get; set; }
        public int VersionNumber { get; set; }
        public string ProductName { get; set; }
        public string ProductSerial { get; set; }
        public string DevicePath { get; set; }
        public Func<byte[], IEnumerable<byte[]>> Answer { get; set; }
    }

    /// <summary>The opened device: reports written to it are answered on another thread, in order, as a HID read would be.</summary>
    public class SpecifiedDevice : IDisposable
    {
        private readonly UsbHidPort m_port;
        private readonly HidDevice m_device;
        private readonly object m_lock = new object();
        private Task m_reading = Task.FromResult(0);
        private bool m_disposed;

        internal SpecifiedDevice(UsbHidPort port, HidDevice device)
        {
            m_port = port;
            m_device = device;
        }

        public void SendData(byte[] data)
        {
            if (m_disposed || m_device.Answer == null)
                return;
            byte[] report = (byte[])data.Clone();
            lock (m_lock)
            {
                m_reading = m_reading.ContinueWith(_ =>
                {
                    foreach (byte[] answer in m_device.Answer(report) ?? new byte[0][])
                        if (!m_disposed)
                            m_port.RaiseDataRecieved(answer);
                });
            }
        }

        public void Dispose()
        {
            m_disposed = true;
        }
    }

    public class DataRecievedEventArgs : EventArgs
    {
        public readonly byte[] data;

        public DataRecievedEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    public class DataSendEventArgs : EventArgs
    {
    }
}
