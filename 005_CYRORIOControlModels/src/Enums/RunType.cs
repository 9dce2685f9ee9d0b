/*
 * Run modes; an unset value reads as None, distinct from Immediately (1).
 */
namespace CYRORIO.Control.Models.Enums
{
	public enum RunType
	{
		None = 0,

		Immediately = 1,
		Schedule = 2,
		Event = 3
	}
}
