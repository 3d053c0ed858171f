/*
 * Computes the great-circle distance between two latitude/longitude points given in degrees, using
 * the haversine formula on a sphere with the equatorial Earth radius in kilometres; the metre
 * variant builds on the kilometre one.
 */
using System;

namespace Taxi.Utilities
{
    public static class CooUtils
    {
        private static readonly double _d2r = (Math.PI / 180.0);
        private const double EQuatorialEarthRadius = 6378.1370D;
        public static int HaversineInM(double lat1, double long1, double lat2, double long2)
        {
            // Truncates toward zero: (0,0) to (0,1) gives about 111.3195 km, so 111319 m.
            return (int)(1000D * HaversineInKM(lat1, long1, lat2, long2));
        }

        public static double HaversineInKM(double lat1, double long1, double lat2, double long2)
        {
            double dlong = (long2 - long1) * _d2r;
            double dlat = (lat2 - lat1) * _d2r;
            double a = Math.Pow(Math.Sin(dlat / 2D), 2D) + Math.Cos(lat1 * _d2r) * Math.Cos(lat2 * _d2r) * Math.Pow(Math.Sin(dlong / 2D), 2D);
            double c = 2D * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1D - a));

            return EQuatorialEarthRadius * c;
        }
    }
}
