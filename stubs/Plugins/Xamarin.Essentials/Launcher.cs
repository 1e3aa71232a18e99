// Stand-in for Xamarin.Essentials: opens an address or a file in another app; the device's screen
// shows it.
using System.Threading.Tasks;
using Plugins;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Device.Tell("[open] " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            return OpenAsync(request.File.FullPath);
        }
    }
}
