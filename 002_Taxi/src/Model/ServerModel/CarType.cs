/*
 * One car class read from the server's JSON by short keys; remember goes through
 * BooleanJsonConverter, and the icon has a numeric timestamp beside it.
 */
namespace Taxi.Model.ServerModel
{
    using Networking;
    using Newtonsoft.Json;

    public class CarType
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("sub")]
        public string Subtitle { get; set; }
        
        [JsonProperty("param")]
        public string QueryParam { get; set; }
        
        [JsonProperty("remember")]
        [JsonConverter(typeof(BooleanJsonConverter))]
        public bool Rememberable { get; set; }
        
        [JsonProperty("icon")]
        public string Icon { get; set; }

        [JsonProperty("icontime")]
        public long IconTimestamp { get; set; }
    }
}
