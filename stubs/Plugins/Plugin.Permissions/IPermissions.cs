// Stand-in for Plugin.Permissions: asking for and checking the device's permissions.
using System.Threading.Tasks;

namespace Plugin.Permissions.Abstractions
{
    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
    }
}
