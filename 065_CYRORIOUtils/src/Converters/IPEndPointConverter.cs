/*
 * Serializes an IPEndPoint as a JSON object with an address key and a port key, and rebuilds the
 * endpoint on read. The address goes through the serializer, so any IPAddress converter it holds
 * applies.
 */
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CYRORIO.Utils.Converters;

public class IPEndPointConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(IPEndPoint);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // A null value is written as an empty object {} rather than as a JSON null.
        JObject jo = value == null ? new JObject() : new JObject()
        {
            { SearchPattern.IPAddress, JToken.FromObject(((IPEndPoint)value).Address, serializer) },
            { SearchPattern.Port, ((IPEndPoint)value).Port},
        };

        jo.WriteTo(writer);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        JObject jo = JObject.Load(reader);

        IPAddress address = jo[SearchPattern.IPAddress]?.ToObject<IPAddress>(serializer);
        int? port = (int?)jo[SearchPattern.Port];

        // A missing address or port yields null instead of throwing.
        if (address == null || port == null)
        {
            return null;
        }
            
        return new IPEndPoint(address, port??0);
    }
}
