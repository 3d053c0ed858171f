/*
 * Reports asynchronously, as a bool, whether notifications are enabled.
 */
using System.Threading.Tasks;

namespace Taxi.DeviceFeature
{
    public interface INotificationSettingsProvider
    {
        Task<bool> IsNotificationsEnabled();
    }
}
