/*
 * Task action markers; the default, zero, is Nope, and one is Taken.
 */
namespace CYRORIO.Control.Models.Enums
{
	public enum TaskActions
	{
		Nope = 0,
		Taken = 1
	}
}
