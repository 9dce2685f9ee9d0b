/*
 * Holds a computer's Hid and Tz strings, both null until set.
 */
namespace CYRORIO.Control.Models
{
	public class Computer
	{
		public string Hid { get; set; }
		public string Tz { get; set; }
	}
}
