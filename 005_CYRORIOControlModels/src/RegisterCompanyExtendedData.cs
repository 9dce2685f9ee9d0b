/*
 * Adds a company name, read and written as the JSON property company_name.
 */
using Newtonsoft.Json;

namespace CYRORIO.Control.Models
{
	public class RegisterCompanyExtendedData : RegisterCompanyData
	{
		[JsonProperty("company_name")]
		public string CompanyName { get; set; }
	}
}
