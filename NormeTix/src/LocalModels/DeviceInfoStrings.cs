/*
 * Holds device description strings. DeviceId is filled on first read from secure storage, which is
 * seeded with the platform device ID when it has no entry yet.
 */
using Plugin.DeviceInfo;

namespace NormeTix.LocalModels
{
    public class DeviceInfoStrings
    {
        private string _deviceId;
        public string DeviceId
        {
            get
            {
                if (_deviceId == null)
                    PopulateDeviceId();
                return _deviceId;
            }
            set
            {
                _deviceId = value;
            }
        }
        public string DeviceName { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Platform { get; set; }
        public string OsVersion { get; set; }

        public static void PopulateDeviceId()
        {
            // A missing or empty stored ID is replaced; once saved, the same value is reused on
            // later calls instead of being read from the device again.
            if (!SecureStorage.Instance.HasKey("DeviceId") || string.IsNullOrEmpty(SecureStorage.Instance.GetValue("DeviceId")))
                SecureStorage.Instance.SetValue("DeviceId", CurrentDeviceInfo.DeviceId);
            Constants.DeviceInfo.DeviceId = SecureStorage.Instance.GetValue("DeviceId");
        }
    }
}
