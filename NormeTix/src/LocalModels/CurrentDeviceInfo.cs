/*
 * Static cache of platform, OS version and device ID. Each is read once from Xamarin.Essentials or
 * the DeviceInfo plugin, and its setter can replace the cached value.
 */
using Xamarin.Essentials;
using Plugin.DeviceInfo;

namespace NormeTix.LocalModels
{
    public class CurrentDeviceInfo
    {
        private static DevicePlatform? _platform;
        public static DevicePlatform Platform
        {
            get
            {
                // The nullable backing field tells "not read yet" apart from a real value; the
                // first get stores the Essentials platform so later reads reuse it.
                var returnPlatform = _platform ?? DeviceInfo.Platform;
                if (_platform == null)
                    _platform = returnPlatform;
                return returnPlatform;
            }
            set
            {
                _platform = value;
            }
        }

        private static System.Version _version;
        public static System.Version Version
        {
            get
            {
                // Null-coalescing assignment caches the first read; if the source yields null, the
                // next get queries it again.
                return _version ?? (_version = DeviceInfo.Version);
            }
            set
            {
                _version = value;
            }
        }

        private static string _deviceId;
        public static string DeviceId
        {
            get
            {
                // Same lazy caching as Version, using the DeviceInfo plugin's ID.
                return _deviceId ?? (_deviceId = CrossDeviceInfo.Current.Id);
            }
            set
            {
                _deviceId = value;
            }
        }
    }
}
