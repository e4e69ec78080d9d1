using System.Diagnostics;
using System.Net.Http;

namespace Dalroria.Tests;

/// <summary>
/// Starts the licence provider and sync service stand-in (stubs/start.sh) unless it already answers.
/// </summary>
public sealed class SyncStandIns
{
    public SyncStandIns()
    {
        try
        {
            using var client = new HttpClient();
            if (client.GetAsync("https://localhost:5443/getgrpcconfig").Result.IsSuccessStatusCode) return;
        }
        catch (Exception)
        {
        }

        using var start = Process.Start(new ProcessStartInfo("bash", Path.Combine(SqlStandIn.Root, "stubs", "start.sh")) { UseShellExecute = false });
        start.WaitForExit();
    }
}
