// Stand-in for the maker's Obrotro.Console.Common library (Console Common Controls): sequence helpers.
using System;
using System.Collections.Generic;

namespace Obrotro.Console.Common
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs <paramref name="action"/> for every item of <paramref name="items"/>, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// True when <paramref name="items"/> has at least one item and every item satisfies <paramref name="predicate"/>.
        /// </summary>
        public static bool AnyAndAll<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            bool any = false;
            foreach (var item in items)
            {
                if (!predicate(item))
                {
                    return false;
                }

                any = true;
            }

            return any;
        }
    }
}
