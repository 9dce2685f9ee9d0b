/*
 * Wraps a single Guid value in an object.
 */
using System;

namespace CYRORIO.Control.Models
{
	public class GuidResult
	{
		public Guid Guid { get; set; }
	}
}
