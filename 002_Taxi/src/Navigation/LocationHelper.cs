/*
 * Picks the city whose bounding box holds a position. Cities are checked in list order and the
 * first match is returned.
 */
using Plugin.Geolocator.Abstractions;
using System.Collections.Generic;
using Taxi.Helpers;
using Taxi.Model;
using Taxi.Networking;

namespace Taxi.Navigation
{
    public static class LocationHelper
    {

        public static City AutoDetectCity(List<City> availableCities, Position currentPosition)
        {
            var latitude = currentPosition.Latitude;
            var longitude = currentPosition.Longitude;

            return AutoDetectCity(availableCities, latitude, longitude);
        }

        /// <summary>
        /// Boxes are inclusive on all sides, so a point on an edge shared by two cities goes to
        /// whichever city comes first in the list.
        /// </summary>
        public static City AutoDetectCity(List<City> availableCities, double latitude, double longitude)
        {
            if (availableCities == null)
            {
                return null;
            }
            foreach (var city in availableCities)
            {
                if (city.Top >= latitude && city.Bottom <= latitude && city.Left <= longitude && city.Right >= longitude)
                {
                    return city;
                }
            }

            // When the point lies outside every box, the city with Id 1 is returned, or null if
            // the list has no such city. A null list also returns null.
            return availableCities.Find(obj => obj.Id == 1);
        }

    }
}
