/*
 * Topic names for published messages; a member's text goes on the wire, so renaming one changes
 * what subscribers must match, while reordering changes only the numeric values.
 */
namespace IXVOTRA.NngComm
{
    /// <summary>
    /// The member name is the wire topic.
    /// </summary>
    public enum Topic
    {
        GetSystemInfoeSuccess,
        SystemActiveDiagnosis,
        GetGPIBSuccess,
        SystemPubEthernet_DynamicConfig,
        GetWifiSuccess,
        GetRS232Success,
        GetBluetoothSuccess,
        ProcessDiagnosticUIOpenSuccess,
        ProcessDiagnosticUICloseSuccess,
        ProcessDiagnosticUStartOrStopSuccess,
        SCPIProcessUIStart,
        SCPIProcessUIStop,
        SystemUpdateProtocol,
        SystemUpdateLockScreen,
        SystemUpdateHomeScreen,
        WifiPowerState,
        GetWifiDisconnect,
        UDisksInserted,
        UDisksDelete,
        SystemSetLanguage,
    }
}
