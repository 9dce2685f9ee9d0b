/*
 * Adds the company name to the basic company reference.
 */
namespace CYRORIO.Control.Models
{
	public class RegisterGroupTaskCompanyExtendedData : RegisterGroupTaskCompanyData
	{
		public string CompanyName { get; set; }
	}
}
