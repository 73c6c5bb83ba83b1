/*
 * Publishes device and system status to subscribers over a Pub socket bound to three configured
 * addresses, with each message keyed by a Topic enum name. Initialize first prepares the hardware:
 * it applies the saved WLAN setting, records an attached GPIB adapter and hooks Wi-Fi, IP-address
 * and USB events. It then starts two background loops that republish system info, diagnostics,
 * GPIB, Ethernet, Wi-Fi and RS232 state about once a second. The GPIB device list in
 * ServiceManager is shared between the publish loop and the USB insert/remove handlers, so every
 * access to it outside start-up goes through ServiceManager.Lockobj. Other parts of the program
 * call the internal methods to push one-off UI and settings events.
 */
using IXVOTRA.BLL.App.Steps;
using IXVOTRA.BLL.Diagnosis;
using IXVOTRA.BLL.ExtInterface;
using IXVOTRA.Common;
using IXVOTRA.Common.Enum;
using IXVOTRA.ConfigCenter;
using IXVOTRA.ConfigCenter.Config;
using IXVOTRA.NngComm;
using IXVOTRA.NngComm.BusinessModel;
using IXVOTRA.NngComm.BusinessModel.Controller;
using IXVOTRA.NngComm.BusinessModel.SysData;
using IXVOTRA.Platform;
using Windows.Devices.Bluetooth;
using Xmas12.Common;
using Xmas12.Diagnosis;
using Xmas12.Log;
using Xmas12.Message.NNG.Protocols;
using Xmas12.Message.NNG.Serialization;
using Xmas12.OS.Network;
using Xmas12.OS.USB;
using Xmas12.OS.WIFI;
using Xmas12.OS.WLAN;

namespace IXVOTRA.BLL.NngService
{
    /// <summary>
    /// Singleton publisher: every publishing method is static and writes through the one shared Pub
    /// socket.
    /// </summary>
    internal class SystemPubService : ServiceBase
    {
        /// <summary>
        /// Lazy creates the instance once, on first access to Entity, so the constructor and its
        /// socket creation run a single time.
        /// </summary>
        private static readonly Lazy<SystemPubService> _Entity = new Lazy<SystemPubService>(() => new SystemPubService());

        internal static SystemPubService Entity => _Entity.Value;

        /// <summary>
        /// Set only by the private constructor, so the static Send path works only after Entity has
        /// been read at least once; before that it is null.
        /// </summary>
        private static Pub _Instance;

        private SystemPubService()
        {
            _Instance = new Pub();
        }

        /// <summary>
        /// Binds the same socket to all three configured addresses, so a subscriber on any of them
        /// receives every topic sent below.
        /// </summary>
        protected override void Listen()
        {
            _Instance.PubListen(ConfigDefine.SystemPubInprocURI);
            _Instance.PubListen(ConfigDefine.SystemPubIpcURI);
            _Instance.PubListen(ConfigDefine.SystemPubTcpURI);
        }

        /// <summary>
        /// Starts the hardware setup and the periodic publishing; the work it launches runs for the
        /// rest of the process.
        /// </summary>
        protected override void Initialize()
        {
            InitializeMsg();
        }

        /// <summary>
        /// The topic string is the enum member's name, so renaming a Topic member changes the wire
        /// topic that subscribers must match. Payloads use MessagePack unless a caller passes
        /// another serializer, and the return value of PubSend is passed back unchanged.
        /// </summary>
        private static int Send<T>(Topic topic, T model, SerializeType serializeType = SerializeType.MessagePack)
        {
            return _Instance.PubSend(topic.ToString(), model, serializeType);
        }

        private static void InitializeMsg()
        {
            // Hardware setup runs before the loops start, so the GPIB device found at start-up is
            // already listed when the first GPIB message goes out.
            InitHwMonitor();
            StartAutoSendLiveData();
        }

        private static void StartAutoSendLiveData()
        {
            SendSystemInfoLiveData();
            SendEthernetLiveData();
        }

