using Plugin.Geolocator.Abstractions;

namespace Taxi.Extension
{
    public static class PositionExtension
    {
        public static bool IsValid(this Position position)
        {
            // The int cast truncates, so latitude 0.9 becomes 0 and that position counts as
            // invalid.
            return (int)position.Latitude != 0 && (int)position.Longitude != 0;
        }
    }
}
