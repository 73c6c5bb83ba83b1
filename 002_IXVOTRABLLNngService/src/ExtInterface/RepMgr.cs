/*
 * Builds the serial settings message body from the user settings file, which is read anew on each
 * call.
 */
using IXVOTRA.ConfigCenter;
using IXVOTRA.NngComm.BusinessModel.SysData;

namespace IXVOTRA.BLL.ExtInterface
{
    internal static class RepMgr
    {
        internal static NngRS232 GetRS232()
        {
            var config = UserConfigManager.GetRS232Config();
            // With no settings file, the strings come out null and the numbers zero.
            return new NngRS232
            {
                PortName = config.PortName,
                BaudRate = config.BaudRate,
                DataBits = config.DataBits,
                Parity = config.Parity,
                StopBits = config.StopBits,
            };
        }
    }
}
