/*
 * Addresses of the system publish socket by transport; Program prints the TCP one at startup.
 */
namespace IXVOTRA.Common
{
    public static class ConfigDefine
    {
        public const string SystemPubInprocURI = "inproc://IXVOTRA.SystemPub";
        public const string SystemPubIpcURI = "ipc://IXVOTRA.SystemPub";
        public const string SystemPubTcpURI = "tcp://127.0.0.1:50100";
    }
}
