/*
 * Subscribes tests to one topic at a libnng pub/sub address and reads messages until one passes a
 * predicate. It subscribes to the topic's UTF-8 bytes plus a 0 byte, dials the address, and strips
 * that prefix before decoding. The socket opened in the constructor is used by Until and closed by
 * Dispose.
 */
using System.Runtime.InteropServices;
using System.Text;
using IXVOTRA.Common;
using IXVOTRA.NngComm;
using MessagePack;
using MessagePack.Resolvers;
using Xunit;

namespace IXVOTRA.Tests
{
    /// <summary>
    /// A libnng subscriber to one topic; a message is the topic, one 0 byte, then MessagePack.
    /// </summary>
    internal sealed class Subscriber : IDisposable
    {
        [DllImport("libnng.so.1")]
        private static extern int nng_sub0_open(out uint socket);

        [DllImport("libnng.so.1")]
        private static extern int nng_socket_set(uint socket, string name, byte[] value, UIntPtr size);

        [DllImport("libnng.so.1")]
        private static extern int nng_socket_set_ms(uint socket, string name, int ms);

        [DllImport("libnng.so.1")]
        private static extern int nng_dial(uint socket, string url, IntPtr dialer, int flags);

        [DllImport("libnng.so.1")]
        private static extern int nng_recv(uint socket, byte[] data, ref UIntPtr size, int flags);

        [DllImport("libnng.so.1")]
        private static extern int nng_close(uint socket);

        private uint _Socket;
        private int _PrefixLength;

        public Subscriber(Topic topic, string url = ConfigDefine.SystemPubInprocURI)
        {
            // nng matches subscriptions by prefix, so the trailing 0 byte keeps this topic from
            // matching another topic that merely starts with the same text.
            var prefix = Encoding.UTF8.GetBytes(topic + "\0");
            _PrefixLength = prefix.Length;
            nng_sub0_open(out _Socket);
            nng_socket_set(_Socket, "sub:subscribe", prefix, (UIntPtr)prefix.Length);
            // Each receive gives up after 1500 ms, so the 8 tries in Until wait about 12 seconds
            // at most, plus the send calls.
            nng_socket_set_ms(_Socket, "recv-timeout", 1500);
            Assert.Equal(0, nng_dial(_Socket, url, IntPtr.Zero, 0));
        }

        public static byte[] Serialize(object model)
        {
            // Uses the runtime type, so a model held as object is serialized with its real members
            // and can be compared byte for byte with a payload.
            return MessagePackSerializer.Serialize(model.GetType(), model, ContractlessStandardResolver.Options);
        }

        /// <summary>
        /// Receives until a payload matches, calling send before each try: a subscriber misses
        /// what is published before it is connected.
        /// </summary>
        public T Until<T>(Func<T, bool> match, Action send = null)
        {
            var buffer = new byte[1 << 16];
            for (int i = 0; i < 8; i++)
            {
                send?.Invoke();
                var size = (UIntPtr)buffer.Length;
                // A failed receive, such as a timeout, uses up one of the 8 tries.
                if (nng_recv(_Socket, buffer, ref size, 0) != 0)
                    continue;
                var payload = buffer.AsMemory(_PrefixLength, (int)size - _PrefixLength);
                // Asking for byte[] returns the payload undecoded.
                var model = typeof(T) == typeof(byte[]) ? (T)(object)payload.ToArray() : MessagePackSerializer.Deserialize<T>(payload, ContractlessStandardResolver.Options);
                if (match(model))
                    return model;
            }
            throw new Xunit.Sdk.XunitException($"No matching message under {typeof(T).Name}");
        }

        public void Dispose()
        {
            nng_close(_Socket);
        }
    }
}
