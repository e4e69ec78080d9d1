/*
 * String helpers for null or blank checks with defaults, file-mask matching, character removal and
 * joining with a separator.
 */
using System.Text.RegularExpressions;

namespace Dalroria.Core.Base.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

        public static bool HasValue(this string value, bool ignoreWhiteSpace = true) => ignoreWhiteSpace ? !string.IsNullOrWhiteSpace(value) : !string.IsNullOrEmpty(value);

        public static string IfNullOrEmpty(this string value, string defaultValue) => string.IsNullOrEmpty(value) ? defaultValue : value;

        public static string IfNullOrWhiteSpace(this string value, string defaultValue) => string.IsNullOrWhiteSpace(value) ? defaultValue : value;

        /// <summary>
        /// Matches a file mask (* and ?), case-insensitive; '\' and '/' are the same separator.
        /// </summary>
        public static bool IsMatch(this string value, string mask)
        {
            // A null value or an empty mask never matches, so an empty mask does not mean
            // match-all.
            if (value == null || mask.IsNullOrEmpty()) { return false; }

            // The mask is escaped so that only * and ? act as wildcards; for example bin\*.dl?
            // becomes ^bin/.*\.dl.$, which matches bin\App.dll once the value's backslashes also
            // turn into slashes.
            var pattern = "^" + Regex.Escape(mask.Replace('\\', '/')).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";

            return Regex.IsMatch(value.Replace('\\', '/'), pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// True when any mask matches; an empty list gives false.
        /// </summary>
        public static bool IsMatch(this string value, IEnumerable<string> masks) => masks.Any(value.IsMatch);

        public static string RemoveCharacters(this string value, params char[] characters)
        {
            // A null value stays null; each listed character is dropped wherever it occurs.
            return value == null ? null : new string(value.Where(c => !characters.Contains(c)).ToArray());
        }

        /// <summary>
        /// Appends the value after the separator; the separator is left out while the text is empty.
        /// </summary>
        public static string Append(this string text, string value, char separator, bool skipEmpty)
        {
            // Without skipEmpty, "a" plus an empty value with ',' gives "a,".
            if (skipEmpty && value.IsNullOrEmpty()) { return text; }

            return text.IsNullOrEmpty() ? value : text + separator + value;
        }
    }
}
