/*
 * Settings for one transfer direction, with a null buffer size or timeout meaning unset.
 */
namespace Sync.Client.Cfg;

public class ServiceConfig
{
    public bool Enabled { get; set; }

    public string? Before { get; set; }

    public string? After { get; set; }

    public int? BufferSize { get; set; }

    public int? Timeout { get; set; }

    public int DataExpiration { get; set; }
}
