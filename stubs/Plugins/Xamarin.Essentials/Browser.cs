// Stand-in for Xamarin.Essentials: opens a web page; the device's screen shows its address.
using System.Threading.Tasks;
using Plugins;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Device.Tell("[browser] " + uri);
            return Task.CompletedTask;
        }
    }
}
