// Stand-in for the Windows SDK projection's Bluetooth adapter and radio: one simulated adapter,
// present, that supports the peripheral role, with its radio on at first.
using Windows.Devices.Radios;

namespace Windows.Devices.Bluetooth
{
    public sealed class BluetoothAdapter
    {
        private static readonly BluetoothAdapter _Default = new BluetoothAdapter();

        private Radio _Radio = new Radio();

        public bool IsPeripheralRoleSupported { get => true; }

        public static Task<BluetoothAdapter> GetDefaultAsync()
        {
            return Task.FromResult(_Default);
        }

        public Task<Radio> GetRadioAsync()
        {
            return Task.FromResult(_Radio);
        }
    }
}

namespace Windows.Devices.Radios
{
    public enum RadioState
    {
        On,
        Off,
    }

    public sealed class Radio
    {
        public RadioState State { get; set; } = RadioState.On;
    }
}
