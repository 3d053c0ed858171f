/*
 * Builds a geolocator Position from a point of interest's string coordinates, parsed with
 * CultureHelper, and sets accuracy to a fixed 1.0.
 */
using Plugin.Geolocator.Abstractions;
using Taxi.Helpers;
using Taxi.Model.ServerModel;

namespace Taxi.Model
{
    public static class PointOfInterestExtensions
    {
        public static Position PointPosition(this IPointOfInterest pointOfInterest)
        {
            return new Position
            {
                Longitude = CultureHelper.StringToDouble(pointOfInterest.Longitude),
                Latitude = CultureHelper.StringToDouble(pointOfInterest.Latitude),
                Accuracy = 1.0
            };
        }
    }
}
