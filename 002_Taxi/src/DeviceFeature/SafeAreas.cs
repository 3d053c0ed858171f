/*
 * Mutable value type pairing Top and Bottom integers; assignment copies both fields.
 */
namespace Taxi.DeviceFeature
{
    public struct SafeAreas
    {
        public int Top;
        public int Bottom;

        public SafeAreas(int top, int bottom)
        {
            Top = top;
            Bottom = bottom;
        }
    }
}
