/*
 * Starts only the system publish service, and holds a shared lock object and a GPIB device list.
 */
using Xmas12.OS.USB;

namespace IXVOTRA.BLL.NngService
{
    internal static class ServiceManager
    {
        internal static readonly object Lockobj = new object();

        internal static List<UsbGPIBDevice> GPIBDeviceList = new List<UsbGPIBDevice>();

        internal static void Start()
        {
            SystemPubService.Entity.Start();
        }
    }
}
