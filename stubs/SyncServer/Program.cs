// Stand-in for the licence provider that Sync.Client and the installer reach as https://localhost:5443
// (a licence's Provider "localhost") and for the sync service: /getgrpcconfig announces the gRPC port,
// where ISyncService (SyncService.cs) answers over gRPC and gRPC-Web; the licence server's
// /license/generate and /license/renew always refuse, so no licence is made.
// TLS uses the certificate that stubs/start.sh makes and trusts (certs/cert.pem, certs/key.pem).
// Usage: SyncServer [--port 5443] [--grpc-port 5444] [--certs certs] [--data Data/SyncData.xml] [--uploads <temp>/sync-standin-uploads]
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using ProtoBuf.Grpc.Server;
using SyncServerStandIn;

string Arg(string name, string value) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? value;
var port = int.Parse(Arg("--port", "5443"));
var grpcPort = int.Parse(Arg("--grpc-port", "5444"));
var certs = Arg("--certs", Path.Combine(AppContext.BaseDirectory, "certs"));
var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(certs, "cert.pem"), Path.Combine(certs, "key.pem"));

var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.ListenLocalhost(port, listen => listen.UseHttps(certificate));
    kestrel.ListenLocalhost(grpcPort, listen => { listen.Protocols = HttpProtocols.Http1AndHttp2; listen.UseHttps(certificate); });
});
builder.Services.AddCodeFirstGrpc();
builder.Services.AddHttpContextAccessor();
builder.Services.AddSingleton(new SyncData(Arg("--data", Path.Combine(AppContext.BaseDirectory, "Data", "SyncData.xml")), Arg("--uploads", Path.Combine(Path.GetTempPath(), "sync-standin-uploads"))));
var app = builder.Build();
app.UseGrpcWeb(new GrpcWebOptions { DefaultEnabled = true });
app.MapGrpcService<SyncService>();

app.MapGet("/getgrpcconfig", () => Results.Json(new { port = grpcPort }));
app.MapGet("/license/generate", () => Results.Text("Licenční server žádost odmítl.", statusCode: StatusCodes.Status403Forbidden));
app.MapGet("/license/renew", () => Results.Text("Licenční server žádost odmítl.", statusCode: StatusCodes.Status403Forbidden));

Console.WriteLine($"Licence provider stand-in on https://localhost:{port}, sync service on https://localhost:{grpcPort}");
app.Run();
