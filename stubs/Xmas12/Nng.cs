// Replacement for the maker's NNG publisher: real NNG through Debian's libnng1. A message is the
// topic in UTF-8, one 0 byte, then the model serialized by MessagePack's contractless resolver.
using System.Runtime.InteropServices;
using System.Text;
using MessagePack;
using MessagePack.Resolvers;
using Xmas12.Message.NNG.Serialization;

namespace Xmas12.Message.NNG.Serialization
{
    public enum SerializeType
    {
        MessagePack,
    }
}

namespace Xmas12.Message.NNG.Protocols
{
    public class Pub
    {
        [DllImport("libnng.so.1")]
        private static extern int nng_pub0_open(out uint socket);

        [DllImport("libnng.so.1")]
        private static extern int nng_listen(uint socket, string url, IntPtr listener, int flags);

        [DllImport("libnng.so.1")]
        private static extern int nng_send(uint socket, byte[] data, UIntPtr size, int flags);

        private uint _Socket;

        public Pub()
        {
            nng_pub0_open(out _Socket);
        }

        public void PubListen(string url)
        {
            int result = nng_listen(_Socket, url, IntPtr.Zero, 0);
            if (result != 0)
                throw new InvalidOperationException($"nng_listen {url} failed: {result}");
        }

        public int PubSend<T>(string topic, T model, SerializeType serializeType)
        {
            var message = new List<byte>(Encoding.UTF8.GetBytes(topic)) { 0 };
            message.AddRange(MessagePackSerializer.Serialize(model, ContractlessStandardResolver.Options));
            return nng_send(_Socket, message.ToArray(), (UIntPtr)message.Count, 0);
        }
    }
}
