// Stand-in for the maker's Bluetooth framework: the default adapter, a simulated GATT server and
// the adapter and connection watchers, whose state is set by the device side.
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace Obdalio.Windows.Devices.Bluetooth
{
    public static class Bluetooth
    {
        public static global::Windows.Devices.Bluetooth.BluetoothAdapter DefaultAdpater
        {
            get => global::Windows.Devices.Bluetooth.BluetoothAdapter.GetDefaultAsync().Result;
        }
    }

    public class UsbBluetoothDevice
    {
        public string LocalName { get; set; }
    }

    public class BluetoothAdapterWatcher
    {
        public bool IsOnline { get; set; }

        public UsbBluetoothDevice UsbBluetoothDevice { get; set; }
    }

    public class ConnectedDeviceInfo
    {
        public string Address { get; set; }

        public string Name { get; set; }
    }

    public class LEDeviceConnectionWatcher
    {
        public bool IsConnected { get; set; }

        public ConnectedDeviceInfo FirstConnectedDeviceInfo { get; set; }
    }
}

namespace Obdalio.Windows.Devices.Bluetooth.Gatt
{
    public class GATTServer
    {
        private bool _IsPeripheralRoleSupported;

        public GattLocalCharacteristic ReadCharacteristic { get; private set; }

        public GattLocalCharacteristic WriteCharacteristic { get; private set; }

        public GattLocalCharacteristic NotifyCharacteristic { get; private set; }

        public bool IsStartAdvertising { get; private set; }

        /// <summary>
        /// What is on the air while advertising: company id, data and address.
        /// </summary>
        public ushort CompanyId { get; private set; }

        public byte[] Data { get; private set; }

        public string MacAddress { get; private set; }

        public GATTServer(bool isPeripheralRoleSupported)
        {
            _IsPeripheralRoleSupported = isPeripheralRoleSupported;
        }

        public void Initialize()
        {
            ReadCharacteristic = new GattLocalCharacteristic();
            WriteCharacteristic = new GattLocalCharacteristic();
            NotifyCharacteristic = new GattLocalCharacteristic();
        }

        public void StartAdvertising(ushort companyId, byte[] data, string macAddress, int index)
        {
            if (!_IsPeripheralRoleSupported)
                return;
            CompanyId = companyId;
            Data = data;
            MacAddress = macAddress;
            IsStartAdvertising = true;
        }

        public void StopAdvertising()
        {
            IsStartAdvertising = false;
        }
    }
}
