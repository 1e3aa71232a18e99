// Stand-in for Plugin.Permissions: the camera permission.
namespace Plugin.Permissions
{
    public class CameraPermission : BasePermission
    {
    }
}
