/*
 * Device count for one owner and one device type name.
 */
using System;

namespace CYRORIO.Control.Models
{
	public class SnmpDeviceCount
	{
		public Guid OwnerGuid { get; set; }
		public string SnmpDeviceTypeName { get; set; }
		public int Count { get; set; }
	}
}
