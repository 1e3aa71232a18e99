/*
 * Key/value pair of strings for one device licence entry.
 */
namespace NormeTix.LocalModels
{
    public class DeviceLicenseInfo
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
