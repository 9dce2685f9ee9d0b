/*
 * Carries the single editable MIB field, its description.
 */
namespace CYRORIO.Control.Models
{
	public class UpdateSnmpMibData
	{
		public string Description { get; set; }
	}
}
