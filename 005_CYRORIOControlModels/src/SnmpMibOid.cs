/*
 * One object within a MIB; MibName maps to the JSON property mib_name, and every field is a plain
 * string.
 */
using Newtonsoft.Json;

namespace CYRORIO.Control.Models
{
	public class SnmpMibOid
	{
		[JsonProperty("mib_name")]
		public string MibName { get; set; }

		public string Name { get; set; }
		public string Oid { get; set; }
		public string Type { get; set; }
		public string Units { get; set; }
		public string Access { get; set; }
		public string Description { get; set; }
	}
}
