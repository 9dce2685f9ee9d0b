/*
 * Simple string key/value pair, used for SettingsMetaData.CustomMetaData.
 */
namespace SELLARIO.Settings.Models
{
    public class KeyValueData
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
