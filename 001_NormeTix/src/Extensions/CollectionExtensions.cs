using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.Extensions
{
    public static class CollectionExtensions
    {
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
            return collection == null || !collection.Any();
        }

        public static bool AllElementsMatch<T>(this ICollection<T> listA, ICollection<T> listB)
        {
            return !listA.Except(listB.ToList()).Any() && !listB.Except(listA).Any();
        }

        /// <summary>
        /// Runs the action on one chunk of the list after another, so no query gets an unbounded list.
        /// </summary>
        public static async Task ActionPerChunk<T>(this List<T> list, Func<List<T>, Task> action, int chunkSize = 500)
        {
            for (var i = 0; i < list.Count; i += chunkSize)
            {
                await action(list.GetRange(i, Math.Min(chunkSize, list.Count - i)));
            }
        }
    }
}
