/*
 * Exercises BLEServer through a recording protocol that is also its own dispatcher. Bytes written
 * to the GATT write characteristic reach OnReceive, and the requests it returns go to Invoke.
 * Replies sent through the captured client come back as notifications or as bytes to read. Each
 * test gets a new server, already started under the name IX-100.
 */
using System.Text;
using IXVOTRA.Communication.Bluetooth;
using Obdalio.Comm.Client;
using Obdalio.Comm.Server;
using Obdalio.OS;
using Xunit;

namespace IXVOTRA.Tests
{
    public class BLEServerTests
    {
        private class Request : IRequest
        {
        }

        /// <summary>
        /// Records what BLEServer hands on: each buffer with its start index, and each dispatch.
        /// </summary>
        private class RecordingProtocol : IProtocol, IDispatcher
        {
            public List<(byte[] Buffer, int Start)> Received = new List<(byte[], int)>();
            public List<IRequest[]> Dispatched = new List<IRequest[]>();
            public ICommClient Client;

            public IDispatcher Dispatcher => this;

            public IRequest[] OnReceive(ICommClient client, List<byte> buffer, int start)
            {
                Client = client;
                // Copies the buffer so each entry keeps what was passed at that call, even if the
                // list passed in keeps growing.
                Received.Add((buffer.ToArray(), start));
                return new IRequest[] { new Request() };
            }

            public void Invoke(IRequest[] requests) => Dispatched.Add(requests);
        }

        private readonly RecordingProtocol _Protocol = new RecordingProtocol();
        private readonly BLEServer _Server;

        public BLEServerTests()
        {
            _Server = new BLEServer(_Protocol);
            _Server.Start("IX-100");
        }

        [Fact]
        public void StartAdvertisesAndHooksHandlersOnceAcrossRestart()
        {
            var macs = SystemManagement.GetNetCardMACAddressList();
            Assert.True(_Server.IsStartAdvertising);
            Assert.Equal(11801, _Server.GattServer.CompanyId);
            Assert.Equal("IX-100", Encoding.UTF8.GetString(_Server.GattServer.Data));
            // With no network card, the advertised MAC falls back to FF:FF:FF:FF:FF:FF.
            Assert.Equal(macs.Length > 0 ? macs[0] : "FF:FF:FF:FF:FF:FF", _Server.GattServer.MacAddress);

            _Server.Stop();
            Assert.False(_Server.IsStartAdvertising);
            _Server.Start("IX-100");
            _Server.GattServer.WriteCharacteristic.Write(new byte[] { 1 });

            // The constructor and this restart make two Start calls, so one receive for one write
            // shows the write handler is not attached twice.
            Assert.Single(_Protocol.Received);
        }

        [Fact]
        public void WritesAccumulateAndRequestsGoToDispatcher()
        {
            _Server.GattServer.WriteCharacteristic.Write(new byte[] { 1, 2, 3 });
            _Server.GattServer.WriteCharacteristic.Write(new byte[] { 4, 5 });

            // The second receive sees both writes joined, 3 + 2 = 5 bytes, and Start 3 marks where
            // the new bytes begin; one dispatch follows each receive.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, _Protocol.Received[1].Buffer);
            Assert.Equal(3, _Protocol.Received[1].Start);
            Assert.Equal(2, _Protocol.Dispatched.Count);
        }

        [Fact]
        public void ReplyIsNotifiedInPiecesOfFirstSubscribersPduToEverySubscriber()
        {
            var first = _Server.GattServer.NotifyCharacteristic.Subscribe(23);
            var second = _Server.GattServer.NotifyCharacteristic.Subscribe(100);
            _Server.GattServer.WriteCharacteristic.Write(new byte[] { 1 });

            _Protocol.Client.Send(new byte[50]);

            // Pieces follow the first subscriber's PDU of 23 less 3, so 50 bytes go out as 20, 20
            // and 10 to both subscribers, even the one with 100.
            Assert.Equal(new[] { 20, 20, 10 }, first.Notifications.Select(n => n.Length));
            Assert.Equal(new[] { 20, 20, 10 }, second.Notifications.Select(n => n.Length));
        }

        [Fact]
        public void WithoutSubscriberReplyIsReadFromTheFront()
        {
            var reply = Enumerable.Range(0, 30).Select(i => (byte)i).ToArray();
            _Server.GattServer.WriteCharacteristic.Write(new byte[] { 1 });

            _Protocol.Client.Send(reply);

            // With nobody subscribed, the 30-byte reply is kept for reading: two reads of 20
            // return bytes 0 to 19, then the remaining 10.
            Assert.Equal(reply.Take(20), _Server.GattServer.ReadCharacteristic.Read(20));
            Assert.Equal(reply.Skip(20), _Server.GattServer.ReadCharacteristic.Read(20));
        }

        [Fact]
        public void RangePastTheBufferEndIsDropped()
        {
            _Server.GattServer.WriteCharacteristic.Write(new byte[] { 1 });

            // Offset 5 with count 6 ends at 11, past the 10-byte buffer, so nothing is kept for
            // reading.
            _Protocol.Client.Send(new byte[10], 5, 6);

            Assert.Empty(_Server.GattServer.ReadCharacteristic.Read(20));
        }
    }
}
