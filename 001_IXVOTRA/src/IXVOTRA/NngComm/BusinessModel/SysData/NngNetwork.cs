/*
 * Message bodies for network state: the wired adapters, the Wi-Fi link with its own adapter
 * settings, Wi-Fi power, and the Bluetooth adapter and connection.
 */
namespace IXVOTRA.NngComm.BusinessModel.SysData
{
    public class NngEthernets
    {
        /// <summary>
        /// Starts empty, so a message with no adapters carries an empty list, not null.
        /// </summary>
        public List<NngEthernet> Enthernets { get; set; } = new List<NngEthernet>();
    }

    public class NngEthernet
    {
        public string AdapterName { get; set; }
        public string PhysicalAddress { get; set; }
        public bool IPEnabled { get; set; }
        public bool DhcpEnabled { get; set; }
        public string DhcpIpAddress { get; set; }
        public string DhcpSubnetMask { get; set; }
        public string DhcpGateway { get; set; }
        public string IpAddress { get; set; }
        public string SubnetMask { get; set; }
        public string Gateway { get; set; }
        public bool AdapterEnabled { get; set; }
    }

    public class NngWifi
    {
        public string WlanInterfaceGuid { get; set; }
        public bool WlanIsTurnOn { get; set; }
        /// <summary>
        /// Null unless set; it holds one adapter's settings in the same shape as the wired list.
        /// </summary>
        public NngEthernet Ethernet { get; set; }
        public bool WiFiIsConnected { get; set; }
        public string WifiName { get; set; }
        public uint SignalStrength { get; set; }
    }

    public class NngWlan
    {
        public bool WifiPowerStae { get; set; }
    }

    public class NngBluetooth
    {
        /// <summary>
        /// IsOnline and IsConnected share their names with the watchers in BluetoothManager.
        /// </summary>
        public bool IsOnline { get; set; }
        public bool IsTurnON { get; set; }
        public bool IsConnected { get; set; }
        public string Name { get; set; }
        public string MAC { get; set; }
        public string ConnectedMAC { get; set; }
        public string ConnectedName { get; set; }
    }
}
