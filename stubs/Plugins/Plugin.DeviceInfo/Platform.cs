// Stand-in for Plugin.DeviceInfo: the device's platform.
namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Android
    }
}
