/*
 * Message body carrying one protocol string, null unless set.
 */
namespace IXVOTRA.NngComm.BusinessModel.Controller
{
    public class NngCommunicationProtocolInfo
    {
        public string Protocol { get; set; }
    }
}
