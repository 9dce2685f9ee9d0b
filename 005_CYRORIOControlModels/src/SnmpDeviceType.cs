/*
 * Device type with a byte Id (0 to 255) and a name.
 */
namespace CYRORIO.Control.Models
{
	public class SnmpDeviceType
	{
		public byte Id { get; set; }
		public string Name { get; set; }
	}
}
