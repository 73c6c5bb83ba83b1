// The one short example of the BLEServer library: the caller's line protocol, and the central's side
// played on the stand-in characteristics.
using System.Text;
using IXVOTRA.Communication.Bluetooth;
using Obdalio.Comm.Client;
using Obdalio.Comm.Server;

var server = new BLEServer(new LineProtocol());
server.Start("IX-100");
var gatt = server.GattServer;
Console.WriteLine($"Advertising: company {gatt.CompanyId}, product code {Encoding.UTF8.GetString(gatt.Data)}, address {gatt.MacAddress}");

// A central with no subscription reads the reply back.
gatt.WriteCharacteristic.Write(Encoding.UTF8.GetBytes("*IDN?\n"));
Console.WriteLine($"Read 20: {Text(gatt.ReadCharacteristic.Read(20))}");
Console.WriteLine($"Read 20: {Text(gatt.ReadCharacteristic.Read(20))}");

// A central that subscribes with a PDU size of 23 (20 bytes a notification) and writes a command in
// two pieces.
var central = gatt.NotifyCharacteristic.Subscribe(23);
gatt.WriteCharacteristic.Write(Encoding.UTF8.GetBytes("SYST:"));
gatt.WriteCharacteristic.Write(Encoding.UTF8.GetBytes("VERS?\n"));
foreach (var piece in central.Notifications)
    Console.WriteLine($"Notification, {piece.Length} bytes: {Text(piece)}");

server.Stop();
Console.WriteLine($"Advertising after Stop: {server.IsStartAdvertising}");

static string Text(byte[] bytes) => Encoding.UTF8.GetString(bytes).Replace("\n", "\\n");

/// <summary>
/// Each line ending in \n is one request.
/// </summary>
class LineProtocol : IProtocol
{
    public IDispatcher Dispatcher { get; } = new LineDispatcher();

    public IRequest[] OnReceive(ICommClient client, List<byte> buffer, int start)
    {
        var requests = new List<IRequest>();
        int end;
        while ((end = buffer.IndexOf((byte)'\n')) >= 0)
        {
            requests.Add(new LineRequest(client, Encoding.UTF8.GetString(buffer.GetRange(0, end).ToArray())));
            buffer.RemoveRange(0, end + 1);
        }
        return requests.ToArray();
    }
}

record LineRequest(ICommClient Client, string Line) : IRequest;

/// <summary>
/// Answers each request through its client with the command and a fixed reply.
/// </summary>
class LineDispatcher : IDispatcher
{
    public void Invoke(IRequest[] requests)
    {
        foreach (LineRequest request in requests)
            request.Client.Send(request.Line == "*IDN?" ? "IXVOTRA,IX-100,000123,1.2.0\n" : $"{request.Line} 1.2.0, built 2026-12-01, IX-100 rev C2\n");
    }
}
