// Stand-in for the maker's OS helpers: the MAC address list, read from this machine.
using System.Net.NetworkInformation;

namespace Obdalio.OS
{
    public static class SystemManagement
    {
        public static string[] GetNetCardMACAddressList()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                .Where(a => a.Length > 0)
                .Select(a => string.Join(":", a.Select(b => b.ToString("X2"))))
                .ToArray();
        }
    }
}
