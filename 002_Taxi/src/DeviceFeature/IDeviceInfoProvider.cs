/*
 * A platform hook that returns the device model name as a string.
 */
namespace Taxi.DeviceFeature
{
    public interface IDeviceInfoProvider
    {
        string GetModelName();
    }
}
