/*
 * Computer list whose entries hold only Hid and a disabled flag.
 */
namespace CYRORIO.Control.Models
{
	public class RegisterGroupTaskComputersData : RegisterGroupTaskComputersBaseData<RegisterGroupTaskComputerData>
	{
	}
}
