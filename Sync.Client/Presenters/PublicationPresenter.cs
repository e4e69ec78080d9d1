/*
 * Flags a publication whose last completed upload is older than the configured data expiration, or
 * missing entirely.
 */
using Sync.Client.Cfg;
using Sync.Contracts;

namespace Sync.Client.Presenters;

public static class PublicationPresenter
{
    public static bool IsAlert(this Publication publication, ServiceConfig config)
    {
        return publication.LastCompletedUpload.IsAlert(config.DataExpiration);
    }
}
