/*
 * Fetches the gRPC settings, such as the port, from a server by blocking on an HTTPS JSON GET of
 * getgrpcconfig.
 */
using System.Net.Http.Json;

namespace Sync.Client.Cfg;

public class GrpcConfig
{
    public int Port { get; set; }

    public static GrpcConfig Discover(string baseUrl)
    {
        if (baseUrl.Equals("localhost"))
        {
            baseUrl += ":5443";
        }
        var httpClient = new HttpClient()
        {
            BaseAddress = new Uri($"https://{baseUrl}")
        };
        // .Result waits synchronously, so a failed request surfaces here as an AggregateException.
        return (GrpcConfig)httpClient.GetFromJsonAsync("getgrpcconfig", typeof(GrpcConfig)).Result!;
    }
}
