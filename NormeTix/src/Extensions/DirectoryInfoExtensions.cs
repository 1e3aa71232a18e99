using System.Collections.Generic;
using System.IO;

namespace NormeTix.Extensions
{
    public static class DirectoryInfoExtensions
    {
        /// <summary>
        /// The names along the directory's path, from the root to the directory itself.
        /// </summary>
        public static IEnumerable<string> DirectorySplit(this DirectoryInfo directory)
        {
            var names = new List<string>();
            for (var current = directory; current != null; current = current.Parent)
            {
                names.Insert(0, current.Name);
            }
            return names;
        }
    }
}
