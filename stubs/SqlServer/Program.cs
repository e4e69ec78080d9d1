// Stand-in for SQL Server: a plain loopback TDS 7.4 endpoint (no TLS) that holds its databases in
// memory and answers the statement forms that the project's own code sends, recognised by their
// shape; anything else gets an error saying that the stand-in does not support it.
// Usage: SqlServer [--port 14330]
using System.Net;
using System.Net.Sockets;
using SqlServerStandIn;

var port = int.Parse(args.SkipWhile(a => a != "--port").Skip(1).FirstOrDefault() ?? "14330");
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
var engine = new Engine();
Console.WriteLine($"SQL Server stand-in on 127.0.0.1,{port}");
while (true)
{
    var socket = listener.AcceptSocket();
    new Thread(() => new TdsConnection(socket, engine).Run()) { IsBackground = true }.Start();
}
