/*
 * Describes one service city as the server's JSON sends it: its domain, geocoder, phone settings,
 * feature flags and a latitude/longitude bounding box that LocationHelper tests positions against.
 * Two City objects count as equal when their Id matches, whatever their other fields hold. The
 * extension class formats the center coordinates as strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Taxi.Helpers;
using Taxi.Model.ServerModel;

namespace Taxi.Model
{
    public class City
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("domain")]
        public string Domain { get; set; }

        [JsonProperty("radiolist")]
        public string Radiolist { get; set; }

        [JsonProperty("geocoder")]
        public string Geocoder { get; set; }

        /// <summary>
        /// Center point of the city. GetCenterLatAsString and GetCenterLngAsString turn these
        /// values into strings.
        /// </summary>
        [JsonProperty("center_lat")]
        public double CenterLatitude { get; set; }

        [JsonProperty("center_lng")]
        public double CenterLongitude { get; set; }

        /// <summary>
        /// Right, Top, Left and Bottom form the city's box. LocationHelper picks a city when Bottom
        /// &lt;= latitude &lt;= Top and Left &lt;= longitude &lt;= Right, with every bound
        /// inclusive.
        /// </summary>
        [JsonProperty("right")]
        public double Right { get; set; }

        [JsonProperty("top")]
        public double Top { get; set; }

        [JsonProperty("left")]
        public double Left { get; set; }

        [JsonProperty("bottom")]
        public double Bottom { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("phonecode")]
        public string Phonecode { get; set; }

        [JsonProperty("sample1")]
        public string Sample1 { get; set; }

        [JsonProperty("sample2")]
        public string Sample2 { get; set; }

        [JsonProperty("enablenearcity")]
        public bool EnableNearCity { get; set; }

        [JsonProperty("nearcityoption")]
        public string NearCityOption { get; set; }

        [JsonProperty("enabledelivery")]
        public bool EnableDelivery { get; set; }

        [JsonProperty("deliverylink")]
        public string DeliveryLink { get; set; }

        [JsonProperty("deliverycount")]
        public string DeliveryCount { get; set; }

        [JsonProperty("enablephonesms")]
        public bool PhoneNotificationTypeEnabled { get; set; }

        [JsonProperty("bonuspage")]
        public bool BonusEnabled { get; set; }

        [JsonProperty("bonustext")]
        public string BonusText { get; set; }

        [JsonProperty("cashback")]
        public string Cashback { get; set; }

        [JsonProperty("isRegistrationByPhoneEnabled")]
        public bool IsRegistrationByPhoneEnabled { get; set; }

        [JsonProperty("cargotaxi")]
        public string CargoTaxi { get; set; }

        [JsonProperty("cargotaxiname")]
        public string CargoTaxiName { get; set; }

        [JsonProperty("deliveryurl")]
        public string DeliveryUrl { get; set; }

        [JsonProperty("deliverytitle")]
        public string DeliveryTitle { get; set; }

        [JsonProperty("cartypes")]
        public List<CarType> CarTypes { get; set; }

        /// <summary>
        /// Filled from the JSON key "enterfinish", not from a key named after the property.
        /// </summary>
        [JsonProperty("enterfinish")]
        public string WhereToUrl { get; set; }

        /// <summary>
        /// Equality looks only at Id. A city read again from the server with changed fields still
        /// matches the one already held, for example in List.Contains or when compared with
        /// CurrentCity.
        /// </summary>
        public override bool Equals(object obj)
        {
            var city = obj as City;
            return city != null &&
                   Id == city.Id;
        }

        /// <summary>
        /// The hash depends only on Id, which keeps it consistent with Equals, so equal cities fall
        /// into the same bucket of a dictionary or hash set.
        /// </summary>
        public override int GetHashCode()
        {
            return unchecked(1019647873 * -1521134295) + Id.GetHashCode();
        }
    }

    public static class CityExtensions
    {
        /// <summary>
        /// Converts through CultureHelper.DoubleToString, the same helper that TaxiSession and
        /// WebViewUriBuilder use for coordinates they send.
        /// </summary>
        public static string GetCenterLatAsString(this City city) => CultureHelper.DoubleToString(city.CenterLatitude);

        public static string GetCenterLngAsString(this City city) => CultureHelper.DoubleToString(city.CenterLongitude);
    }
}
