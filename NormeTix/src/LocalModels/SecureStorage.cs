/*
 * Holds one secure-storage instance. It is taken from CrossSecureStorage.Current on the first
 * read, unless another instance was assigned earlier through the setter.
 */
using Plugin.SecureStorage;
using Plugin.SecureStorage.Abstractions;

namespace NormeTix.LocalModels
{
    public static class SecureStorage
    {
        private static ISecureStorage _storage;
        public static ISecureStorage Instance
        {
            get => _storage ?? ( _storage = CrossSecureStorage.Current );
            set => _storage = value;
        }
    }
}
