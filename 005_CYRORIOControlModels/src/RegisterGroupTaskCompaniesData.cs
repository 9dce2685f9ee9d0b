/*
 * Company list whose entries hold only a Guid and a disabled flag.
 */
namespace CYRORIO.Control.Models
{
	public class RegisterGroupTaskCompaniesData : RegisterGroupTaskCompaniesBaseData<RegisterGroupTaskCompanyData>
	{
	}
}
