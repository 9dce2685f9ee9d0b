// Stand-ins for the string tables the alert texts and checks read, which are missing from the tree.
// Each accessor gives its own name (see README).
namespace ak
{
    public static class am
    {
        public static string b() => nameof(b);
        public static string e() => nameof(e);
        public static string l() => nameof(l);
        public static string M() => nameof(M);
        public static string o() => nameof(o);
        public static string P() => nameof(P);
        public static string p() => nameof(p);
        public static string Q() => nameof(Q);
        public static string q() => nameof(q);
        public static string R() => nameof(R);
        public static string r() => nameof(r);
        public static string S() => nameof(S);
        public static string s() => nameof(s);
        public static string T() => nameof(T);
    }
}

namespace CYRORIO.Alert.Models
{
    public static class AlertStrings
    {
        public static class Labels
        {
            public static string ActionLabel() => nameof(ActionLabel);
            public static string CpuProcessesHeader() => nameof(CpuProcessesHeader);
            public static string DiskFreeSpaceLabel() => nameof(DiskFreeSpaceLabel);
            public static string DiskLetterLabel() => nameof(DiskLetterLabel);
            public static string DiskModelSeparator() => nameof(DiskModelSeparator);
            public static string DiskTotalLabel() => nameof(DiskTotalLabel);
            public static string DiskUsedSpaceLabel() => nameof(DiskUsedSpaceLabel);
            public static string ManufacturerLabel() => nameof(ManufacturerLabel);
            public static string MemoryProcessesHeader() => nameof(MemoryProcessesHeader);
            public static string PnpClassLabel() => nameof(PnpClassLabel);
            public static string PnpDeviceIdLabel() => nameof(PnpDeviceIdLabel);
            public static string ProcessUsageFormat() => nameof(ProcessUsageFormat);
            public static string ServiceDescriptionLabel() => nameof(ServiceDescriptionLabel);
            public static string ServiceNameLabel() => nameof(ServiceNameLabel);
            public static string TemperatureInstanceFormat() => nameof(TemperatureInstanceFormat);
            public static string TemperatureThresholdFormat() => nameof(TemperatureThresholdFormat);
            public static string ThresholdPercentFormat() => nameof(ThresholdPercentFormat);
            public static string UsagePercentFormat() => nameof(UsagePercentFormat);
        }
    }

    public class LocalizedMessages
    {
        public static LocalizedMessages Default { get; } = new LocalizedMessages();
        public string RECIPIENT_LIST_IS_EMPTY => nameof(RECIPIENT_LIST_IS_EMPTY);
        public string RECIPIENT => nameof(RECIPIENT);
        public string EMAIL_VALUE_FORMAT => nameof(EMAIL_VALUE_FORMAT);
        public string EMPTY_WHITESPACE_AREA => nameof(EMPTY_WHITESPACE_AREA);
    }
}
