namespace CYRORIO.Agent
{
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
}
