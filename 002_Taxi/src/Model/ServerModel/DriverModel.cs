/*
 * Driver details read from JSON, with value equality over its four stored fields and helpers that
 * split the car text into its last word and the rest.
 */
namespace Taxi.Model.ServerModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;

    public class DriverModel : IEquatable<DriverModel>
    {
        [JsonProperty("drivername")]
        public string DriverName { get; set; }

        [JsonProperty("phone")]
        public string PhoneNumber { get; set; }

        [JsonProperty("photo")]
        public string DriverImageUrl { get; set; }
        
        [JsonProperty("car")]
        public string Car { get; set; }

        /// <summary>
        /// Removes every occurrence of CarNumber from Car, so "Kia Rio A123" gives "Kia Rio " with
        /// the trailing space kept; with an empty CarNumber, Car is returned as is.
        /// </summary>
        public string Auto => !string.IsNullOrEmpty(CarNumber) ? Car?.Replace(CarNumber, "") : Car;
        
        /// <summary>
        /// Last space-separated token of Car, or null when Car is null; an empty Car gives an empty
        /// string.
        /// </summary>
        public string CarNumber => Car?.Split(new[] { " " }, StringSplitOptions.None)?.Last()?.Trim();

        public override bool Equals(object obj) => Equals(obj as DriverModel);

        public bool Equals(DriverModel other)
        {
            return other != null &&
                   DriverName == other.DriverName &&
                   PhoneNumber == other.PhoneNumber &&
                   DriverImageUrl == other.DriverImageUrl &&
                   Car == other.Car;
        }

        /// <summary>
        /// Hashes the same four fields Equals compares, keeping equal drivers on equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 499237808;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DriverName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(PhoneNumber);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DriverImageUrl);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Car);
            return hashCode;
        }
    }
}
