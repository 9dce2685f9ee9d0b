/*
 * Adds the computer name to the basic computer reference.
 */
namespace CYRORIO.Control.Models
{
	public class RegisterGroupTaskComputerExtendedData : RegisterGroupTaskComputerData
	{
		public string ComputerName { get; set; }
	}
}
