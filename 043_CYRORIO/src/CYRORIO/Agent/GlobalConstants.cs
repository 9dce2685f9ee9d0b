/*
 * Holds string constants the agent shares: two base service endpoints, two status descriptions and
 * a command id for the policy plugin.
 */
namespace CYRORIO.Agent
{
    public class GlobalConstants
    {
        #region API

        public const string ApiClientEndpoint = "https://client.cyrorio.vendor.example";
        public const string WorkerNodeEndpoint = "https://rm.vendor.example";

        #endregion API
        #region Biz
        public const string NotActiveDescription = "NOT_ACTIVE";

        public const string NotEnabledDescription = "NOT_ENABLED";

        public const string PolicyPluginCommandId = "PolicyCmd";

        #endregion Biz
    }
}
