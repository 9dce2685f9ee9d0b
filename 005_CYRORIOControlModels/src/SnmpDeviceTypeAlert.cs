/*
 * Alert definition for an SNMP device type; Oids and Detector are plain strings, and the type id
 * and alert Guid use snake_case JSON names.
 */
using System;
using Newtonsoft.Json;

namespace CYRORIO.Control.Models
{
	public class SnmpDeviceTypeAlert
	{
		[JsonProperty("snmp_device_type_id")]
		public byte? SnmpDeviceTypeId { get; set; }

		public string Name { get; set; }
		public string Title { get; set; }
		public string Oids { get; set; }
		public string Detector { get; set; }

		[JsonProperty("alert_type_guid")]
		public Guid AlertTypeGuid { get; set; }
	}
}
