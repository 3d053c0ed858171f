using Plugin.Geolocator.Abstractions;

namespace Taxi.Extension
{
    public static class PositionExtension
    {
        public static bool IsValid(this Position position)
        {
            // Only an exact zero counts as invalid, so a fix within one degree of the equator or
            // prime meridian stays valid.
            return position.Latitude != 0 && position.Longitude != 0;
        }
    }
}
