/*
 * Registration payload with Hid, Tz and an array of profile Guids.
 */
using System;

namespace CYRORIO.Control.Models
{
	public class RegisterComputerData
	{
		public string Hid { get; set; }
		public string Tz { get; set; }
		public Guid[] ProfileGuids { get; set; }
	}
}
