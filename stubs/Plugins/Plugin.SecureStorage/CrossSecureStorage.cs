// Stand-in for Plugin.SecureStorage: its shared instance, keeping the values in a file beside the app's
// preferences (the data folder's shared_prefs, out of the app's files folder). As on the device, the
// values are read once (for each data folder) and kept in memory, and each change is written to the file.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.SecureStorage.Abstractions;
using Plugins;

namespace Plugin.SecureStorage
{
    public static class CrossSecureStorage
    {
        public static ISecureStorage Current { get; } = new FileSecureStorage();

        private class FileSecureStorage : ISecureStorage
        {
            private string _folder;
            private Dictionary<string, string> _values;

            private static string FilePath => Path.Combine(Directory.CreateDirectory(Path.Combine(Device.DataFolder, "shared_prefs")).FullName, "securestorage.json");

            private Dictionary<string, string> Values
            {
                get
                {
                    if (_folder != Device.DataFolder)
                    {
                        _folder = Device.DataFolder;
                        _values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                    }
                    return _values;
                }
            }

            public string GetValue(string key, string defaultValue = null)
            {
                lock (this)
                    return Values.TryGetValue(key, out var value) ? value : defaultValue;
            }

            public bool SetValue(string key, string value)
            {
                lock (this)
                {
                    Values[key] = value;
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(_values));
                    return true;
                }
            }

            public bool HasKey(string key)
            {
                lock (this)
                    return Values.ContainsKey(key);
            }

            public bool DeleteKey(string key)
            {
                lock (this)
                {
                    bool deleted = Values.Remove(key);
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(_values));
                    return deleted;
                }
            }
        }
    }
}
