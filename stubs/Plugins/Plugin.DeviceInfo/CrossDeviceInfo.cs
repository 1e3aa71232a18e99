// Stand-in for Plugin.DeviceInfo: its shared instance, giving this machine's values (the platform
// is the app's own, Android) and the device's id, made once for each data folder and kept there.
using System;
using System.IO;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static bool IsSupported => true;

        public static IDeviceInfo Current { get; } = new MachineInfo();

        private class MachineInfo : IDeviceInfo
        {
            private static string Read(string path, string otherwise) => File.Exists(path) ? File.ReadAllText(path).Trim() : otherwise;

            public string Id
            {
                get
                {
                    var path = Path.Combine(Plugins.Device.DataFolder, "device-id");
                    if (!File.Exists(path))
                        File.WriteAllText(path, Guid.NewGuid().ToString("N"));
                    return File.ReadAllText(path);
                }
            }
            public string DeviceName => Environment.MachineName;
            public string Manufacturer { get; } = Read("/sys/devices/virtual/dmi/id/sys_vendor", "Unknown");
            public string Model { get; } = Read("/sys/devices/virtual/dmi/id/product_name", "Unknown");
            public Platform Platform => Platform.Android;
            public Version VersionNumber => Environment.OSVersion.Version;
        }
    }
}
