// Replacement for the maker's network helpers, read from .NET's network information.
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Xmas12.OS.Network
{
    public static class NetWorkUtil
    {
        public static List<string> GetEthernetAdapterList()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .Select(n => n.Id)
                .ToList();
        }
    }

    /// <summary>
    /// The IPv4 settings of one adapter; all empty when the adapter is not found.
    /// </summary>
    public class EthernetClass
    {
        public static event Action OnIPAddressChanged;

        static EthernetClass()
        {
            NetworkChange.NetworkAddressChanged += (sender, e) => OnIPAddressChanged?.Invoke();
        }

        public string AdapterName { get; } = string.Empty;
        public string PhysicalAddress { get; } = string.Empty;
        public bool IPEnabled { get; }
        public bool DhcpEnabled { get; }
        public string DhcpIpAddress { get; } = string.Empty;
        public string DhcpSubnetMask { get; } = string.Empty;
        public string DhcpGateway { get; } = string.Empty;
        public string IpAddress { get; } = string.Empty;
        public string SubnetMask { get; } = string.Empty;
        public string Gateway { get; } = string.Empty;
        public bool AdapterEnabled { get; }

        public EthernetClass(string adapterId)
        {
            var adapter = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Id == adapterId);
            if (adapter == null)
                return;
            var properties = adapter.GetIPProperties();
            var address = properties.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            AdapterName = adapter.Name;
            PhysicalAddress = adapter.GetPhysicalAddress().ToString();
            IPEnabled = adapter.Supports(NetworkInterfaceComponent.IPv4);
            AdapterEnabled = adapter.OperationalStatus == OperationalStatus.Up;
            IpAddress = address?.Address.ToString() ?? string.Empty;
            SubnetMask = address?.IPv4Mask.ToString() ?? string.Empty;
            Gateway = properties.GatewayAddresses.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString() ?? string.Empty;
            // Only Windows reports whether DHCP is on.
            DhcpEnabled = OperatingSystem.IsWindows() && properties.GetIPv4Properties().IsDhcpEnabled;
            if (DhcpEnabled)
            {
                DhcpIpAddress = IpAddress;
                DhcpSubnetMask = SubnetMask;
                DhcpGateway = Gateway;
            }
        }
    }
}
