/*
 * Compares two lists element by element, treating two null lists as equal.
 */
using System.Collections.Generic;
using System.Linq;

namespace Taxi.Extension
{
    public static class ListExtensions
    {
        public static bool EqualsAll<T>(this IList<T> a, IList<T> b)
        {
            if (a == null || b == null)
            {
                // Both null gives true; exactly one null gives false.
                return a == null && b == null;
            }

            // A count mismatch returns false before any element is compared.
            if (a.Count != b.Count)
            {
                return false;
            }

            return a.SequenceEqual(b);
        }
    }
}
