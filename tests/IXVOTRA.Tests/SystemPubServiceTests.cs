/*
 * Starts the service once for the test class, after preparing the config file and the simulated
 * devices, and checks what it publishes over nng under each topic. Each check opens a new
 * subscriber and, where needed, triggers the publication on every try until a matching message
 * arrives, because messages published before the subscriber connects are lost. The tests share the
 * started service and the static device state, and several that change this state restore it.
 */
using System.Net.NetworkInformation;
using IXVOTRA.BLL.App.Steps;
using IXVOTRA.BLL.Diagnosis;
using IXVOTRA.BLL.NngService;
using IXVOTRA.Common;
using IXVOTRA.NngComm;
using IXVOTRA.NngComm.BusinessModel;
using IXVOTRA.NngComm.BusinessModel.Controller;
using IXVOTRA.NngComm.BusinessModel.SysData;
using IXVOTRA.Platform;
using Obdalio.Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth;
using Windows.Devices.Radios;
using Xmas12.Common;
using Xmas12.Diagnosis;
using Xmas12.OS.Network;
using Xmas12.OS.USB;
using Xmas12.OS.WIFI;
using Xmas12.OS.WLAN;
using Xunit;

namespace IXVOTRA.Tests
{
    /// <summary>
    /// The input given before the service starts: settings that differ from the shipped ones, a
    /// WLAN interface, powered off, with the last network in range, and an attached GPIB device.
    /// </summary>
    public class ServiceFixture
    {
        public const string WifiGuid = "5b0e3d9c-7a41-4f1e-9c2d-0a6b8e1f2c3d";
        public static readonly UsbGPIBDevice BootDevice = new UsbGPIBDevice { PortName = "GPIB0", DeviceID = "USB\\VID_3923&PID_709B\\01", Product = "GPIB-USB-HS" };
        public static readonly AccessPoint LastNetwork = new AccessPoint { Name = "Lab-5G", SignalStrength = 80 };

