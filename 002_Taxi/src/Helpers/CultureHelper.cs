/*
 * Formats and parses numbers with the invariant culture and compares doubles and positions within
 * a tolerance. The invariant culture keeps '.' as the decimal separator whatever the device
 * language is. That matters when the strings go into script calls or are read back.
 */
using System;
using System.Globalization;
using Plugin.Geolocator.Abstractions;

namespace Taxi.Helpers
{
    public static class CultureHelper
    {
        private static CultureInfo _enUsCulture = new CultureInfo(Constants.LocaleEnUs);

        public static CultureInfo EnUsCulture => _enUsCulture;

        /// <summary>
        /// G17 gives enough digits to round-trip a double; 0.1 prints as "0.10000000000000001".
        /// </summary>
        public static string DoubleToString(this double @double) =>
            @double.ToString("G17", CultureInfo.InvariantCulture);

        public static double StringToDouble(this string stringDouble)
        {
            try
            {
                return Convert.ToDouble(stringDouble, CultureInfo.InvariantCulture);
            }
            catch
            {
                // Null is converted to 0 without an exception, and any text that fails to parse
                // also returns 0, so 0 can't be told apart from an error.
                return default;
            }
        }

        public static bool AboutEqual(this double x, double y)
        {
            // The tolerance is relative: for 1e6 it is 1e-9. When both values are 0 the tolerance
            // is 0 and only an exact match counts.
            double epsilon = Math.Max(Math.Abs(x), Math.Abs(y)) * 1E-15;
            return Math.Abs(x - y) <= epsilon;
        }

        public static bool AboutEqual(Position p1, Position p2)
        {
            // 0.00005 degrees of latitude is roughly 5.5 m. Both axes must differ by strictly less
            // than that.
            double epsilon = 0.00005;
            return (Math.Abs(p1.Latitude - p2.Latitude) < epsilon) &&
                (Math.Abs(p1.Longitude - p2.Longitude) < epsilon);
        }

        public static string IntToString(int @int) =>
            @int.ToString("G", CultureInfo.InvariantCulture);
    }
}
