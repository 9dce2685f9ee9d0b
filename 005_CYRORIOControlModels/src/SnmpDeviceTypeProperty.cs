/*
 * Property of an SNMP device type with Required and Custom flags; only PropertyTypeGuid uses a
 * snake_case JSON name.
 */
using System;
using Newtonsoft.Json;

namespace CYRORIO.Control.Models
{
	public class SnmpDeviceTypeProperty
	{
		public string Name { get; set; }
		public string Oids { get; set; }
		public string Converter { get; set; }
		public bool Required { get; set; }
		public bool Custom { get; set; }

		[JsonProperty("property_type_guid")]
		public Guid PropertyTypeGuid { get; set; }
	}
}
