/*
 * Combinable bit flags for operating systems; for example, Windows | Linux is 5.
 */
using System;

namespace CYRORIO.Control.Models.Enums
{
	[Flags]
	public enum OsType
	{
		None = 0,

		Windows = 1,
		Mac = 2,
		Linux = 4,
	}
}
