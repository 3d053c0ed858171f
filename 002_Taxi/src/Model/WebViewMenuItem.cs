/*
 * Menu entry from JSON holding a title and the URL it points to.
 */
namespace Taxi.Model
{
    using Newtonsoft.Json;

    public class WebViewMenuItem
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
