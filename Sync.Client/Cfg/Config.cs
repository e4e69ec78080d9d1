/*
 * Holds the client settings: license data, SQL settings, separate upload and download service
 * settings, and a flag for showing per-batch download timings.
 */
using Dalroria.Core.Sql.Client;

namespace Sync.Client.Cfg;

public class Config {
    /// <summary>
    /// Every section is created here, so a freshly built Config has no null sections.
    /// </summary>
    public Config() {
        License = new LicenseInfo();
        Sql = new SqlConfig();
        Uploader = new ServiceConfig();
        Downloader = new ServiceConfig();
    }

    public LicenseInfo License { get; set; }
    public SqlConfig Sql { get; set; }
    public ServiceConfig Uploader { get; set; }
    public ServiceConfig Downloader { get; set; }
    public bool ShowDownloadTimes { get; set; }
}
