// Stand-in for Xamarin.Essentials: the device, here this machine's OS version (the platform is the
// app's own, Android).
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static Version Version => Environment.OSVersion.Version;
    }
}
