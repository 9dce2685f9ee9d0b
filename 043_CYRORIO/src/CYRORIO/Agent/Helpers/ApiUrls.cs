namespace CYRORIO.Agent.Helpers
{
    /// <summary>Paths of the agent API calls that the code names but does not spell (see stubs/LegacyServer/api.js).</summary>
    public static class ApiUrls
    {
        public const string Register = "/api/agent/register";
        public const string Settings = "/api/agent/settings";
        public const string Message = "/api/agent/message";
        public const string GroupTaskPrivateData = "/api/agent/grouptask/privatedata";
        public const string ScriptBody = "/api/agent/script/body";
        public const string SoftwareSourcePath = "/api/agent/software/sourcepath";
        public const string SnmpRegister = "/api/agent/snmp/register";
    }

    public static class AppUrlHelper
    {
        public const string STAT_ADDDATA_DONE_URL = "{serverEndpoint}/api/v{sellarioStageKey}/stat/{ownerId}/{hid}/{dataType}";
    }
}

namespace CYRORIO.Agent
{
    public static class ApiClientUrl
    {
        public const string UPDATE_NETWORK = "/api/agent/updatenetwork";
    }
}
