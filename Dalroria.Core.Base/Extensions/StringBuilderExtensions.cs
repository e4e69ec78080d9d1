using System.Text;

namespace Dalroria.Core.Base.Extensions
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends the value after the separator; the separator is left out while the builder is empty.
        /// </summary>
        public static StringBuilder Append(this StringBuilder sb, string value, string separator)
        {
            if (sb.Length > 0) { sb.Append(separator); }

            return sb.Append(value);
        }

        public static StringBuilder AppendLines(this StringBuilder sb, int count)
        {
            for (var i = 0; i < count; i++) { sb.AppendLine(); }

            return sb;
        }
    }
}
