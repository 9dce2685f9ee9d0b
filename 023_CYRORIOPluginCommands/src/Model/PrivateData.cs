/*
 * Caller rights read by Permissions.Check, where Roles, Scopes, RmAccess, ActiveCommand and
 * PSCommand decide whether a command may run.
 */
namespace CYRORIO.Plugin.Commands.Model
{
    public  class PrivateData
    {
        public string[] Scopes { get; set; } 
        public string[] Roles { get; set; }
        public bool ReadOnly { get; set; }
        public bool ActiveCommand { get; set; }
        public bool PSCommand { get; set; }
        public bool GroupTaskCommand { get; set; }
        public bool RmAccess { get; set; }
    }
}
