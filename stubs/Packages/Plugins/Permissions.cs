// Stand-in for the Plugin.Permissions NuGet package (not served here): only the members the app calls; the user's answers are the device's TAXI_PERMISSIONS setting.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        LocationWhenInUse,
        Microphone,
        Photos
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);

        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);

        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();

        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
    }
}

namespace Plugin.Permissions
{
    public class BasePermission
    {
        protected BasePermission(Permission permission)
        {
            Permission = permission;
        }

        internal Permission Permission { get; }
    }

    public class LocationWhenInUsePermission : BasePermission
    {
        public LocationWhenInUsePermission() : base(Permission.LocationWhenInUse)
        {
        }
    }

    public class PhotosPermission : BasePermission
    {
        public PhotosPermission() : base(Permission.Photos)
        {
        }
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new DevicePermissions();

        // A permission is granted only once the user has answered a request for it with yes.
        private class DevicePermissions : IPermissions
        {
            private readonly ConcurrentDictionary<Permission, PermissionStatus> _answers = new ConcurrentDictionary<Permission, PermissionStatus>();

            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
                Task.FromResult(_answers.TryGetValue(permission, out var status) ? status : PermissionStatus.Denied);

            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            {
                var results = new Dictionary<Permission, PermissionStatus>();
                foreach (var permission in permissions)
                {
                    results[permission] = _answers[permission] = Ask(permission);
                }
                return Task.FromResult(results);
            }

            // Android advises an explanation after the user has refused.
            public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) =>
                Task.FromResult(_answers.TryGetValue(permission, out var status) && status == PermissionStatus.Denied);

            public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() =>
                CheckPermissionStatusAsync(new T().Permission);

            public async Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
            {
                var permission = new T().Permission;
                return (await RequestPermissionsAsync(permission))[permission];
            }

            // "granted" or "denied" for every permission, or per permission: "location=granted,microphone=denied".
            private static PermissionStatus Ask(Permission permission)
            {
                var answer = "granted";
                foreach (var entry in (Environment.GetEnvironmentVariable("TAXI_PERMISSIONS") ?? "").Split(','))
                {
                    var pair = entry.Split('=');
                    if (pair.Length == 1 && pair[0].Trim().Length > 0)
                    {
                        answer = pair[0].Trim();
                    }
                    else if (pair.Length == 2 && pair[0].Trim().Length > 0
                             && permission.ToString().StartsWith(pair[0].Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        answer = pair[1].Trim();
                        break;
                    }
                }
                return answer.Equals("denied", StringComparison.OrdinalIgnoreCase) ? PermissionStatus.Denied : PermissionStatus.Granted;
            }
        }
    }
}
