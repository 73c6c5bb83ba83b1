/*
 * Message bodies for attached devices and diagnoses: the GPIB adapter, serial settings, USB
 * storage insertion and removal, and active exception entries.
 */
using IXVOTRA.Common.Enum;

namespace IXVOTRA.NngComm.BusinessModel.SysData
{
    public class NngGPIBInfo
    {
        public string PortName { get; set; }
        public string DeviceID { get; set; }
        public string Product { get; set; }
        public int Address { get; set; }
    }

    /// <summary>
    /// RepMgr.GetRS232 fills this field for field from RS232Config.
    /// </summary>
    public class NngRS232
    {
        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public string Parity { get; set; }
        public string StopBits { get; set; }
    }

    public class NngUDisksInserted
    {
        public string DiskRoot { get; set; }
        public string DriveType { get; set; }
        public string PNPDeviceID { get; set; }
    }

    public class NngUDisksDelete
    {
        /// <summary>
        /// The PNP device id is the only link back to the earlier NngUDisksInserted for the same
        /// disk.
        /// </summary>
        public string PNPDeviceID { get; set; }
    }

    public class NngDiagnosisCollections
    {
        public List<NngDiagnosis> DiagnosisList { get; set; } = new List<NngDiagnosis>();
    }

    public class NngDiagnosis
    {
        public int ExceptionCode { get; set; }
        public TriggerType ExceptionTriggerType { get; set; }
        public int Level { get; set; }
        /// <summary>
        /// Null unless set, unlike DiagnosisList, which starts empty.
        /// </summary>
        public List<string> ExceptionParams { get; set; }
        public DateTime ExceptionDateTime { get; set; }
    }
}
