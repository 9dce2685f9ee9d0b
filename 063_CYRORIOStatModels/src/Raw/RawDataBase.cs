using MessagePack;
using Newtonsoft.Json;
using CYRORIO.Stat.Models.Data;
using System;

namespace CYRORIO.Stat.Models.Raw
{
	/// <summary>
	/// Abstraction with the generic data to store statistics (at this level the data is just a String).
	/// </summary>
	[Serializable]
	[MessagePackObject(false)]
	public abstract class RawDataBase
	{
		/// <summary>
		/// MessagePack matches these string keys by name, so renaming one stops earlier serialized
		/// data from mapping back.
		/// </summary>
		[Key("Id")]
		public Guid Id { get; set; }

		[Key("Time")]
		public DateTime Time { get; set; }

		[Key("StorageGuid")]
		public Guid? StorageGuid { get; set; }

		[Key("Type")]
		public string Type { get; set; }

		/// <summary>
		/// Starts as a new instance, so ToString and SerializeHeader have a header to use until
		/// someone assigns null.
		/// </summary>
		[Key("Header")]
		public HeaderData Header { get; set; } = new();

		public string SerializeHeader()
		{
			return JsonConvert.SerializeObject(Header);
		}


		/// <summary>
		/// Human readable representation of this object, it Replaces the ToString to get a better result with the Stats when they are visualized.
		/// </summary>
		public override string ToString()
		{
			return $"//{Type}\r\n{Header}";
		}
	}
}
