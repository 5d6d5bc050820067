// Stand-in for Plugin.Permissions: every permission asked about is granted, so no request is
// ever shown and the activity's permission results have nothing to complete.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// Camera is the only permission here, while the plugin's enum lists many more, such as
    /// Location and Storage.
    /// </summary>
    public enum Permission
    {
        Camera
    }

    /// <summary>
    /// Only Denied and Granted exist here, while the plugin also has Disabled, Restricted and
    /// Unknown.
    /// </summary>
    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    public static class CrossPermissions
    {
        public static IPermissions Current
        {
            get { return PermissionsImplementation.Current; }
        }
    }

    public class PermissionsImplementation : IPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                results[permission] = PermissionStatus.Granted;
            }
            return Task.FromResult(results);
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
