/*
 * Computer list whose entries also carry a computer name.
 */
namespace CYRORIO.Control.Models
{
	public class RegisterGroupTaskComputersExtendedData : RegisterGroupTaskComputersBaseData<RegisterGroupTaskComputerExtendedData>
	{
	}
}
