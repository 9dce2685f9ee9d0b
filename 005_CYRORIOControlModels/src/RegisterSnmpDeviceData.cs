/*
 * SNMP device registration payload. SearchGuid, ObjectId and SnmpAuthData use snake_case JSON
 * names, while the other properties keep their own names. Version is a raw byte and SnmpAuthData
 * is a plain string here.
 */
using System;
using Newtonsoft.Json;

namespace CYRORIO.Control.Models
{
	public class RegisterSnmpDeviceData
	{
		// Search
		[JsonProperty("search_guid")]
		public Guid? SearchGuid { get; set; }

		// Auth
		public string Endpoint { get; set; }
		[JsonProperty("object_id")]
		public string ObjectId { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }

		public byte? SnmpDeviceTypeId { get; set; }

		public byte Version { get; set; }
		[JsonProperty("snmp_auth_data")]
		public string SnmpAuthData { get; set; }
	}
}
