/*
 * Stored SNMP device with its linked Computer and SnmpDeviceType nested as objects. Version uses
 * the SharpSnmpLib VersionCode enum, is nullable and is serialized by name. Several properties map
 * to snake_case JSON names, but SearchGuid carries no JsonProperty attribute here.
 */
using System;
using Lextm.SharpSnmpLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CYRORIO.Control.Models
{
	public class SnmpDevice
	{
		[JsonProperty("snmp_device_guid")]
		public Guid SnmpDeviceGuid { get; set; }
		public string Endpoint { get; set; }
		[JsonProperty("object_id")]
		public string ObjectId { get; set; }
		public string Name { get; set; }
		[JsonProperty("alias_name")]
		public string AliasName { get; set; }
		public string Description { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public VersionCode? Version { get; set; }

		public bool New { get; set; }
		public bool Hidden { get; set; }

		public Guid? SearchGuid { get; set; }

		[JsonProperty("date_updated_utc")]
		public DateTime DateUpdatedUtc { get; set; }

		public Computer Computer { get; set; }
		public SnmpDeviceType SnmpDeviceType { get; set; }
	}
}
