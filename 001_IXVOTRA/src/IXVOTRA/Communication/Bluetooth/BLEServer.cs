/*
 * Runs a Windows BLE GATT peripheral as a byte transport for a protocol object. The constructor
 * builds the GATT server only when the Windows SDK assembly has been loaded, and Start then begins
 * advertising and hooks the read and write characteristics. Bytes the device writes are added to a
 * receive buffer and handed to the protocol, whose replies come back through the client wrapper
 * into SendResponse. A reply is pushed as notifications when a device has subscribed; otherwise it
 * is queued until the device reads it. Without a GATT server, Start, Stop and SendResponse do
 * nothing.
 */
using IXVOTRA.Platform;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Text;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;
using Obdalio.Comm.Client;
using Obdalio.Comm.Server;
using Obdalio.OS;
using Obdalio.Windows.Devices.Bluetooth;
using Obdalio.Windows.Devices.Bluetooth.Gatt;


namespace IXVOTRA.Communication.Bluetooth
{
    [SupportedOSPlatform("Windows10.0.15086.0")]
    public class BLEServer
    {
        /// <summary>
        /// Parses received bytes and dispatches the requests it finds; while this is null, written
        /// bytes still build up but nothing is parsed.
        /// </summary>
        public IProtocol Protocol { get; set; }


        public GATTServer GattServer { get; private set; }

        /// <summary>
        /// Passed to the protocol as the connection for each received chunk, so the protocol's
        /// replies are routed into SendResponse.
        /// </summary>
        private XBleCommClient Client { get; set; }

        public bool IsStartAdvertising
        {
            get
            {
                if (GattServer != null)
                {
                    return GattServer.IsStartAdvertising;
                }
                return false;
            }
        }
        /// <summary>
        /// Holds reply bytes that wait for a device read when no client has subscribed to
        /// notifications; SendResponse and the read handler both lock on it.
        /// </summary>
        private List<byte> _ReadBuffer = new List<byte>();
        /// <summary>
        /// Every byte the device writes builds up here, and the protocol is given the list itself;
        /// this class never removes bytes from it.
        /// </summary>
        private List<byte> _ReceivedBuffer = new List<byte>();

        public BLEServer(IProtocol protocol)
        {
            Protocol = protocol;
            Client = new XBleCommClient(SendResponse);

            // Must run before InitializeGattServer, which creates the server only if the Windows
            // SDK assembly is loaded by that point.
            PlatformManager.LoadExternalAssemblies();

            InitializeGattServer();
        }

        private void InitializeGattServer()
        {
            // Without a default adapter, the server is created with the peripheral role reported
            // as unsupported.
            bool isPeripheralRoleSupported = false;
            if (Obdalio.Windows.Devices.Bluetooth.Bluetooth.DefaultAdpater != null)
                isPeripheralRoleSupported = Obdalio.Windows.Devices.Bluetooth.Bluetooth.DefaultAdpater.IsPeripheralRoleSupported;
            if (PlatformManager.IsAssemblyLoaded("Microsoft.Windows.SDK.NET") && GattServer == null)
            {
                GattServer = new GATTServer(isPeripheralRoleSupported);
                GattServer.Initialize();
            }
        }

        public void Start(string productCode)
        {
            // Calling Start while already advertising does nothing, so the product code and
            // address from the first call stay in effect.
            if (GattServer != null && !GattServer.IsStartAdvertising)
            {
                string[] mac_address_list = SystemManagement.GetNetCardMACAddressList();
                // Used when no network card address is found.
                string mac_address = "FF:FF:FF:FF:FF:FF";
                if (mac_address_list != null && mac_address_list.Length > 0)
                    mac_address = mac_address_list[0];
                GattServer.StartAdvertising(11801, Encoding.UTF8.GetBytes(productCode), mac_address, 0);

                if (GattServer.ReadCharacteristic != null)
                {
                    // Removing the handler before adding it keeps it from being attached twice
                    // when Start runs again after Stop.
                    GattServer.ReadCharacteristic.ReadRequested -= ReadCharacteristic_ReadRequested;
                    GattServer.ReadCharacteristic.ReadRequested += ReadCharacteristic_ReadRequested;
                }

                if (GattServer.WriteCharacteristic != null)
                {
                    GattServer.WriteCharacteristic.WriteRequested -= WriteCharacteristic_WriteRequested;
                    GattServer.WriteCharacteristic.WriteRequested += WriteCharacteristic_WriteRequested;
                }
            }
        }

        public void Stop()
        {
            if (GattServer != null && GattServer.IsStartAdvertising)
                GattServer.StopAdvertising();
        }

