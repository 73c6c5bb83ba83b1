// Stand-in for the Wi-Fi device: one simulated WLAN interface, none at first, with the access
// points in range and its power state.
namespace Xmas12.OS.WIFI
{
    public class Wifi
    {
        /// <summary>
        /// Device side: the simulated interface's GUID (empty while there is none) and the access
        /// points in range.
        /// </summary>
        public static string InterfaceGuid { get; set; } = string.Empty;

        public static List<AccessPoint> AccessPointsInRange { get; } = new List<AccessPoint>();

        public string WlanInterfaceGuid { get => InterfaceGuid; }

        public IEnumerable<AccessPoint> GetAccessPoints()
        {
            return AccessPointsInRange;
        }
    }

    public class AccessPoint
    {
        public string Name { get; set; }

        public uint SignalStrength { get; set; }

        public bool IsConnected { get; set; }

        public Task<bool> ConnectAsync(AuthRequest request, bool overwriteProfile, Action<bool> onConnectComplete, int timeout)
        {
            IsConnected = true;
            onConnectComplete?.Invoke(true);
            return Task.FromResult(true);
        }
    }

    public class AuthRequest
    {
        public AuthRequest(AccessPoint accessPoint)
        {
        }
    }
}

namespace Xmas12.OS.WLAN
{
    public class WlanManager
    {
        public static WlanManager Instance { get; } = new WlanManager();

        private HashSet<Guid> _TurnedOn = new HashSet<Guid>();

        public event EventHandler<bool> WifiPowerStateChange;

        public bool WlanIsTurnOn(Guid interfaceGuid)
        {
            return _TurnedOn.Contains(interfaceGuid);
        }

        public bool WlanTurnOn(Guid interfaceGuid)
        {
            if (_TurnedOn.Add(interfaceGuid))
                WifiPowerStateChange?.Invoke(this, true);
            return true;
        }

        public bool WlanTurnOff(Guid interfaceGuid)
        {
            if (_TurnedOn.Remove(interfaceGuid))
                WifiPowerStateChange?.Invoke(this, false);
            return true;
        }
    }
}
