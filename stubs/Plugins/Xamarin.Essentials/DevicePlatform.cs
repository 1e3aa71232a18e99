// Stand-in for Xamarin.Essentials: a device's platform.
namespace Xamarin.Essentials
{
    public readonly record struct DevicePlatform(string Name)
    {
        /// <summary>
        /// This stub defines only Android and iOS, while Xamarin.Essentials also has UWP, macOS,
        /// tvOS and others.
        /// </summary>
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public override string ToString() => Name;
    }
}
