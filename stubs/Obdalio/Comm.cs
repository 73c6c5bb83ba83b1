// Stand-in for the maker's comm framework: the client and server contracts that BLEServer and
// XBleCommClient use.
namespace Obdalio.Comm.Client
{
    public interface ICommClient
    {
        object Locker { get; }
        string Name { get; }
        bool IsOpen { get; }
        int Available { get; }
        bool Connect();
        void DiscardInputBuffer();
        void DiscardOutputBuffer();
        void Disconnect();
        int Receive(byte[] buffer);
        int Receive(byte[] buffer, int size);
        int Receive(byte[] buffer, int offset, int size);
        int ReceiveByte();
        void Send(byte[] buffer);
        void Send(byte[] buffer, int offset);
        void Send(byte[] buffer, int offset, int size);
        void Send(string str);
    }
}

namespace Obdalio.Comm.Server
{
    using Obdalio.Comm.Client;

    public interface IRequest
    {
    }

    public interface IDispatcher
    {
        void Invoke(IRequest[] requests);
    }

    public interface IProtocol
    {
        IDispatcher Dispatcher { get; }

        /// <summary>
        /// Parses the complete requests in buffer, the newest bytes starting at start, and removes
        /// the bytes it used from buffer.
        /// </summary>
        IRequest[] OnReceive(ICommClient client, List<byte> buffer, int start);
    }
}
