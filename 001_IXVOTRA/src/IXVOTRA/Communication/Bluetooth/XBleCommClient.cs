/*
 * Adapts the BLE server to ICommClient as a send-only connection, where every Send overload ends
 * in the callback given to the constructor, which BLEServer points at its SendResponse. Incoming
 * data is not pulled through this object, so the Receive methods always return 0, and it always
 * reports itself open and connected.
 */
using System;
using System.Text;
using Obdalio.Comm.Client;

namespace IXVOTRA.Communication.Bluetooth
{
    public class XBleCommClient : ICommClient
    {
        private object _Locker = new object();
        public object Locker { get { return _Locker; } }

        public string Name { get; private set; }

        private Action<byte[], int, int> SendResponseFunc = null;

        public bool IsOpen { get => true; }

        public int Available { get => 0; }

        public XBleCommClient(Action<byte[], int, int> sendResponseFunc)
        {
            Name = "BLE Comm";
            SendResponseFunc = sendResponseFunc;
        }

        public bool Connect()
        {
            return true;
        }

        public void DiscardInputBuffer()
        {

        }

        public void DiscardOutputBuffer()
        {

        }

        public void Disconnect()
        {

        }

        public int Receive(byte[] buffer)
        {
            return 0;
        }

        public int Receive(byte[] buffer, int size)
        {
            return 0;
        }

        public int Receive(byte[] buffer, int offset, int size)
        {
            return 0;
        }

        public int ReceiveByte()
        {
            return 0;
        }

        private void InternalSend(byte[] buffer, int offset, int length)
        {
            // A null callback turns every send into a no-op.
            SendResponseFunc?.Invoke(buffer, offset, length);
        }

        public void Send(byte[] buffer)
        {
            InternalSend(buffer, 0, buffer.Length);
        }

        public void Send(byte[] buffer, int offset)
        {
            // Sends from offset to the end of the buffer.
            InternalSend(buffer, offset, buffer.Length - offset);
        }

        public void Send(byte[] buffer, int offset, int size)
        {
            InternalSend(buffer, offset, size);
        }

        public void Send(string str)
        {
            // Strings go out as UTF-8.
            byte[] buffer = Encoding.UTF8.GetBytes(str);
            Send(buffer);
        }
    }
}
