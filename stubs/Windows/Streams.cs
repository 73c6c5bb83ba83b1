// Stand-in for the Windows SDK projection's Windows.Storage.Streams buffers, writer and reader.
namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal sealed class ByteBuffer : IBuffer
    {
        public byte[] Data { get; }

        public uint Length { get => (uint)Data.Length; }

        public ByteBuffer(byte[] data)
        {
            Data = data;
        }
    }

    public enum ByteOrder
    {
        LittleEndian,
        BigEndian,
    }

    public sealed class DataWriter
    {
        private List<byte> _Bytes = new List<byte>();

        public void WriteBytes(byte[] value)
        {
            _Bytes.AddRange(value);
        }

        public IBuffer DetachBuffer()
        {
            var buffer = new ByteBuffer(_Bytes.ToArray());
            _Bytes.Clear();
            return buffer;
        }
    }

    public sealed class DataReader
    {
        private byte[] _Data;
        private int _Position;

        public ByteOrder ByteOrder { get; set; }

        public static DataReader FromBuffer(IBuffer buffer)
        {
            // Only ByteBuffer works here; Windows accepts any IBuffer.
            return new DataReader { _Data = ((ByteBuffer)buffer).Data };
        }

        public void ReadBytes(byte[] value)
        {
            Array.Copy(_Data, _Position, value, 0, value.Length);
            _Position += value.Length;
        }
    }
}
