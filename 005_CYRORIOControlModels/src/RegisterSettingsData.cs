/*
 * Single string value used when registering a setting.
 */
namespace CYRORIO.Control.Models
{
	public class RegisterSettingsData
	{
		public string Value { get; set; }
	}
}
