using System.Threading.Tasks;

namespace Taxi.DeviceFeature
{
    /// <summary>
    /// Check IsConnected before relying on the custom tabs service. OpenUrl reports success as a
    /// bool rather than throwing.
    /// </summary>
    public interface ICustomTabs
    {
        /// <summary>
        /// Whether the device is connected to the custom tabs service
        /// </summary>
        /// <returns>`true` if the connection is done</returns>
        bool IsConnected();

        Task<bool> OpenUrl(string url);

    }
}
