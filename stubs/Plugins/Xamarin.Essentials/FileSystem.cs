// Stand-in for Xamarin.Essentials: the app's folders, under the app's data folder.
using System.Threading.Tasks;
using Plugins;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Device.DataFolder;

        /// <summary>Asks the device's user for a file, by its path.</summary>
        internal static Task<FileResult> AskForFile(string question)
        {
            var path = Device.AskForFile(question);
            return Task.FromResult(path == null ? null : new FileResult(path));
        }
    }
}
