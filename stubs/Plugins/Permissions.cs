// Stand-in for Plugin.Permissions: every permission is granted.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    /// <summary>
    /// Entry point of the permissions plugin.
    /// </summary>
    public static class CrossPermissions
    {
        /// <summary>
        /// Gives a permissions object that reports every permission as granted without asking the
        /// user, unlike the real plugin, which checks and prompts through the platform.
        /// </summary>
        public static IPermissions Current { get; } = new GrantedPermissions();
    }

    internal class GrantedPermissions : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(PermissionStatus.Granted);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
            Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

        public bool OpenAppSettings()
        {
            System.Console.WriteLine("Permissions: app settings opened");
            return true;
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        bool OpenAppSettings();
    }

    public enum Permission
    {
        LocationWhenInUse
    }

    public enum PermissionStatus
    {
        Unknown,
        Granted,
        Denied
    }
}
