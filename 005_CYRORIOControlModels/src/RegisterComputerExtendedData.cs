/*
 * Adds a computer name, read and written as the JSON property computer_name.
 */
using Newtonsoft.Json;

namespace CYRORIO.Control.Models
{
	public class RegisterComputerExtendedData : RegisterComputerData
	{
		[JsonProperty("computer_name")]
		public string ComputerName { get; set; }
	}
}
