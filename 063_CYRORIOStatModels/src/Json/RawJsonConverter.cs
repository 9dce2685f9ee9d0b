using System;
using Newtonsoft.Json;

namespace CYRORIO.Stat.Models.Json;

/// <summary>
/// Converter to inject a RAW Json string into a Json document
/// without Json encoding it.
/// </summary>
public class RawJsonConverter : JsonConverter
{
  public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
  {
    // The string is copied verbatim, so malformed content makes the whole output document
    // malformed.
    writer.WriteRawValue(value.ToString());
  }
  public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
  {
    throw new NotSupportedException();
  }
  public override bool CanConvert(Type objectType)
  {
    return typeof(string).IsAssignableFrom(objectType);
  }
  /// <summary>
  /// Json.NET never calls ReadJson because of this flag.
  /// </summary>
  public override bool CanRead => false;
}
