/*
 * Returns the calling assembly's version, and formats a version whose first three parts form a
 * valid date as yyyy.MM.dd.
 */
using System;
using System.Reflection;

namespace Dalroria.Core.App
{
    public static class VersionHelper
    {
        public static Version AssemblyVersion => Assembly.GetCallingAssembly().GetName().Version;

        public static string DateFormat(this Version version)
        {
            try
            {
                // Major, Minor and Build are read as year, month and day. Example: 12.3.4 becomes
                // "0012.03.04", while 1.13.0 is no valid date and falls back to "1.13.0".
                var result = new DateTime(version.Major, version.Minor, version.Build);
                return $"{result:yyyy.MM.dd}";
            }
            catch (Exception)
            {
                return version.ToString(3);
            }
        }
    }
}
