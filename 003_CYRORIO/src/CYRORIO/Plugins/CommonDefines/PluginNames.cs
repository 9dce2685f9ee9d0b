/*
 * Groups string constants, one per plugin name; because they are const, their values are compiled
 * into any code that uses them, so changing a value means rebuilding those callers.
 */
namespace CYRORIO.Plugins.CommonDefines
{
    public static class PluginNames
    {
        /// <summary>
        /// Unlike every other value here, this one is a phrase with spaces and capitals rather than
        /// a single lowercase word.
        /// </summary>
        public const string Common = "Common commands for all plugins";
        public const string Antivirus = "antivirus";
        public const string Domain = "domain";
        public const string EventTotal = "eventtotal";
        public const string Hardware = "hardware";
        public const string Hdd = "hdd";
        public const string HddSmart = "hddsmart";
        public const string Host = "host";
        public const string HotFix = "hotfix";
        public const string HyperV = "hyperv";
        public const string Network = "network";
        public const string PowerShellTerminal = "powershellterminal";
        public const string Printer = "printer";
        public const string Registry = "registry";
        public const string Runtime = "runtime";
        public const string Memory = "memory"; 
        public const string Service = "service";
        public const string Software = "software";
        public const string SqlServer = "sqlserver";
        public const string Summary = "summary";
        public const string Update = "update";
    }
}
