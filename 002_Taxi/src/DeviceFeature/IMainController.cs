/*
 * A contract that exposes a single Reload operation for a main controller.
 */
namespace Taxi.DeviceFeature
{
    public interface IMainController
    {
        void Reload();
    }
}
