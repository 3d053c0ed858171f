/*
 * Root object of the server configuration: the list of cities, whether sending feedback is
 * enabled, and the web-view menu items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Taxi.Model
{
    public class Config
    {
        [JsonProperty("Cities")]
        public List<City> Cities { get; set; }

        [JsonProperty("sendfeedback")]
        public bool IsSendFeedbackEnabled { get; set; }

        [JsonProperty("menuitems")]
        public List<WebViewMenuItem> MenuItems { get; set; }
    }
}
