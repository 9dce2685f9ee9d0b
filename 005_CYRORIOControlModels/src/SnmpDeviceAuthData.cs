/*
 * Connection details for one SNMP device. Unlike in RegisterSnmpDeviceData, Version is a nullable
 * VersionCode serialized by name, and SnmpAuthData is a parsed JSON object rather than a string.
 */
using System;
using Lextm.SharpSnmpLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace CYRORIO.Control.Models
{
	public class SnmpDeviceAuthData
	{
		[JsonProperty("snmp_device_guid")]
		public Guid SnmpDeviceGuid { get; set; }
		[JsonProperty("snmp_device_type_id")]
		public byte? SnmpDeviceTypeId { get; set; }
		public string Endpoint { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public VersionCode? Version { get; set; }

		[JsonProperty("snmp_auth_data")]
		public JObject SnmpAuthData { get; set; }
	}
}
