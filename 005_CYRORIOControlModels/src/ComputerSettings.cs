/*
 * Plain string key/value pair, the same shape as the other settings types.
 */
namespace CYRORIO.Control.Models
{
	public class ComputerSettings
	{
		public string Key { get; set; }
		public string Value { get; set; }
	}
}
