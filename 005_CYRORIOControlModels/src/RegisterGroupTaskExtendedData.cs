/*
 * Group task request whose company and computer entries include names.
 */
namespace CYRORIO.Control.Models
{
	public class RegisterGroupTaskExtendedData : RegisterGroupTaskBaseData<RegisterGroupTaskCompanyExtendedData, RegisterGroupTaskComputerExtendedData>
	{
	}
}