        public ServiceFixture()
        {
            // These are the values that SystemInfoCarriesTheUserConfig, LiveDataIsPublished and
            // the WLAN start test expect to see published.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "UserConfig.json"), """
                {
                  "Personalization": { "DateFormat": "dd/MM/yyyy", "TimeFormat": "hh:mm tt", "VolumeValue": 73,
                    "EnableTouchTone": false, "EnablePromptTone": true, "EnableAlarmTone": false, "EnablePressureSwitchTone": true },
                  "GPIB": { "Address": 9 },
                  "WLAN": { "Enable": true, "LastConnectWifiName": "Lab-5G" },
                  "RS232": { "PortName": "/dev/ttyUSB0", "BaudRate": 115200, "DataBits": 7, "Parity": "Even", "StopBits": "Two" }
                }
                """);
            Wifi.InterfaceGuid = WifiGuid;
            Wifi.AccessPointsInRange.Add(new AccessPoint { Name = "Guest", SignalStrength = 40 });
            // Guest comes first and Lab-5G second; the start test expects only the second one,
            // named in LastConnectWifiName, to be connected.
            Wifi.AccessPointsInRange.Add(LastNetwork);
            UsbDeviceWatcher.Instance.InsertDevice(BootDevice);
            // Only entry 1 has the exception level, and LiveDataIsPublished expects a single
            // diagnosis with code 101, so the warning in entry 2 is not listed.
            LiveDiagnosis.ExceptionMgr.ExceptionDictionary[1] = new ExceptionInfo { Loglevel = ExceptionLogLevel.ExceptionBitIndex, ErrorCode = 101, ExceptionLevel = 2, Params = new[] { "P1" } };
            LiveDiagnosis.ExceptionMgr.ExceptionDictionary[2] = new ExceptionInfo { Loglevel = ExceptionLogLevel.WarningBitIndex, ErrorCode = 202 };
            // Runs after all the setup above so that start-up sees it, as
            // StartTurnsWlanOnConnectsTheLastNetworkAndListsGpib checks.
            ServiceManager.Start();
        }
    }

    public class SystemPubServiceTests : IClassFixture<ServiceFixture>
    {
        private static T Next<T>(Topic topic, Func<T, bool> match, Action send = null)
        {
            // A new subscriber on each call means only messages published after it connects count;
            // the using disposes it once a match is found or the tries run out.
            using var subscriber = new Subscriber(topic);
            return subscriber.Until(match, send);
        }

        [Fact]
        public void EveryAddressGetsTheMessages()
        {
            // No send is given, so each address passes only if the service publishes the RS232
            // topic by itself during the tries.
            foreach (var url in new[] { ConfigDefine.SystemPubInprocURI, ConfigDefine.SystemPubIpcURI, ConfigDefine.SystemPubTcpURI })
            {
                using var subscriber = new Subscriber(Topic.GetRS232Success, url);
                subscriber.Until<NngRS232>(m => true);
            }
        }

        [Fact]
        public void SystemInfoCarriesTheUserConfig()
        {
            var info = Next<NngSystemInfo>(Topic.GetSystemInfoeSuccess, m => true);

            Assert.Equal(("dd/MM/yyyy", "hh:mm tt"), (info.DateTimeInfo.DateFormat, info.DateTimeInfo.TimeFormat));
            // Compared with UtcNow, so the published time must be UTC and at most 5 seconds old.
            Assert.InRange(info.DateTimeInfo.DateTimeNow, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow);
            var volume = info.VolumeInfo;
            Assert.Equal((73, false, true, false, true), (volume.Volume, volume.TouchToneEnable, volume.PromptToneEnable, volume.OverrangeToneEnable, volume.PressureSwitchToneEnable));
        }

        [Fact]
        public void LiveDataIsPublished()
        {
            var diagnosis = Next<NngDiagnosisCollections>(Topic.SystemActiveDiagnosis, m => true);
            Assert.Equal(101, Assert.Single(diagnosis.DiagnosisList).ExceptionCode);

            var gpib = Next<NngGPIBInfo>(Topic.GetGPIBSuccess, m => true);
            Assert.Equal(("GPIB0", "GPIB-USB-HS", 9), (gpib.PortName, gpib.Product, gpib.Address));

            var ethernets = Next<NngEthernets>(Topic.SystemPubEthernet_DynamicConfig, m => true);
            var names = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet).Select(n => n.Name);
            Assert.Equal(names, ethernets.Enthernets.Select(e => e.AdapterName));

            var wifi = Next<NngWifi>(Topic.GetWifiSuccess, m => true);
            // Connected to Lab-5G at strength 80, because the config enables WLAN and names that
            // network as the last one.
            Assert.Equal((true, true, "Lab-5G", 80u), (wifi.WlanIsTurnOn, wifi.WiFiIsConnected, wifi.WifiName, wifi.SignalStrength));

            var rs232 = Next<NngRS232>(Topic.GetRS232Success, m => true);
            Assert.Equal(("/dev/ttyUSB0", 115200, 7, "Even", "Two"), (rs232.PortName, rs232.BaudRate, rs232.DataBits, rs232.Parity, rs232.StopBits));
        }

        [Fact]
        public async Task BluetoothIsOfflineUntilTheWatcherIsOnline()
        {
            // SystemPubBluetooth is passed as the trigger, so each try publishes the current
            // Bluetooth state.
            Assert.False(Next<NngBluetooth>(Topic.GetBluetoothSuccess, m => true, SystemPubService.SystemPubBluetooth).IsOnline);

            BluetoothManager.AdapterWatcher.UsbBluetoothDevice = new UsbBluetoothDevice { LocalName = "IX-BT" };
            BluetoothManager.LEDeviceConnectionWatcher.IsConnected = true;
            BluetoothManager.LEDeviceConnectionWatcher.FirstConnectedDeviceInfo = new ConnectedDeviceInfo { Address = "11:22:33:44:55:66", Name = "Tablet" };
            (await (await BluetoothAdapter.GetDefaultAsync()).GetRadioAsync()).State = RadioState.Off;
            // Set last, so a message that reports online already has the fields set above; the
            // match skips any offline messages still arriving.
            BluetoothManager.AdapterWatcher.IsOnline = true;

            var online = Next<NngBluetooth>(Topic.GetBluetoothSuccess, m => m.IsOnline, SystemPubService.SystemPubBluetooth);
            // IsTurnON is false because the radio was set to Off.
            Assert.Equal((false, "IX-BT", true, "11:22:33:44:55:66", "Tablet"), (online.IsTurnON, online.Name, online.IsConnected, online.ConnectedMAC, online.ConnectedName));
        }

        [Fact]
        public void RelaysGoOutUnderTheirTopics()
        {
            var item = new NngSCPIProcessItem { Name = "Sweep" };
            var on = new NngBooleanModel { Value = true };
            // Each entry pairs a topic, the call that publishes under it and the model whose
            // serialized bytes the payload must equal; the close and start-or-stop calls publish a
            // default NngByteModel.
            var relays = new (Topic, Action, object)[]
            {
                (Topic.ProcessDiagnosticUIOpenSuccess, () => SystemPubService.ProcessDiagnosticUIOpen(3), new NngByteModel(3)),
                (Topic.ProcessDiagnosticUICloseSuccess, SystemPubService.ProcessDiagnosticUIClose, new NngByteModel()),
                (Topic.ProcessDiagnosticUStartOrStopSuccess, SystemPubService.ProcessDiagnosticUIStartOrStop, new NngByteModel()),
                (Topic.SCPIProcessUIStart, () => SystemPubService.SCPIProcessUIStart(item), item),
                (Topic.SCPIProcessUIStop, () => SystemPubService.SCPIProcessUIStop(item), item),
                (Topic.SystemUpdateProtocol, () => SystemPubService.UpdateProtocol(new NngCommunicationProtocolInfo { Protocol = "SCPI" }), new NngCommunicationProtocolInfo { Protocol = "SCPI" }),
                (Topic.SystemUpdateLockScreen, () => SystemPubService.UpdateLockScreen(on), on),
                (Topic.SystemUpdateHomeScreen, () => SystemPubService.UpdateHomeScreen(on), on),
                (Topic.SystemSetLanguage, () => SystemPubService.SetLanguage(new NngLanguage { Language = "de-DE" }), new NngLanguage { Language = "de-DE" }),
            };
            // Reading as byte[] compares raw payloads, so both the field values and their
            // serialized form must match.
            foreach (var (topic, send, model) in relays)
                Next<byte[]>(topic, payload => payload.SequenceEqual(Subscriber.Serialize(model)), send);
        }

        [Fact]
        public void StartTurnsWlanOnConnectsTheLastNetworkAndListsGpib()
        {
            Assert.True(WlanManager.Instance.WlanIsTurnOn(new Guid(ServiceFixture.WifiGuid)));
            // Access points keep the fixture's order: Guest stays unconnected and Lab-5G is
            // connected.
            Assert.Equal(new[] { false, true }, Wifi.AccessPointsInRange.Select(a => a.IsConnected));
            Assert.Contains(ServiceFixture.BootDevice, ServiceManager.GPIBDeviceList);
        }

        [Fact]
        public void HardwareEventsArePublished()
        {
            var guid = new Guid(ServiceFixture.WifiGuid);
            // The interface is already on, so on the first try WlanTurnOn changes nothing and only
            // WlanTurnOff raises an event, the off event. On later tries both calls raise events,
            // and the match waits for an off one.
            Next<NngWlan>(Topic.WifiPowerState, m => !m.WifiPowerStae, () => { WlanManager.Instance.WlanTurnOn(guid); WlanManager.Instance.WlanTurnOff(guid); });
            // Turns WLAN back on for the tests that expect it on.
            WlanManager.Instance.WlanTurnOn(guid);

            // Reads the private static Action field OnIPAddressChanged by reflection and calls it
            // on each try as an IP address change; the service answers with the Ethernet list
            // under GetWifiDisconnect.
            var raiseIPAddressChanged = (Action)typeof(EthernetClass).GetField(nameof(EthernetClass.OnIPAddressChanged), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            Assert.NotEmpty(Next<NngEthernets>(Topic.GetWifiDisconnect, m => true, raiseIPAddressChanged).Enthernets);

            // Inserting and then removing the same storage device checks that both messages carry
            // its PNP device ID, and that the insert message also carries its mount root.
            Next<NngUDisksInserted>(Topic.UDisksInserted, m => m.DiskRoot == "/media/stick" && m.PNPDeviceID == "USBSTOR\\1", () => UsbDeviceWatcher.Instance.InsertStorage("/media/stick", "Removable", "USBSTOR\\1"));
            Next<NngUDisksDelete>(Topic.UDisksDelete, m => m.PNPDeviceID == "USBSTOR\\1", () => UsbDeviceWatcher.Instance.RemoveStorage("USBSTOR\\1"));
        }

        [Fact]
        public void GpibIsEmptyWithoutDeviceAndFollowsPlugAndUnplug()
        {
            var other = new UsbGPIBDevice { PortName = "GPIB1", DeviceID = "USB\\VID_3923&PID_709B\\02", Product = "GPIB-USB-B" };
            UsbDeviceWatcher.Instance.RemoveDevice(ServiceFixture.BootDevice.DeviceID);
            // With the only GPIB device removed, the published info has no port name.
            Next<NngGPIBInfo>(Topic.GetGPIBSuccess, m => m.PortName == null);

            UsbDeviceWatcher.Instance.InsertDevice(other);
            Next<NngGPIBInfo>(Topic.GetGPIBSuccess, m => m.PortName == "GPIB1");

            UsbDeviceWatcher.Instance.RemoveDevice(other.DeviceID);
            UsbDeviceWatcher.Instance.InsertDevice(ServiceFixture.BootDevice);
            // Only the boot device is listed after the swap back, so removing a device drops it
            // from the list and inserting it again adds it once.
            Assert.Equal(new[] { ServiceFixture.BootDevice }, ServiceManager.GPIBDeviceList);
        }

        [Fact]
        public void WifiIsOffWithoutAnInterface()
        {
            Wifi.InterfaceGuid = string.Empty;
            var wifi = Next<NngWifi>(Topic.GetWifiSuccess, m => !m.WlanIsTurnOn);
            // Restored before the assertion, so a failed check does not leave later tests without
            // an interface.
            Wifi.InterfaceGuid = ServiceFixture.WifiGuid;

            Assert.Equal((null, false), (wifi.WifiName, wifi.WiFiIsConnected));
        }
    }
}
