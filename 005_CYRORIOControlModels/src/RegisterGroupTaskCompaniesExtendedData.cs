/*
 * Company list whose entries also carry a company name.
 */
namespace CYRORIO.Control.Models
{
	public class RegisterGroupTaskCompaniesExtendedData : RegisterGroupTaskCompaniesBaseData<RegisterGroupTaskCompanyExtendedData>
	{
	}
}
