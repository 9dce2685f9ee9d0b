/*
 * Plain string key/value pair; both properties start as null until set.
 */
namespace CYRORIO.Control.Models
{
	public class CompanySettings
	{
		public string Key { get; set; }
		public string Value { get; set; }
	}
}
