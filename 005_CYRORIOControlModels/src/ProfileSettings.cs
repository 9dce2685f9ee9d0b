namespace CYRORIO.Control.Models
{
	/// <summary>
	/// One key/value setting attached to a profile.
	/// </summary>
	public class ProfileSettings
	{
		public string Key { get; set; }
		public string Value { get; set; }
	}
}
