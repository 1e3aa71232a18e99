// Stand-in for Plugin.Permissions: the storage permission.
namespace Plugin.Permissions
{
    public class StoragePermission : BasePermission
    {
    }
}
