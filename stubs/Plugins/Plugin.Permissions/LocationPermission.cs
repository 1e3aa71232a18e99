// Stand-in for Plugin.Permissions: the location permission.
namespace Plugin.Permissions
{
    public class LocationPermission : BasePermission
    {
    }
}
