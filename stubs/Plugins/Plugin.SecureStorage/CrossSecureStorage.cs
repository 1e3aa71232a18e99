// Stand-in for Plugin.SecureStorage: its shared instance, keeping the values in a file in the app's
// data folder.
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
            private static string FilePath => Path.Combine(Device.DataFolder, "securestorage.json");

            private Dictionary<string, string> Read()
            {
                return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
            }

            public string GetValue(string key, string defaultValue = null)
            {
                lock (this)
                    return Read().TryGetValue(key, out var value) ? value : defaultValue;
            }

            public bool SetValue(string key, string value)
            {
                lock (this)
                {
                    var values = Read();
                    values[key] = value;
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                    return true;
                }
            }

            public bool HasKey(string key)
            {
                lock (this)
                    return Read().ContainsKey(key);
            }

            public bool DeleteKey(string key)
            {
                lock (this)
                {
                    var values = Read();
                    bool deleted = values.Remove(key);
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                    return deleted;
                }
            }
        }
    }
}
