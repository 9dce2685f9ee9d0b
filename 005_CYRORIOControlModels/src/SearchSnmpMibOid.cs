/*
 * MIB object record plus the search terms that found it; only SearchOid and SearchName use
 * snake_case JSON names (search_oid, search_name).
 */
using Newtonsoft.Json;

namespace CYRORIO.Control.Models
{
	public class SearchSnmpMibOid
	{
		[JsonProperty("search_oid")]
		public string SearchOid { get; set; }
		[JsonProperty("search_name")]
		public string SearchName { get; set; }

		public string Name { get; set; }
		public string Oid { get; set; }
		public string Type { get; set; }
		public string Units { get; set; }
		public string Access { get; set; }
		public string Description { get; set; }
	}
}
