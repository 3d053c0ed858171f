/*
 * Mutable value type pairing Width and Height integers; assignment copies both fields.
 */
namespace Taxi.DeviceFeature
{
    public struct ScreenSize
    {
        public int Width;
        public int Height;

        public ScreenSize(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}
