// Stand-in for Xamarin.Essentials: the app's folders, as on Android the app's files folder.
using System.Threading.Tasks;
using Plugins;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Android.App.Application.Context.FilesDir.AbsolutePath;

        /// <summary>Asks the device's user for a file, by its path.</summary>
        internal static Task<FileResult> AskForFile(string question)
        {
            var path = Device.AskForFile(question);
            return Task.FromResult(path == null ? null : new FileResult(path));
        }
    }
}
