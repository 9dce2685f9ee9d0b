namespace CYRORIO.Agent.Services
{
    /// <summary>Nearer than the namespace CYRORIO.Agent.Constants, so Constants.X in the services binds here.</summary>
    public static class Constants
    {
        public const string SERVICE_DESCRIPTION = "Service description";
        public const string UNINSTALL_FILE = "uninstall";
        public const string Key = "TaskDataHashes";
        public const string SplitSymbol = "|";
        public const string SplitSymbol2 = "\n";
        public const string NET_KEY = "NetworkAgents";
        public const string CLIENT_NAME = "Network";

        public static class Errors
        {
            public const string ERROR_WHEN_UPDATING_SETTINGS = "Error when updating settings";
            public const string ERROR_SETTING_UNINSTALL_CONFIG = "Error setting the uninstall config";
        }

        public static class Files
        {
            public const string UNINSTALL_FILE = "uninstall.config";
        }
    }
}
