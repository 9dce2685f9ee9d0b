/*
 * Custom property of an SNMP device type with an integer Order; only PropertyTypeGuid has a
 * snake_case JSON name.
 */
using System;
using Newtonsoft.Json;

namespace CYRORIO.Control.Models
{
	public class SnmpDeviceTypeCustomProperty
	{
		public string Name { get; set; }
		public string Oids { get; set; }
		public string Converter { get; set; }

		public int Order { get; set; }

		[JsonProperty("property_type_guid")]
		public Guid PropertyTypeGuid { get; set; }
	}
}
