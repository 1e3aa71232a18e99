// Stand-in for Plugin.Permissions: the device's permissions, all of them granted here.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public class PermissionsImplementation : IPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

        // The activity hands on the answer to a request; nothing is asked here, so nothing waits for it.
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
