/*
 * Holds a location as latitude and longitude strings plus an optional address, and converts
 * between those strings and a Position. Coordinates can come from raw strings, a Position, or a
 * two-line server reply; the Position property builds a new object from the strings on every read
 * and writes them back on assignment.
 */
namespace Taxi.Model.ServerModel
{
    using System.Linq;
    using Helpers;
    using JetBrains.Annotations;
    using Plugin.Geolocator.Abstractions;

    public class AddressWithPositionModel
    {
        public AddressWithPositionModel()
        {
        }

        public AddressWithPositionModel(string latitude, string longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public AddressWithPositionModel(Position position, string address)
        {
            Position = position;
            Address = address;
        }

        /// <summary>
        /// Expects "lat,lng" on the first CRLF line and the address on the second, so "55.75,37.61"
        /// gives Latitude "55.75" and Longitude "37.61"; a missing comma or second line throws
        /// IndexOutOfRangeException, and Accuracy is fixed at "1.0".
        /// </summary>
        public AddressWithPositionModel(string raw)
        {
            string[] lines = raw.Split(new[] { "\r\n" }, System.StringSplitOptions.None);
            string positionString = lines[0];
            Latitude = positionString.Split(new[] { "," }, System.StringSplitOptions.None)[0];
            Longitude = positionString.Split(new[] { "," }, System.StringSplitOptions.None)[1];
            Address = lines[1];
            Accuracy = "1.0";
        }

        public string Latitude { get; set; }

        public string Longitude { get; set; }

        public string Accuracy { get; set; }

        public string Address { get; set; }

        public bool ContainsAddress => !string.IsNullOrEmpty(Address);
        
        public bool ContainsPosition => !string.IsNullOrEmpty(Latitude) && !string.IsNullOrEmpty(Longitude);        
        
        [CanBeNull]
        public Position Position
        {
            get
            {
                if (ContainsPosition)
                {
                    return new Position
                    {
                        Latitude = Latitude.StringToDouble(),
                        Longitude = Longitude.StringToDouble(),
                        Accuracy = Accuracy.StringToDouble()
                    };
                }

                // Reached when either coordinate string is null or empty.
                return null;
            }

            set
            {
                // Assigning null clears all three strings, so ContainsPosition turns false.
                Latitude = value?.Latitude.ToString(CultureHelper.EnUsCulture.NumberFormat);
                Longitude = value?.Longitude.ToString(CultureHelper.EnUsCulture.NumberFormat);
                Accuracy = value?.Accuracy.ToString(CultureHelper.EnUsCulture.NumberFormat);
            }
        }
    }
}
