namespace Taxi.DeviceFeature
{
    public interface IScreenInfo
    {
        /// <summary>
        /// GetSrceenSize keeps its spelling here, and renaming it means renaming every
        /// implementation as well.
        /// </summary>
        ScreenSize GetSrceenSize();
        ScreenSize GetNativeScreenSize();
        SafeAreas GetSafeAreas();
        bool IsIphoneX();
        bool IsScreenLocked();
        bool HasSafeAreas();
    }
}
