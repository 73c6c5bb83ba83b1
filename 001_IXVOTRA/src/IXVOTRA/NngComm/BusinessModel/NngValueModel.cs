/*
 * Single-value message bodies: a byte, settable through either constructor, and a boolean
 * defaulting to false.
 */
namespace IXVOTRA.NngComm.BusinessModel
{
    public class NngByteModel
    {
        public byte Value { get; set; }

        public NngByteModel()
        {
        }

        public NngByteModel(byte value)
        {
            Value = value;
        }
    }

    public class NngBooleanModel
    {
        public bool Value { get; set; }
    }
}
