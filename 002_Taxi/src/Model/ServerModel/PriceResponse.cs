/*
 * Price reply with three string fields mapped from the JSON keys Price, CurKoef and Info.
 */
namespace Taxi.Model.ServerModel
{
    using Newtonsoft.Json;

    public class PriceResponse
    {
        [JsonProperty("Price")]
        public string Price { get; set; }

        [JsonProperty("CurKoef")]
        public string Coefficient { get; set; }

        [JsonProperty("Info")]
        public string Message { get; set; }
    }
}
