/*
 * Name and description used when registering a profile.
 */
namespace CYRORIO.Control.Models
{
	public class RegisterProfileData
	{
		public string Name { get; set; }
		public string Description { get; set; }
	}
}