        /// <summary>
        /// XBleCommClient calls this for every outgoing reply. A reply whose offset plus length
        /// runs past the end of the buffer is dropped without error, and so is every reply when
        /// there is no notify characteristic.
        /// </summary>
        public void SendResponse(byte[] buffer, int offset, int length)
        {
            if (GattServer == null)
                return;

            GattLocalCharacteristic characteristicResponseValue = GattServer.NotifyCharacteristic;
            if (characteristicResponseValue != null)
            {
                if (buffer.Length >= offset + length)
                {
                    // With a subscriber, the reply is pushed at once; otherwise it waits in
                    // _ReadBuffer for a read.
                    if (characteristicResponseValue.SubscribedClients.Count > 0)
                    {
                        GattSession gattSession = characteristicResponseValue.SubscribedClients[0].Session;

                        // Only the first subscriber's PDU size sets the piece size, though each
                        // notification goes to every subscribed client. A notification carries
                        // the PDU size less its 3-byte header.
                        int maxBytesToCopy = gattSession.MaxPduSize - 3;

                        // Ceiling division: 50 bytes with a PDU size of 23 give 3 pieces of 20, 20
                        // and 10; a length of 0 sends nothing.
                        int num_of_packets = (length + maxBytesToCopy - 1) / maxBytesToCopy;
                        for (int i = 0; i < num_of_packets; i++)
                        {
                            // In the 50-byte example with 20-byte pieces, piece 2 starts at offset
                            // + 40, and its length of 50 - 40 = 10 stays under the cap.
                            int pieceOffset = offset + i * maxBytesToCopy;
                            int len = length - i * maxBytesToCopy;
                            if (len > maxBytesToCopy)
                                len = maxBytesToCopy;

                            Span<byte> data = new Span<byte>(buffer, pieceOffset, len);

                            DataWriter writer = new DataWriter();
                            writer.WriteBytes(data.ToArray());
                            characteristicResponseValue.NotifyValueAsync(writer.DetachBuffer());
                        }
                    }
                    else
                    {
                        Span<byte> data = new Span<byte>(buffer, offset, length);
                        lock (_ReadBuffer)
                            _ReadBuffer.AddRange(data.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Answers a read with up to the requested length from the front of _ReadBuffer and removes
        /// what it sent, so a long reply takes several reads. With 50 bytes queued and a read
        /// length of 20, 20 bytes go out and 30 remain. The deferral keeps the request open across
        /// the await and is released in finally.
        /// </summary>
        private async void ReadCharacteristic_ReadRequested(GattLocalCharacteristic sender, GattReadRequestedEventArgs args)
        {
            Windows.Foundation.Deferral deferral = args.GetDeferral();

            try
            {
                GattReadRequest grr = await args.GetRequestAsync();
                if (grr != null)
                {
                    lock (_ReadBuffer)
                    if (_ReadBuffer.Count > 0)
                    {
                        DataWriter writer = new DataWriter();
                        int start = 0;
                        int end = (int)grr.Length;
                        // Caps the count at what is queued, so a read length of 64 with 10 bytes
                        // queued sends all 10.
                        if (end > start + _ReadBuffer.Count)
                        {
                            end = _ReadBuffer.Count - start;
                        }
                        if (end > 0)
                        {
                            List<byte> buff = _ReadBuffer.GetRange(start, end);
                            writer.WriteBytes(buff.ToArray());
                            grr.RespondWithValue(writer.DetachBuffer());
                            _ReadBuffer.RemoveRange(start, end);
                        }
                    }
                    else
                    {
                        // Nothing buffered: the device gets an empty value.
                        grr.RespondWithValue(new DataWriter().DetachBuffer());
                    }
                }
            }
            finally
            {
                if (deferral != null)
                    deferral.Dispose();
            }
        }

        /// <summary>
        /// Fetches the write request under a deferral and hands it to OnDataReceived; the deferral
        /// is released even if processing throws.
        /// </summary>
        private async void WriteCharacteristic_WriteRequested(GattLocalCharacteristic sender, GattWriteRequestedEventArgs args)
        {
            Windows.Foundation.Deferral deferral = args.GetDeferral();
            try
            {
                GattWriteRequest gwr = await args.GetRequestAsync();
                if (gwr != null)
                    OnDataReceived(gwr);
            }
            finally
            {
                if (deferral != null)
                    deferral.Dispose();
            }
        }

        /// <summary>
        /// Copies the written value out of the WinRT buffer and appends it to _ReceivedBuffer. The
        /// protocol then gets the whole list plus the index where the new bytes begin. Empty writes
        /// are ignored.
        /// </summary>
        private void OnDataReceived(GattWriteRequest gwr)
        {
            uint len = gwr.Value.Length;
            if (len != 0)
            {
                byte[] buffer = new byte[len];

                DataReader reader = DataReader.FromBuffer(gwr.Value);
                reader.ByteOrder = Windows.Storage.Streams.ByteOrder.LittleEndian;

                reader.ReadBytes(buffer);

                if (buffer.Length > 0)
                {
                    int start = _ReceivedBuffer.Count;
                    _ReceivedBuffer.AddRange(buffer);
                    if (Protocol != null)
                    {
                        IRequest[] requests = Protocol.OnReceive(Client, _ReceivedBuffer, start);

                        // With no dispatcher, the parsed requests are discarded.
                        Protocol.Dispatcher?.Invoke(requests);
                    }
                }
            }
        }
    }
}
