// Stand-in for Plugin.DeviceInfo: what the device is.
using System;

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Id { get; }
        string DeviceName { get; }
        string Manufacturer { get; }
        string Model { get; }
        Platform Platform { get; }
        Version VersionNumber { get; }
    }
}
