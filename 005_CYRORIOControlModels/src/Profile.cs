/*
 * Profile name, description and Guid, all as plain settable properties.
 */
using System;

namespace CYRORIO.Control.Models
{
	public class Profile
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public Guid ProfileGuid { get; set; }
	}
}
