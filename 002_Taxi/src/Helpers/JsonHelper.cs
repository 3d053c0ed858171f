/*
 * Passes JSON text straight to Json.NET deserialization for a given type.
 */
using Newtonsoft.Json;

namespace Taxi.Helpers
{
    public static class JsonHelper
    {
        public static T DeserializeObject<T>(string value) => JsonConvert.DeserializeObject<T>(value);
    }
}
