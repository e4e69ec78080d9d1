/*
 * string.Replace with a StringComparison, which .NET Framework lacks.
 */
namespace Dalroria.Installer
{
    internal static class StringCompat
    {
        public static string Replace(this string text, string oldValue, string newValue, StringComparison comparison)
        {
            var result = new System.Text.StringBuilder();
            var start = 0;
            // Each match copies the text before it plus newValue and moves start past the match;
            // for example, replacing "x" with "y" ignoring case turns aXbx into ayby.
            for (var i = text.IndexOf(oldValue, comparison); i >= 0; i = text.IndexOf(oldValue, start, comparison))
            {
                result.Append(text, start, i - start).Append(newValue);
                start = i + oldValue.Length;
            }
            // Appends the tail after the last match, or the whole text when nothing matched.
            return result.Append(text, start, text.Length - start).ToString();
        }
    }
}
