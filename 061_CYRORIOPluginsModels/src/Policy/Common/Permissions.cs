/*
 * Carries one enabled flag, which defaults to false.
 */
namespace CYRORIO.Plugins.Models.Policy.Common
{
    public class Permissions
    {
        public bool Enabled { get; set; }
    }
}
