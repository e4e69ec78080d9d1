/*
 * Extension helpers that turn a SessionState into alert, error and elapsed-time text for display.
 * A null state counts as long overdue but not as an error.
 */
using Dalroria.Core.Base.Extensions;
using Sync.Contracts;

namespace Sync.Client.Presenters;

public static class PresenterHelper
{
    /// <summary>
    /// A null status yields int.MaxValue minutes, so it alerts for any limit below int.MaxValue.
    /// Without a limit, 3600 minutes applies. Example: 90 minutes elapsed with limit 60 gives an
    /// alert.
    /// </summary>
    public static bool IsAlert(this SessionState? status, int? limit)
    {
        int elapsedMinutes = GetSyncStatusElapsedTime(status);
        return  elapsedMinutes > (limit ?? 3600);
    }
    
    public static bool IsError(this SessionState? status)
    {
        if (status==null)
        {
            return false;
        }
        
        return status.ErrorMessage.HasValue();
    }

    private static int GetSyncStatusElapsedTime(SessionState? status)
    {
        return status == null ? int.MaxValue : GetElapsedTimeInMinutes(status.OperationTime);
    }
    
    private static int GetElapsedTimeInMinutes(DateTime startTime)
    {
        var elapsedTime = DateTime.Now.Subtract(startTime);
        // The cast truncates toward zero, so 59.9 minutes counts as 59.
        return (int)elapsedTime.TotalMinutes;
    }

    public static string GetElapsedTimeInText(DateTime startTime)
    {
        var elapsedTime = DateTime.Now.Subtract(startTime);

        // Zero parts are omitted. For example, 1 day, 2 hours, 0 minutes and 5 seconds gives "1d
        // 2h 5s". Under one second gives an empty string.
        return (elapsedTime.Days > 0 ? elapsedTime.Days.ToString() + "d ":"")
               + (elapsedTime.Hours > 0 ? elapsedTime.Hours.ToString() + "h " : "")
               + (elapsedTime.Minutes > 0 ? elapsedTime.Minutes.ToString() + "m " : "")
               + (elapsedTime.Seconds > 0 ? elapsedTime.Seconds.ToString() + "s" : "");
    }
    
    public static string Info(this SessionState? status)
    {
        return status == null ? "No yet" : GetElapsedTimeInText(status.OperationTime);
    }
}
