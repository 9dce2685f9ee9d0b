namespace CYRORIO.Agent.Commands
{
    /// <summary>Names of the commands CommandService runs itself; any other name goes to the plugins.</summary>
    public static class FunctionNames
    {
        public const string DiscoverySnmpDevices = nameof(DiscoverySnmpDevices);
        public const string ScanSnmpDevices = nameof(ScanSnmpDevices);
        public const string GetSnmpDeviceState = nameof(GetSnmpDeviceState);
        public const string GetSnmpDeviceInfo = nameof(GetSnmpDeviceInfo);
        public const string LoginSnmpDevice = nameof(LoginSnmpDevice);
        public const string GetSnmpDeviceOids = nameof(GetSnmpDeviceOids);
        public const string ScanIpAddresses = nameof(ScanIpAddresses);
        public const string Download = nameof(Download);
        public const string NotifyMessage = nameof(NotifyMessage);
        public const string GetServiceInfo = nameof(GetServiceInfo);
        public const string WakeOnLan = nameof(WakeOnLan);
        public const string NetworkAgentOn = nameof(NetworkAgentOn);
        public const string NetworkAgentOff = nameof(NetworkAgentOff);
        public const string ForceGroupTask = nameof(ForceGroupTask);
        public const string ForceScheduleTasks = nameof(ForceScheduleTasks);
        public const string GetAgentTasks = nameof(GetAgentTasks);
        public const string CancelAgentTasks = nameof(CancelAgentTasks);
        public const string Stop = nameof(Stop);
        public const string Restart = nameof(Restart);
        public const string Pause = nameof(Pause);
        public const string Continue = nameof(Continue);
        public const string UpdateSettings = nameof(UpdateSettings);
        public const string SetDebugMode = nameof(SetDebugMode);
        public const string DeleteDebugConfig = nameof(DeleteDebugConfig);
        public const string InstallApp = nameof(InstallApp);
        public const string ForceUpdate = nameof(ForceUpdate);
        public const string SendDiagnosticLog = nameof(SendDiagnosticLog);
        public const string RegenerateClientHID = nameof(RegenerateClientHID);
        public const string EditAccount = nameof(EditAccount);
        public const string UnistalClient = nameof(UnistalClient);
    }
}
