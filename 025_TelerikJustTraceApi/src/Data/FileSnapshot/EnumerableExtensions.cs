/*
 * Finds the zero-based position of the first element matching the predicate, returning -1 when
 * none matches or the sequence is empty.
 */
using System;
using System.Collections.Generic;
using System.Resources;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    internal static class EnumerableExtensions
    {
        public static int IndexOf<T>(this IEnumerable<T> enumerable, Predicate<T> selector)
        {
            int i = 0;
            foreach (var item in enumerable)
            {
                if (selector(item))
                    return i;
                i++;
            }
            return -1;
        }
    }
}
