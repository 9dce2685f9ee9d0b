/*
 * Bundles device entries, each pairing auth data with a name and type, together with the device
 * type alerts.
 */
using System;

namespace CYRORIO.Control.Models
{
	public class SnmpSettings
	{
		public SnmpDeviceData[] DeviceData { get; set; }

		public SnmpDeviceTypeAlert[] Alerts { get; set; }

		public class SnmpDeviceData
		{
			public SnmpDeviceAuthData AuthData { get; set; }
			public string Name { get; set; }
			public string Type { get; set; }
		}
	}
}
