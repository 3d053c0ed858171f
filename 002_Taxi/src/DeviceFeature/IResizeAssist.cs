/*
 * Paired start and stop calls that switch a resize-assist behavior on and off.
 */
namespace Taxi.DeviceFeature
{
    public interface IResizeAssist
    {
        void StartResizeAssist();
        void StopResizeAssist();
    }
}
