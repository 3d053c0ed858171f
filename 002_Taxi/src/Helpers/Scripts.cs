/*
 * Builds JavaScript call expressions as strings, one method per page function. The Position
 * overload formats coordinates with the invariant culture. The string overloads insert their
 * arguments exactly as given, so callers must pass text that is already valid in JavaScript. Some
 * arguments are wrapped in double quotes to become JavaScript strings, while others are passed as
 * numbers.
 */
using Plugin.Geolocator.Abstractions;

namespace Taxi.Helpers
{
    public static class Scripts
    {
        /// <summary>
        /// Invariant formatting keeps '.' as the decimal mark; a ',' would split one coordinate
        /// into two arguments.
        /// </summary>
        public static string MoveMapJavaScript(this Position position)
            => @"movemap(" + CultureHelper.DoubleToString(position.Latitude) + "," + CultureHelper.DoubleToString(position.Longitude) + ")";

        private static string MoveMapJavaScript(string latitude, string longitude) =>
            @"movemap(" + latitude + "," + longitude + ")";

        public static string ShowAllCityJavaScript(string latitude, string longitude) => @"showallcity(" + latitude + ", " + longitude + ")";

        public static string BackButtonClicked() => @"backbuttonclicked()";

        /// <summary>
        /// Example: ("A1", 2) gives setActiveOrder("A1", 2), with the id quoted and the status left
        /// as a number.
        /// </summary>
        public static string SelectDriverJavaScript(string orderId, int status) => string.Format("setActiveOrder(\"{0}\", {1})", orderId, status);

        /// <summary>
        /// The token goes between double quotes unchanged, so it must contain no quote or backslash
        /// for the call to parse.
        /// </summary>
        public static string ReturnDeviceToken(string deviceToken) => "getDeviceTokenCSharpReturn(\"" + deviceToken + "\")";

        public static string ReturnUserPosition(string lat, string lng) => "getUserPositionCSharpReturn(" + lat + ", " + lng + ")";

        public static string ShowChatV2() => @"showchat2()";

        public static string SendUserCoordinates(string lat, string lng, string acc, string heading)
        {
            // A missing heading becomes the bare word undefined, and a present one becomes a
            // quoted string.
            string head = string.IsNullOrEmpty(heading) ? @"undefined" : @"""" + heading + @"""";
            // Example: ("1.5", "2", "10", null) gives onUserPositionChangedCSharp("1.5", "2",
            // "10", undefined).
            return @"onUserPositionChangedCSharp(""" + lat + @""", """ + lng + @""", """ + acc + @""", " + head + ")";
        }

        public static string Awaken() => @"awaken()";

        public static string PayWindowClosed() => @"payWndClosed()";
    }
}
