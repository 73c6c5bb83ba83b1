// Stand-in for the USB devices: GPIB adapters and storage sticks, none attached at first. The
// device-side calls (Insert..., Remove...) attach and detach them and raise the watcher's events.
namespace Xmas12.OS.USB
{
    public class UsbGPIBDevice
    {
        internal static List<UsbGPIBDevice> Attached = new List<UsbGPIBDevice>();

        public string PortName { get; set; }

        public string DeviceID { get; set; }

        public string Product { get; set; }

        public static UsbGPIBDevice GetAttachedGPIBDevice(string name)
        {
            return Attached.FirstOrDefault(d => d.Product.Contains(name));
        }

        public static UsbGPIBDevice GetAttachedGPIBDevice(string deviceId, string name)
        {
            return Attached.FirstOrDefault(d => d.DeviceID == deviceId && d.Product.Contains(name));
        }
    }

    public class UsbDeviceWatcher
    {
        public static UsbDeviceWatcher Instance { get; } = new UsbDeviceWatcher();

        public event EventHandler<UsbStorageCreatEventArgs> OnUsbStorageInserted;
        public event EventHandler<UsbStorageDeleteEventArgs> OnUsbStorageRemoved;
        public event EventHandler<UsbDeviceStatusChangedEventArgs> OnUsbDeviceInserted;
        public event EventHandler<UsbDeviceStatusChangedEventArgs> OnUsbDeviceRemoved;

        public void InsertDevice(UsbGPIBDevice device)
        {
            UsbGPIBDevice.Attached.Add(device);
            OnUsbDeviceInserted?.Invoke(this, new UsbDeviceStatusChangedEventArgs { DeviceID = device.DeviceID });
        }

        public void RemoveDevice(string deviceId)
        {
            UsbGPIBDevice.Attached.RemoveAll(d => d.DeviceID == deviceId);
            OnUsbDeviceRemoved?.Invoke(this, new UsbDeviceStatusChangedEventArgs { DeviceID = deviceId });
        }

        public void InsertStorage(string diskRoot, string driveType, string pnpDeviceId)
        {
            OnUsbStorageInserted?.Invoke(this, new UsbStorageCreatEventArgs { DiskRoot = diskRoot, DriveType = driveType, PNPDeviceID = pnpDeviceId });
        }

        public void RemoveStorage(string pnpDeviceId)
        {
            OnUsbStorageRemoved?.Invoke(this, new UsbStorageDeleteEventArgs { PNPDeviceID = pnpDeviceId });
        }

        public class UsbDeviceStatusChangedEventArgs : EventArgs
        {
            public string DeviceID { get; set; }
        }

        public class UsbStorageCreatEventArgs : EventArgs
        {
            public string DiskRoot { get; set; }
            public string DriveType { get; set; }
            public string PNPDeviceID { get; set; }
        }

        public class UsbStorageDeleteEventArgs : EventArgs
        {
            public string PNPDeviceID { get; set; }
        }
    }
}
