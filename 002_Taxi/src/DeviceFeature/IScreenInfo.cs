/*
 * Screen queries covering logical and native size, safe areas, an iPhone X check and the lock
 * state.
 */
namespace Taxi.DeviceFeature
{
    public interface IScreenInfo
    {
        ScreenSize GetSrceenSize();
        ScreenSize GetNativeScreenSize();
        SafeAreas GetSafeAreas();
        bool IsIphoneX();
        bool IsScreenLocked();
        bool HasSafeAreas();
    }
}
