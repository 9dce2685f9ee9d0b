/*
 * Supplies the tray application's name and event log source, returning the internal variants
 * whenever AgentConstants.IsInternalode is true. The tray therefore follows the same
 * internal.config check and cached decision as the agent's own names.
 */
namespace CYRORIO.Agent.Constants
{
    public class TrayConstants
    {
        private const string TrayAppName = "CYRORIO.TrayApp";
        private const string InternalTrayAppName = "Internal.CYRORIO.TrayApp";
        private const string ApplicationLogSource = "CYRORIOTrayApp";
        private const string InternalApplicationLogSource = "InternalCYRORIOTrayApp";
        public static string GetTrayAppName()
        {
            if (!AgentConstants.IsInternalode())
            {
                return TrayConstants.TrayAppName;
            }

            return TrayConstants.InternalTrayAppName;
        }

        /// <summary>
        /// Both variants differ from the agent's log sources in AgentConstants.
        /// </summary>
        public static string GetApplicationLogSource()
        {
            if (!AgentConstants.IsInternalode())
            {
                return TrayConstants.ApplicationLogSource;
            }

            return TrayConstants.InternalApplicationLogSource;
        }
    }
}
