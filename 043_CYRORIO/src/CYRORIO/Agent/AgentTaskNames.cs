namespace CYRORIO.Agent
{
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
}
