/*
 * Joins a sequence's items with string.Join, using ", " unless another delimiter is given; an
 * empty sequence gives an empty string.
 */
using System.Collections.Generic;

namespace FireworksMania.Core.Common
{
    public static class EnumerableExtensions
    {
        public static string ToDelimitedString<T>(this IEnumerable<T> items, string delimiter = ", ")
        {
            return string.Join(delimiter, items);
        }
    }
}
