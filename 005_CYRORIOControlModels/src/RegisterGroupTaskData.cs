/*
 * Group task request that uses plain company and computer entries.
 */
namespace CYRORIO.Control.Models
{
	public class RegisterGroupTaskData : RegisterGroupTaskBaseData<RegisterGroupTaskCompanyData, RegisterGroupTaskComputerData>
	{
	}
}
