/*
 * Holds a single owner identifier as a Guid.
 */
using System;

namespace CYRORIO.Control.Models
{
	public class Owner
	{
		public Guid OwnerGuid { get; set; }
	}
}
