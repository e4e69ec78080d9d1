using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Dalroria.Core.Sql.Client;
using Xunit;

namespace Dalroria.Tests;

/// <summary>
/// Starts the SQL Server stand-in (stubs/SqlServer) on a free loopback port for the tests of a class.
/// </summary>
public sealed class SqlStandIn : IDisposable
{
    private readonly Process process;

    /// <summary>The repository's folder, where Dalroria.slnx lies, above the tests' output folder.</summary>
    public static string Root
    {
        get
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Dalroria.slnx"))) root = Path.GetDirectoryName(root);
            return root;
        }
    }

    public SqlStandIn()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        process = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(Root, "stubs", "SqlServer", "bin", "Debug", "net10.0", "SqlServer.dll")}\" --port {Port}") { UseShellExecute = false, RedirectStandardOutput = true });
        process.StandardOutput.ReadLine();
    }

    public int Port { get; }

    public SqlConfig Config(string database) => new() { Server = $"127.0.0.1,{Port}", Database = database, Uid = "sa", Pwd = "x" };

    public void Dispose()
    {
        process.Kill();
        process.Dispose();
    }
}
