using System.Collections.Generic;
using System.Linq;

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

        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || !collection.Any();
        }

        public static bool AllElementsMatch<T>(this ICollection<T> listA, ICollection<T> listB)
        {
            return !listA.Except(listB.ToList()).Any() && !listB.Except(listA).Any();
        }
    }
}
