/*
 * Small generic sequence helpers plus a clamp for doubles; Concat and Except are iterators, so
 * they run only when enumerated.
 */
using System;
using System.Collections.Generic;

namespace SolvaRel.Common
{
    internal static class ObjectExtensions
    {
        /// <summary>
        /// Walks the sequence counting items: index 2 on a, b, c returns c, while index 3 throws
        /// after the whole sequence is read.
        /// </summary>
        public static T GetItemByIndex<T>(this IEnumerable<T> items, int index)
        {
            if (index < 0)
                throw new ArgumentOutOfRangeException("index");

            int x = 0;
            foreach (T item in items)
            {
                if (x++ == index)
                    return item;
            }
            throw new ArgumentOutOfRangeException("index");
        }
        public static IEnumerable<T> Concat<T>(this IEnumerable<T> items, T element)
        {
            // The single element comes first, before all items.
            yield return element;
            foreach (T item in items) yield return item;
        }

        public static IEnumerable<T> Except<T>(this IEnumerable<T> items, T element)
        {
            foreach (T item in items)
            {
                // Matches by reference identity, so equal but distinct objects are kept.
                if (ReferenceEquals(item, element)) continue;
                yield return item;
            }
        }

        public static double Constraint(this double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }
}
