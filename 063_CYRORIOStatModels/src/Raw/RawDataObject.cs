/*
 * Typed variant of the raw statistic: CreateDataObject copies Id, Time, StorageGuid, Header and
 * StatData into a DataObject<T>, and ToString serializes StatData to JSON after the base text.
 */
using Newtonsoft.Json;
using CYRORIO.Stat.Models.Data;
using System;

namespace CYRORIO.Stat.Models.Raw
{
  [Serializable]
  public class RawDataObject<T> : RawDataBase where T : class
  {
    public T StatData { get; set; }

    public DataObject<T> CreateDataObject()
    {
      return new DataObject<T>()
      {
        Id = this.Id,
        Time = this.Time,
        StorageGuid = this.StorageGuid,
        Header = this.Header,
        Data = this.StatData
      };
    }

		public string ToString(bool includeStatData)
    {
      string str = base.ToString();
      if (includeStatData)
        str = str + "\r\nData: " + JsonConvert.SerializeObject(this.StatData);
      return str.Trim();
    }

    public override string ToString()
    {
      return this.ToString(true);
    }
  }
}
