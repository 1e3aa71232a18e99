// Stand-in for Plugin.Permissions: what the permissions the app asks for have in common.
namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
    }
}
