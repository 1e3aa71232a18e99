// Stand-in for Plugin.Permissions: whether a permission is given.
namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Granted
    }
}
