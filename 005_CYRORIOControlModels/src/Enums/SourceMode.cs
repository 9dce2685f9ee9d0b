/*
 * Source modes; the default value, zero, is Computer, not Inheritance.
 */
namespace CYRORIO.Control.Models.Enums
{
	public enum SourceMode
	{
		Computer = 0,
		Inheritance = 1
	}
}
