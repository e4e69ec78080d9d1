/*
 * Adds an item to a list only when it is not null.
 */
namespace Dalroria.Core.Base.Extensions
{
    public static class ListExtensions
    {
        public static void AddIfNotNull<T>(this List<T> list, T item)
        {
            if (item != null) { list.Add(item); }
        }
    }
}
