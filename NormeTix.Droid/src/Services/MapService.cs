/*
 * Opens a maps web link with the coordinates as the travel destination and leaves the system to
 * choose the app that handles it.
 */
using System.Threading.Tasks;
using NormeTix.Services;
using Xamarin.Essentials;

namespace NormeTix.Droid.Services
{
    public class MapService : IMapService
    {
        public async Task NavigateToCoordinate(double latitude, double longitude)
        {
            await Launcher.OpenAsync($"http://maps.google.com/?daddr={latitude},{longitude}");
        }
    }
}
