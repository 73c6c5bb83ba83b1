// Stand-in for the Windows SDK projection's GATT server types. The characteristic also plays the
// central's side: Subscribe, Write and Read.
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public sealed class GattLocalCharacteristic
    {
        private List<GattSubscribedClient> _SubscribedClients = new List<GattSubscribedClient>();

        public IReadOnlyList<GattSubscribedClient> SubscribedClients { get => _SubscribedClients; }

        public event TypedEventHandler<GattLocalCharacteristic, GattReadRequestedEventArgs> ReadRequested;

        public event TypedEventHandler<GattLocalCharacteristic, GattWriteRequestedEventArgs> WriteRequested;

        /// <summary>
        /// Each client receives at most its PDU size less the 3-byte header; the rest is cut off.
        /// </summary>
        public Task NotifyValueAsync(IBuffer value)
        {
            foreach (var client in _SubscribedClients)
                client.Notifications.Add(((ByteBuffer)value).Data.Take(client.Session.MaxPduSize - 3).ToArray());
            // This stub completes at once with no per-client results, unlike Windows, where
            // NotifyValueAsync yields a notification result for each subscribed client.
            return Task.CompletedTask;
        }

        public GattSubscribedClient Subscribe(ushort maxPduSize)
        {
            var client = new GattSubscribedClient { Session = new GattSession { MaxPduSize = maxPduSize } };
            _SubscribedClients.Add(client);
            return client;
        }

        public void Write(byte[] value)
        {
            WriteRequested?.Invoke(this, new GattWriteRequestedEventArgs(new GattWriteRequest { Value = new ByteBuffer(value) }));
        }

        /// <summary>
        /// Returns what the server responded with, or an empty array when it did not respond.
        /// </summary>
        public byte[] Read(uint length)
        {
            var request = new GattReadRequest { Length = length };
            ReadRequested?.Invoke(this, new GattReadRequestedEventArgs(request));
            return request.Value ?? new byte[0];
        }
    }

    public sealed class GattSubscribedClient
    {
        public GattSession Session { get; internal set; }

        public List<byte[]> Notifications { get; } = new List<byte[]>();
    }

    public sealed class GattSession
    {
        public ushort MaxPduSize { get; internal set; }
    }

    public sealed class GattReadRequestedEventArgs
    {
        private GattReadRequest _Request;

        internal GattReadRequestedEventArgs(GattReadRequest request)
        {
            _Request = request;
        }

        public Deferral GetDeferral()
        {
            return new Deferral();
        }

        public Task<GattReadRequest> GetRequestAsync()
        {
            return Task.FromResult(_Request);
        }
    }

    public sealed class GattWriteRequestedEventArgs
    {
        private GattWriteRequest _Request;

        internal GattWriteRequestedEventArgs(GattWriteRequest request)
        {
            _Request = request;
        }

        public Deferral GetDeferral()
        {
            return new Deferral();
        }

        public Task<GattWriteRequest> GetRequestAsync()
        {
            return Task.FromResult(_Request);
        }
    }

    public sealed class GattReadRequest
    {
        internal byte[] Value;

        public uint Length { get; internal set; }

        public void RespondWithValue(IBuffer value)
        {
            // The bytes are kept for this stub's Read to return, whereas Windows sends them to the
            // remote device.
            Value = ((ByteBuffer)value).Data;
        }
    }

    public sealed class GattWriteRequest
    {
        public IBuffer Value { get; internal set; }
    }
}
