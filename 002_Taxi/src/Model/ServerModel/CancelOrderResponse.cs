/*
 * Reply to an order cancellation; IsAlreadyCancelled compares Action with "done" ignoring case and
 * needs Action to be non-null.
 */
namespace Taxi.Model.ServerModel
{
    using System;
    using Newtonsoft.Json;

    public class CancelOrderResponse
    {
        [JsonProperty("act")]
        public string Action { get; set; }

        [JsonProperty("mess")]
        public string Message { get; set; }

        [JsonProperty("money")]
        public int Money { get; set; }

        public bool IsAlreadyCancelled => Action.Equals("done", StringComparison.OrdinalIgnoreCase);
    }
}
