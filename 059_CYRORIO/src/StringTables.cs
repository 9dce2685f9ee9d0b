// Stand-ins for the string tables the alert texts read, which are missing from the tree.
// Each accessor gives its own name (see README).
namespace CYRORIO.Plugins.AlertCommon
{
    public static class AlertSettings
    {
        public static string AlertPercent() => nameof(AlertPercent);
        public static string AlertType() => nameof(AlertType);
        public static string AlertTypeHighCpuUsage() => nameof(AlertTypeHighCpuUsage);
        public static string AlertTypeHighMemoryUsage() => nameof(AlertTypeHighMemoryUsage);
        public static string ArrtibuteUsageStateAlarm() => nameof(ArrtibuteUsageStateAlarm);
        public static string ArrtibuteUsageStateException() => nameof(ArrtibuteUsageStateException);
        public static string ArrtibuteUsageStateWarning() => nameof(ArrtibuteUsageStateWarning);
        public static string BeginTime() => nameof(BeginTime);
        public static string CPUProcessCpuUsagePercent() => nameof(CPUProcessCpuUsagePercent);
        public static string CPUProcessesListJsonFileName() => nameof(CPUProcessesListJsonFileName);
        public static string CpuDescription() => nameof(CpuDescription);
        public static string CpuUsageAverageText() => nameof(CpuUsageAverageText);
        public static string CpuUsagePercentText() => nameof(CpuUsagePercentText);
        public static string LoadString() => nameof(LoadString);
        public static string MemoryUsageAverageText() => nameof(MemoryUsageAverageText);
        public static string MemoryUsagePercentText() => nameof(MemoryUsagePercentText);
        public static string NameTotal() => nameof(NameTotal);
        public static string NoData() => nameof(NoData);
        public static string OK() => nameof(OK);
        public static string PprocessMemoryUsagePercentText() => nameof(PprocessMemoryUsagePercentText);
        public static string ProcessAverageCpuUsageText() => nameof(ProcessAverageCpuUsageText);
        public static string ProcessAverageMemoryUsageText() => nameof(ProcessAverageMemoryUsageText);
        public static string ProcessCpuUsageAverageText() => nameof(ProcessCpuUsageAverageText);
        public static string ProcessCpuUsagePercentText() => nameof(ProcessCpuUsagePercentText);
        public static string ProcessMemoryUsageAverageText() => nameof(ProcessMemoryUsageAverageText);
        public static string ProcessName() => nameof(ProcessName);
        public static string ProcessUsageAverage() => nameof(ProcessUsageAverage);
        public static string ProcessUsageAverageText() => nameof(ProcessUsageAverageText);
        public static string ProcessUsagePercent() => nameof(ProcessUsagePercent);
        public static string RAMProcessMemoryUsagePercent() => nameof(RAMProcessMemoryUsagePercent);
        public static string RAMProcessesListJsonFileName() => nameof(RAMProcessesListJsonFileName);
        public static string RamDescription() => nameof(RamDescription);
        public static string UsageAverage() => nameof(UsageAverage);
        public static string UsagePercent() => nameof(UsagePercent);
        public static string UsagePercentText() => nameof(UsagePercentText);
    }
}

namespace CommonDefines.Resources
{
    public static class Title
    {
        public static string P_203 => nameof(P_203);
        public static string P_204 => nameof(P_204);
        public static string P_205 => nameof(P_205);
        public static string P_206 => nameof(P_206);
        public static string P_207 => nameof(P_207);
        public static string P_208 => nameof(P_208);
    }
    public static class Message
    {
        public static string P_103 => nameof(P_103);
    }
    public static class Alert
    {
        public static string P_202 => nameof(P_202);
        public static string P_211 => nameof(P_211);
        public static string P_212 => nameof(P_212);
        public static string P_213 => nameof(P_213);
        public static string P_214 => nameof(P_214);
        public static string P_215 => nameof(P_215);
    }
    public static class Other
    {
        public static string SERVICES_LIST_CURRENT => nameof(SERVICES_LIST_CURRENT);
        public static string SERVICES_LIST_OLD => nameof(SERVICES_LIST_OLD);
        public static string SERVICE_FILTERED_COUNT => nameof(SERVICE_FILTERED_COUNT);
        public static string CHANGES_SENT => nameof(CHANGES_SENT);
    }
    public static class ResourceNames
    {
        public static string TOTAL => nameof(TOTAL);
    }
}
