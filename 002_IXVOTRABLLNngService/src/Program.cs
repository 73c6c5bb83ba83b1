/*
 * Starts the services, prints the TCP publish address, then blocks forever.
 */
using IXVOTRA.BLL.NngService;
using IXVOTRA.Common;

ServiceManager.Start();
Console.WriteLine($"Publishing system status on {ConfigDefine.SystemPubTcpURI}");
Thread.Sleep(Timeout.Infinite);
