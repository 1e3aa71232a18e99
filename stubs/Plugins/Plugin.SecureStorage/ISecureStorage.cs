// Stand-in for Plugin.SecureStorage: the store of secret values.
namespace Plugin.SecureStorage.Abstractions
{
    public interface ISecureStorage
    {
        string GetValue(string key, string defaultValue = null);
        bool SetValue(string key, string value);
        bool HasKey(string key);
        bool DeleteKey(string key);
    }
}
