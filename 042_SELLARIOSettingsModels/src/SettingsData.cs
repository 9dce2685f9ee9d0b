/*
 * Settings metadata together with the settings body text.
 */
namespace SELLARIO.Settings.Models
{
    public class SettingsData : SettingsMetaData
    {
        public string Body { get; set; }
    }
}
