/*
 * A Newtonsoft converter that reads bool values from common text forms as well as JSON booleans.
 * It never writes, because CanWrite is false, so serialization keeps the default output.
 */
using System;
using Newtonsoft.Json;

namespace Taxi.Networking
{
    public class BooleanJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A null token has no value and goes to the default serializer below.
            switch (reader.Value?.ToString().ToLower().Trim())
            {
                case "true":
                case "yes":
                case "1":
                case "y":
                    return true;
                case "false":
                case "no":
                case "0":
                case "n":
                    return false;
            }
            // Any other value falls through to a new JsonSerializer that does not carry the
            // calling serializer's settings or converters.
            return (new JsonSerializer()).Deserialize(reader, objectType);
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
        }
    }
}
