/*
 * Converts the executing assembly's version into a date by reading Major, Minor and Build as year,
 * month and day.
 */
using System.Reflection;

namespace Sync.Client.Cfg;

public class ClientVersion {
    public static DateTime GetClientVersion() {
        return GetClientVersion(Assembly.GetExecutingAssembly().GetName().Version!);
    }

    public static DateTime GetClientVersion(Version systemVersion) {
        try {
            // For example, version 2023.5.17 gives 17 May 2023; a part that is not a valid date,
            // such as month 0, throws, and a fixed date is returned instead.
            return new DateTime(systemVersion.Major, systemVersion.Minor, systemVersion.Build);
        } catch (Exception e) {
            return new DateTime(2021, 1, 1);
        }
    }
}
