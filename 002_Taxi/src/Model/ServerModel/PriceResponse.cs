namespace Taxi.Model.ServerModel
{
    using Newtonsoft.Json;

    public class PriceResponse
    {
        [JsonProperty("Price")]
        public string Price { get; set; }

        /// <summary>
        /// The property name starts with a Cyrillic letter, so searches using Latin "Coefficient"
        /// will not match it.
        /// </summary>
        [JsonProperty("CurKoef")]
        public string Сoefficient { get; set; }

        [JsonProperty("Info")]
        public string Message { get; set; }
    }
}
