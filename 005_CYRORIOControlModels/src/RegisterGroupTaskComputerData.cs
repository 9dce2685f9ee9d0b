/*
 * Computer reference for a group task: Hid plus a disabled flag.
 */
namespace CYRORIO.Control.Models
{
	public class RegisterGroupTaskComputerData
	{
		public string Hid { get; set; }
		public bool Disabled { get; set; }
	}
}
