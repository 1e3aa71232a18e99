// Stand-in for Xamarin.Essentials: the device's display; this machine has none, so its width is 0.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(0, 1);
    }
}
