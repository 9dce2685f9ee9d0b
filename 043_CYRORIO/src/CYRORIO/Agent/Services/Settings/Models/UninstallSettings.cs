/*
 * Plain model for uninstall settings read from JSON: an enabled flag and a value stored under
 * "protectuninstall".
 */
namespace CYRORIO.Agent.Services.Settings.Models
{
    [System.Reflection.Obfuscation]
    public class UninstallSettings
    {
        [Newtonsoft.Json.JsonProperty("enabled")]
        public bool Enabled;

        [Newtonsoft.Json.JsonProperty("protectuninstall")]
        public string PasswordSha;
    }
}
