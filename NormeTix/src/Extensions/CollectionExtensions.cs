/*
 * Small helpers over collections: bulk adding, null-or-empty tests, list operations guarded by a
 * lock object the caller supplies, an order-insensitive comparison, and chunked async processing
 * that runs one chunk at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Returns the same collection it was given, so calls can be chained.
        /// </summary>
        public static ICollection<T> AddRange<T>(this ICollection<T> source, IEnumerable<T> addSource)
        {
            foreach (var item in addSource)
            {
                source.Add(item);
            }
            return source;
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> collection)
        {
            // A null collection counts as empty, so callers need no separate null check.
            return collection == null || !collection.Any();
        }

        public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> collection)
        {
            return !collection.IsNullOrEmpty();
        }

        /// <summary>
        /// The Locking methods share a list between threads; every caller locks on the same object.
        /// </summary>
        public static bool LockingContains<T>(this List<T> list, T item, object locker)
        {
            lock (locker)
            {
                return list.Contains(item);
            }
        }

        public static void LockingAdd<T>(this List<T> list, T item, object locker)
        {
            lock (locker)
            {
                list.Add(item);
            }
        }

        public static void LockingAddRange<T>(this List<T> list, IEnumerable<T> items, object locker)
        {
            lock (locker)
            {
                // Items are enumerated inside the lock, so a lazy sequence runs while the lock is
                // held.
                list.AddRange(items);
            }
        }

        public static bool LockingRemove<T>(this List<T> list, T item, object locker)
        {
            lock (locker)
            {
                return list.Remove(item);
            }
        }

        public static bool AllElementsMatch<T>(this ICollection<T> listA, ICollection<T> listB)
        {
            // Except works as a set operation and drops duplicates, so {1, 1, 2} and {2, 1} match;
            // both order and counts are ignored.
            return !listA.Except(listB.ToList()).Any() && !listB.Except(listA).Any();
        }

        /// <summary>
        /// Runs the action on one chunk of the list after another, so no query gets an unbounded list.
        /// </summary>
        public static async Task ActionPerChunk<T>(this List<T> list, Func<List<T>, Task> action, int chunkSize = 500)
        {
            // With 1200 items and a chunkSize of 500, the action receives 500, 500 and then 200
            // items, and each await finishes before the next chunk starts; an empty list never
            // calls the action.
            for (var i = 0; i < list.Count; i += chunkSize)
            {
                await action(list.GetRange(i, Math.Min(chunkSize, list.Count - i)));
            }
        }
    }
}
