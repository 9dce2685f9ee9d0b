/*
 * Plain string key/value pair for owner-level settings.
 */
namespace CYRORIO.Control.Models
{
	public class OwnerSettings
	{
		public string Key { get; set; }
		public string Value { get; set; }
	}
}
