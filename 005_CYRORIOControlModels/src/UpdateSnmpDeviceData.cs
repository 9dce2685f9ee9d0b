/*
 * Editable SNMP device fields; only AliasName uses a snake_case JSON name, alias_name.
 */
using Newtonsoft.Json;

namespace CYRORIO.Control.Models
{
	public class UpdateSnmpDeviceData
	{
		[JsonProperty("alias_name")]
		public string AliasName { get; set; }
		public string Description { get; set; }

		public byte? SnmpDeviceTypeId { get; set; }

		public bool New { get; set; }
		public bool Hidden { get; set; }
	}
}
