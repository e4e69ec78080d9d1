/*
 * Display helpers for a subscription: name, description, and a red colour whenever any download or
 * data-upload check alerts or errors.
 */
using Sync.Client.Cfg;
using Sync.Contracts;

namespace Sync.Client.Presenters;

public static class SubscriptionPresenter
{
    public static string DisplayName(this Subscription subscription)
    {
        return subscription.SourceSite.Name;
    }

    public static Color DisplayColor(this Subscription subscription, ServiceConfig config)
    {
        // Red only when IsAnyAlert is true, which includes errors on the latest download or data
        // upload.
        return IsAnyAlert(subscription, config) ? Color.Red : Color.DimGray;
    }

    public static string Description(this Subscription subscription)
    {
        return $"aplikace: {subscription.App}, datový model: {subscription.Model}";
    }

    /// <summary>
    /// Only the latest attempts are checked here, not the completed ones.
    /// </summary>
    public static bool IsError(this Subscription subscription)
    {
        return subscription.LastDownload.IsError() || subscription.LastDataUpload.IsError();
    }

    public static bool IsAnyAlert(this Subscription subscription, ServiceConfig config)
    {
        // A never-completed download or data upload counts as an alert, because a null state is
        // treated as overdue.
        return subscription.LastCompletedDownload.IsAlert(config.DataExpiration)
               || subscription.LastDownload.IsError()
               || subscription.LastCompletedDataUpload.IsAlert(config.DataExpiration)
               || subscription.LastDataUpload.IsError();
    }
}
