/*
 * Asynchronous permission requests: Siri and tracking return a bool, while notifications return
 * the plugin's PermissionStatus.
 */
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Taxi.DeviceFeature
{
    public interface ISpecificPermissions
    {
        Task<bool> RequestSiriPermission();

        Task<PermissionStatus> RequestNotificationsPermission();

        Task<bool> RequestTrackingPermission();
    }
}