        /// <summary>
        /// Runs for the life of the process on a thread-pool task; each pass sends one system-info
        /// message, then sleeps one second. After an exception that reaches this loop it logs the
        /// error and waits two seconds before trying again.
        /// </summary>
        private static void SendSystemInfoLiveData()
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        SystemPubSystemInfo();
                        Thread.Sleep(1000);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex);
                        Thread.Sleep(2000);
                    }
                }
            });
        }

        /// <summary>
        /// All five publishers share one loop and one sleep, so each group goes out about once a
        /// second. Most of them catch their own errors, but SystemPubGPIB does not, so an exception
        /// there skips Ethernet, Wi-Fi and RS232 for that pass and starts the two-second back-off.
        /// </summary>
        private static void SendEthernetLiveData()
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        SystemPubLiveDiagnosis();
                        SystemPubGPIB();
                        SystemPubEthernet(Topic.SystemPubEthernet_DynamicConfig);
                        SystemPubWifi(Topic.GetWifiSuccess);
                        SystemPubRS232();
                        Thread.Sleep(1000);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex);
                        Thread.Sleep(2000);
                    }
                }
            });
        }

        /// <summary>
        /// If the adapter watcher is missing or offline, the message is still sent, with every
        /// field left at its default, so subscribers also learn that Bluetooth is gone. The method
        /// is async void, so callers cannot wait for the send.
        /// </summary>
        internal static async void SystemPubBluetooth()
        {
            var model = new NngBluetooth();
            if (BluetoothManager.AdapterWatcher != null && BluetoothManager.AdapterWatcher.IsOnline)
            {
                model.IsOnline = true;
                var bluetoothAdapter = await BluetoothAdapter.GetDefaultAsync();
                var bluetoothRadio = bluetoothAdapter == null ? null : await bluetoothAdapter.GetRadioAsync();
                // The on/off state is read from the WinRT radio of the default adapter, not from
                // the watcher; with no adapter or radio it reads as off.
                model.IsTurnON = bluetoothRadio?.State == Windows.Devices.Radios.RadioState.On;
                // No MAC is reported for the local adapter; the field is always an empty string.
                model.Name = BluetoothManager.AdapterWatcher?.UsbBluetoothDevice?.LocalName ?? string.Empty;
                model.MAC = string.Empty;
                model.IsConnected = BluetoothManager.LEDeviceConnectionWatcher.IsConnected;
                // Only the first connected device is reported; with no connection, the address and
                // name become empty strings instead of null.
                model.ConnectedMAC = BluetoothManager.LEDeviceConnectionWatcher?.FirstConnectedDeviceInfo?.Address ?? string.Empty;
                model.ConnectedName = BluetoothManager.LEDeviceConnectionWatcher?.FirstConnectedDeviceInfo?.Name ?? string.Empty;
            }
            Send(Topic.GetBluetoothSuccess,
            model);
        }

        internal static void SystemPubGPIB()
        {
            // Holds the same lock as the USB insert/remove handlers, so the list cannot change
            // between the count check and the reads of element zero.
            lock (ServiceManager.Lockobj)
            {
                var model = new NngGPIBInfo();
                // With several GPIB adapters attached, only the first one is described. With none,
                // an empty model is still published.
                if (ServiceManager.GPIBDeviceList != null && ServiceManager.GPIBDeviceList.Count > 0)
                {
                    var gpibConfig = UserConfigManager.GetGPIBConfig();
                    model.PortName = ServiceManager.GPIBDeviceList[0].PortName;
                    model.DeviceID = ServiceManager.GPIBDeviceList[0].DeviceID;
                    model.Product = ServiceManager.GPIBDeviceList[0].Product;
                    // The bus address comes from the saved user configuration, not from the device
                    // itself.
                    model.Address = gpibConfig.Address;
                }
                Send(Topic.GetGPIBSuccess, model);
            }
        }

        internal static void SystemPubRS232()
        {
            try
            {
                // The payload is whatever RepMgr.GetRS232 returns; errors from that call are
                // logged here, so they never stop the shared loop.
                Send(Topic.GetRS232Success,
                    RepMgr.GetRS232());
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// 推送诊断信息
        /// </summary>
        private static void SystemPubLiveDiagnosis()
        {
            try
            {
                var nngDiagnosisCollections = new NngDiagnosisCollections();

                //只展示 Exception，不展示 Warning
                var list = LiveDiagnosis.ExceptionMgr.ExceptionDictionary.Where(o => o.Value.Loglevel == ExceptionLogLevel.ExceptionBitIndex);
                foreach (var exceptionKeyValue in list)
                {
                    nngDiagnosisCollections.DiagnosisList.Add(new NngDiagnosis
                    {
                        ExceptionCode = exceptionKeyValue.Value.ErrorCode,
                        ExceptionTriggerType = TriggerType.LiveDiagnosis,
                        Level = exceptionKeyValue.Value.ExceptionLevel,
                        ExceptionParams = exceptionKeyValue.Value.Params?.ToList() ?? new List<string>(),
                        ExceptionDateTime = exceptionKeyValue.Value.ExceptionDateTime,
                    });
                }
                Send(Topic.SystemActiveDiagnosis, nngDiagnosisCollections);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// 推送以太网
        /// </summary>
        /// <param name="topic"></param>
        private static void SystemPubEthernet(Topic topic)
        {
            try
            {
                var nngEthernets = new NngEthernets();
                var list = NetWorkUtil.GetEthernetAdapterList();
                // One entry is built for each adapter name the utility returns; an empty adapter
                // list still sends an empty collection.
                foreach (var adapterName in list)
                {
                    var ethernet = new EthernetClass(adapterName);
                    nngEthernets.Enthernets.Add(ConvertNngEthernet(ethernet));
                }
                Send(topic, nngEthernets);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private static void SystemPubSystemInfo()
        {
            try
            {
                var nngSystemInfo = new NngSystemInfo();
                var config = UserConfigManager.GetPersonalizationConfig();
                // The clock is read once, so the time sent always matches this snapshot; the date
                // and time format strings come from personalization settings.
                var dtn = DateTime.Now;
                nngSystemInfo.DateTimeInfo = new NngDateTimeInfo
                {
                    DateTimeNow = dtn,
                    DateFormat = config.DateFormat,
                    TimeFormat = config.TimeFormat,
                };
                var nngVolumeInfo = new NngVolumeInfo();
                nngVolumeInfo.Volume = config.VolumeValue;
                nngVolumeInfo.TouchToneEnable = config.EnableTouchTone;
                nngVolumeInfo.PromptToneEnable = config.EnablePromptTone;
                // The config's alarm-tone flag is sent under the overrange-tone name, so both ends
                // must agree on this mapping.
                nngVolumeInfo.OverrangeToneEnable = config.EnableAlarmTone;
                nngVolumeInfo.PressureSwitchToneEnable = config.EnablePressureSwitchTone;

                nngSystemInfo.VolumeInfo = nngVolumeInfo;
                Send(Topic.GetSystemInfoeSuccess, nngSystemInfo);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// 推送Wifi
        /// </summary>
        private static void SystemPubWifi(Topic topic)
        {
            try
            {
                var nngWifi = new NngWifi();
                Wifi wifi = new Wifi();
                // With no WLAN interface GUID, only WlanIsTurnOn = false is set and the rest of
                // the message keeps its defaults. The GUID string must parse as a Guid; if it does
                // not, new Guid throws, the error is logged and nothing is sent.
                if (wifi != null && !string.IsNullOrEmpty(wifi.WlanInterfaceGuid))
                {
                    nngWifi.WlanInterfaceGuid = wifi.WlanInterfaceGuid;
                    var state = WlanManager.Instance.WlanIsTurnOn(new Guid(wifi.WlanInterfaceGuid));
                    nngWifi.WlanIsTurnOn = state;
                    // The WLAN interface is read through the same Ethernet wrapper and converter
                    // as wired adapters, so its IP settings arrive in the same shape.
                    EthernetClass ethernet = new EthernetClass(wifi.WlanInterfaceGuid);
                    nngWifi.Ethernet = ConvertNngEthernet(ethernet);
                    // WiFiIsConnected stays false unless an access point reports itself connected;
                    // only the first one found is described.
                    var accessPoint = wifi.GetAccessPoints()?.FirstOrDefault(m => m.IsConnected);
                    if (accessPoint != null)
                    {
                        nngWifi.WiFiIsConnected = true;
                        nngWifi.WifiName = accessPoint.Name;
                        nngWifi.SignalStrength = accessPoint.SignalStrength;
                    }
                }
                else
                {
                    nngWifi.WlanIsTurnOn = false;
                }
                Send(topic, nngWifi);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Copies each address and DHCP field one by one; a new field on EthernetClass reaches
        /// subscribers only if it is added here.
        /// </summary>
        private static NngEthernet ConvertNngEthernet(EthernetClass ethernet)
        {
            var nngEthernet = new NngEthernet();
            nngEthernet.AdapterName = ethernet.AdapterName;
            nngEthernet.PhysicalAddress = ethernet.PhysicalAddress;
            nngEthernet.IPEnabled = ethernet.IPEnabled;
            nngEthernet.DhcpEnabled = ethernet.DhcpEnabled;
            nngEthernet.DhcpIpAddress = ethernet.DhcpIpAddress;
            nngEthernet.DhcpSubnetMask = ethernet.DhcpSubnetMask;
            nngEthernet.DhcpGateway = ethernet.DhcpGateway;
            nngEthernet.IpAddress = ethernet.IpAddress;
            nngEthernet.SubnetMask = ethernet.SubnetMask;
            nngEthernet.Gateway = ethernet.Gateway;
            nngEthernet.AdapterEnabled = ethernet.AdapterEnabled;
            return nngEthernet;
        }

        #region 二级界面 - Process Diagnostic

        /// <summary>
        /// The type byte is sent as it is, with no checks; the close and start/stop messages below
        /// send an empty byte model instead.
        /// </summary>
        internal static void ProcessDiagnosticUIOpen(byte processDiagnosticType)
        {
            try
            {
                var byteModel = new NngByteModel(processDiagnosticType);
                Send(Topic.ProcessDiagnosticUIOpenSuccess, byteModel);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        internal static void ProcessDiagnosticUIClose()
        {
            try
            {
                var byteModel = new NngByteModel();
                Send(Topic.ProcessDiagnosticUICloseSuccess, byteModel);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        internal static void ProcessDiagnosticUIStartOrStop()
        {
            try
            {
                var byteModel = new NngByteModel();
                Send(Topic.ProcessDiagnosticUStartOrStopSuccess, byteModel);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        #endregion


        /// <summary>
        /// The SCPI, protocol, screen and language methods below forward the caller's model
        /// unchanged on their own topic, and log failures so they are not thrown back to the
        /// caller.
        /// </summary>
        internal static void SCPIProcessUIStart(NngSCPIProcessItem item)
        {
            try
            {
                Send(Topic.SCPIProcessUIStart, item);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }


        internal static void SCPIProcessUIStop(NngSCPIProcessItem item)
        {
            try
            {
                Send(Topic.SCPIProcessUIStop, item);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        internal static void UpdateProtocol(NngCommunicationProtocolInfo para)
        {
            try
            {
                Send(Topic.SystemUpdateProtocol, para);

            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        internal static void UpdateLockScreen(NngBooleanModel state)
        {
            try
            {
                Send(Topic.SystemUpdateLockScreen, state);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
        internal static void UpdateHomeScreen(NngBooleanModel state)
        {
            try
            {
                Send(Topic.SystemUpdateHomeScreen, state);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private static void InitHwMonitor()
        {
            // 开机时尝试连接Wifi
            Wifi wifi = new Wifi();
            // Start-up Wi-Fi policy: if WLAN is enabled in the config, the radio is turned on when
            // needed and the last network is reconnected; if it is disabled, the radio is turned
            // off. Nothing happens when there is no WLAN interface.
            if (wifi != null && !string.IsNullOrEmpty(wifi.WlanInterfaceGuid))
            {
                var isTurnONWifi = WlanManager.Instance.WlanIsTurnOn(new Guid(wifi.WlanInterfaceGuid));
                var wlanconfig = UserConfigManager.GetWALNConfig();
                if (wlanconfig.Enable)
                {
                    if (!isTurnONWifi) isTurnONWifi = WlanManager.Instance.WlanTurnOn(new Guid(wifi.WlanInterfaceGuid));
                    // A reconnect is tried only when a last network name is saved and the radio is
                    // on, whether it was on already or the turn-on call above reported success.
                    if (!string.IsNullOrEmpty(wlanconfig.LastConnectWifiName) & isTurnONWifi)
                    {
                        // Matches the first access point whose name equals the saved one exactly;
                        // if that network is not visible, the reconnect is skipped quietly.
                        var accessPoint = wifi.GetAccessPoints().Where(m => m.Name == wlanconfig.LastConnectWifiName).FirstOrDefault();
                        if (accessPoint != null)
                        {
                            var authRequest = new AuthRequest(accessPoint);
                            // The connect call is started but not awaited, with a timeout argument
                            // of 6000, so start-up does not wait for the Wi-Fi link.
                            accessPoint.ConnectAsync(authRequest, false, null, 6000);
                        }
                    }

                }
                else
                {
                    WlanManager.Instance.WlanTurnOff(new Guid(wifi.WlanInterfaceGuid));
                }
            }

            // wifi开关
            WlanManager.Instance.WifiPowerStateChange += WifiPowerStateChange;
            // IP地址改变
            EthernetClass.OnIPAddressChanged += Ethernet_OnIPAddressChanged;
            // GPIB
            UsbGPIBDevice usbGPIBDevice = UsbGPIBDevice.GetAttachedGPIBDevice("GPIB");
            // Only one GPIB adapter is looked up at start-up; any others are added only when a USB
            // insert event reports them.
            if (usbGPIBDevice != null)
            {
                ServiceManager.GPIBDeviceList.Add(usbGPIBDevice);
            }
            // usb存储检测添加
            UsbDeviceWatcher.Instance.OnUsbStorageInserted += UsbStorageInsertedHandler;
            // usb存储检测释放
            UsbDeviceWatcher.Instance.OnUsbStorageRemoved += UsbStorageRemovedHandler;
            // usb接口变化
            UsbDeviceWatcher.Instance.OnUsbDeviceInserted += Instance_OnUsbDeviceInserted;
            // From here on, GPIB list changes come only from these two USB handlers, which take
            // ServiceManager.Lockobj the same way the GPIB publisher does.
            UsbDeviceWatcher.Instance.OnUsbDeviceRemoved += Instance_OnUsbDeviceRemoved;
        }


        private static void Instance_OnUsbDeviceRemoved(object sender, UsbDeviceWatcher.UsbDeviceStatusChangedEventArgs e)
        {
            lock (ServiceManager.Lockobj)
            {
                // Matches by DeviceID with an ordinal string comparison and removes only the first
                // match; removing a USB device that is not a GPIB adapter finds no match and does
                // nothing.
                var index = ServiceManager.GPIBDeviceList.FindIndex(device => string.Equals(device.DeviceID, e.DeviceID));
                if (index != -1)
                {
                    ServiceManager.GPIBDeviceList.RemoveAt(index);
                }
            }
        }



        private static void Instance_OnUsbDeviceInserted(object sender, UsbDeviceWatcher.UsbDeviceStatusChangedEventArgs e)
        {
            // The device query runs outside the lock, and only the list change is locked, so a
            // slow lookup does not block the publish loop.
            UsbGPIBDevice usbGPIBDevice = UsbGPIBDevice.GetAttachedGPIBDevice(e.DeviceID, "GPIB");
            if (usbGPIBDevice != null)
            {
                lock (ServiceManager.Lockobj)
                    ServiceManager.GPIBDeviceList.Add(usbGPIBDevice);
            }
        }

        /// <summary>
        /// 当前Wifi状态
        /// </summary>
        /// <param name="state"></param>
        private static void WifiPowerStateChange(object sender, bool state)
        {
            try
            {
                var nngWlan = new NngWlan();
                nngWlan.WifiPowerStae = state;
                // Sent at once on each power-change event, separately from the once-a-second Wi-Fi
                // snapshot.
                Send(Topic.WifiPowerState, nngWlan);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// 当前以太网络状态
        /// </summary>
        private static void Ethernet_OnIPAddressChanged()
        {
            // Sends a full Ethernet snapshot on an IP change, using the GetWifiDisconnect topic
            // rather than the periodic DynamicConfig topic.
            SystemPubEthernet(Topic.GetWifiDisconnect);

        }

        private static void UsbStorageInsertedHandler(object sender, UsbDeviceWatcher.UsbStorageCreatEventArgs e)
        {
            try
            {
                var nngUDisksInserted = new NngUDisksInserted()
                {
                    DiskRoot = e.DiskRoot,
                    DriveType = e.DriveType,
                    PNPDeviceID = e.PNPDeviceID,
                };
                // Forwards the watcher's drive root, drive type and PNP ID as they are;
                // subscribers can pair this message with the removal message by PNPDeviceID.
                Send(Topic.UDisksInserted, nngUDisksInserted);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private static void UsbStorageRemovedHandler(object sender, UsbDeviceWatcher.UsbStorageDeleteEventArgs e)
        {
            try
            {
                var nngUDisksDelete = new NngUDisksDelete()
                {
                    PNPDeviceID = e.PNPDeviceID,
                };
                // Only the PNP device ID is sent, so subscribers must match it to the PNPDeviceID
                // from the earlier insert message.
                Send(Topic.UDisksDelete, nngUDisksDelete);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        internal static void SetLanguage(NngLanguage language)
        {
            try
            {
                Send(Topic.SystemSetLanguage, language);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
    }
}
