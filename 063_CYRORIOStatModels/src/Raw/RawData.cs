/*
 * Holds one statistic whose payload is already JSON text; the converter writes StatData into JSON
 * output verbatim, and ToString adds it after the type and header lines from the base class.
 */
using MessagePack;
using Newtonsoft.Json;
using CYRORIO.Stat.Models.Json;
using System;

namespace CYRORIO.Stat.Models.Raw
{
  [Serializable]
  [MessagePackObject(false)]
  public class RawData : RawDataBase
  {
    [Key("StatData")]
    [JsonConverter(typeof(RawJsonConverter))]
    public string StatData { get; set; }

    public string ToString(bool includeStatData)
    {
      string str = base.ToString();
      if (includeStatData)
        str = str + "\r\nData: " + this.StatData;
      // Trim removes leading and trailing whitespace from the combined text.
      return str.Trim();
    }

    public override string ToString()
    {
      return this.ToString(true);
    }
  }
}
