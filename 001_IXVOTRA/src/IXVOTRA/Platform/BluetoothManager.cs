/*
 * Holds one process-wide adapter watcher and one LE connection watcher, both created when the
 * class is first used.
 */
using Obdalio.Windows.Devices.Bluetooth;

namespace IXVOTRA.Platform
{
    public static class BluetoothManager
    {
        public static BluetoothAdapterWatcher AdapterWatcher { get; } = new BluetoothAdapterWatcher();

        public static LEDeviceConnectionWatcher LEDeviceConnectionWatcher { get; } = new LEDeviceConnectionWatcher();
    }
}
