/*
 * Shape of the user settings JSON, deserialized by UserConfigManager: one root object with four
 * sections, whose property names are the JSON keys.
 */
namespace IXVOTRA.ConfigCenter.Config
{
    public class UserConfig
    {
        /// <summary>
        /// Each section is created up front, so with no file, or a file lacking this key, the
        /// section is an empty object rather than null.
        /// </summary>
        public PersonalizationConfig Personalization { get; set; } = new PersonalizationConfig();
        public GPIBConfig GPIB { get; set; } = new GPIBConfig();
        public WLANConfig WLAN { get; set; } = new WLANConfig();
        public RS232Config RS232 { get; set; } = new RS232Config();
    }

    public class PersonalizationConfig
    {
        public string DateFormat { get; set; }
        public string TimeFormat { get; set; }
        public int VolumeValue { get; set; }
        public bool EnableTouchTone { get; set; }
        public bool EnablePromptTone { get; set; }
        public bool EnableAlarmTone { get; set; }
        public bool EnablePressureSwitchTone { get; set; }
    }

    public class GPIBConfig
    {
        public int Address { get; set; }
    }

    public class WLANConfig
    {
        public bool Enable { get; set; }
        public string LastConnectWifiName { get; set; }
    }

    public class RS232Config
    {
        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        /// <summary>
        /// Parity and StopBits stay strings here and are copied unchanged into NngRS232.
        /// </summary>
        public string Parity { get; set; }
        public string StopBits { get; set; }
    }
}
