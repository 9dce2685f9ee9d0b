// Constant holders the agent's code names but the tree does not hold (names as the callers use them).
namespace CYRORIO.Agent
{
    public static class ErrorConstants
    {
        public const string ERROR_GETTER_URL_EMPTY = "The setup URL is empty";
        public const string EXIT_CODE_ACCESS_DENIED = "Access denied (exit code 5)";
    }

    public static class LoggerCategory
    {
        public const string Install = nameof(Install);
        public const string WatchProsesses = nameof(WatchProsesses);
    }

    public static class LogEvents
    {
        public const string BufferWrite = "Buffer write failed";
    }

    /// <summary>Agent task codes and states (AgentTaskDescriptor.Code/Status); the two naming sets name the same values.</summary>
    public static class AgentTaskNames
    {
        public const string ScanIpAddressesAgentTaskCode = "ScanIpAddresses";
    }

    public static class AgentTaskCodes
    {
        public const string SnmpDevicesScanning = "ScanSnmpDevices";
    }

    public static class AgentTaskStatuses
    {
        public const string InProgress = nameof(InProgress);
    }

    public static class AgentTaskStatusCodes
    {
        public const string Started = AgentTaskStatuses.InProgress;
    }

    public static class PipePrefixes
    {
        public const string IPSCANRESULT = "IPSCANRESULT|";
    }

    public static class SnmpOid
    {
        /// <summary>sysName.0</summary>
        public const string HostnameToken = "1.3.6.1.2.1.1.5.0";
        /// <summary>hrPrinterDetectedErrorState.1</summary>
        public const string SpecificHealthToken = "1.3.6.1.2.1.25.3.5.1.2.1";
    }

    public static class SnmpHelperPollingOids
    {
        /// <summary>sysUpTime.0</summary>
        public const string SysUpTime = "1.3.6.1.2.1.1.3.0";
    }

    /// <summary>Entry names of the stat / group-task upload zip.</summary>
    public static class AddDataCons
    {
        public const string OWNERID = "ownerid";
        public const string HID = "hid";
        public const string DEF_GUID_FORMAT = "D";
        public const string JSON_RAW_DATA_ENTRY = "rawdata";
        public const string JSON_NAME_POSTFIX = ".json";
        public const string JSON_TYPES_DIVIDER = ", ";
        public const string JSON_RAW_TASK_DATA = "tasks.json";
        public const string JSON_RAW_TASK_REPORT_DATA = "reports.json";
    }

    /// <summary>Names of the named HTTP clients.</summary>
    public static class ClientType
    {
        public const string Stat = nameof(Stat);
    }

    public static class KnownRequestType
    {
        public const string UpdateSettingsService_v2 = nameof(UpdateSettingsService_v2);
    }

    public static class ContentType
    {
        public const string ZIP = "application/zip";
    }

    public static class MSP360Constants
    {
        public static class Product
        {
            public const string PRODUCT_NAME = "cyrorio";
            public const string SETTINGS_KEY = "common";
        }
    }

    public static class ConstantSers
    {
        public const string NAME = "CYRORIO Agent";
    }

    public sealed class WorkerBreakException : Exception
    {
        public WorkerBreakException(string message = null) : base(message) { }
    }

    public sealed class DataServerNotAvailableException : Exception
    {
        public DataServerNotAvailableException(string message, Exception innerException) : base(message, innerException) { }

        public string Endpoint { get; set; }
    }
}

namespace CYRORIO.Agent.Services
{
    /// <summary>Nearer than the namespace CYRORIO.Agent.Constants, so Constants.X in the services binds here.</summary>
    public static class Constants
    {
        public const string SERVICE_DESCRIPTION = "common settings";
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
