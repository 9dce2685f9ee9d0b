namespace Localization
{
    /// <summary>
    /// The event log plugin's identity: name (also its log source), GUID, description. The name is the stat type of
    /// its result, under which the agent pools the report for upload; the description is a placeholder.
    /// </summary>
    internal static class StringTable
    {
        internal static string GetFirstLabel() => CYRORIO.Stat.Models.StatTypes.EventLog;
        internal static string GetSecondLabel() => "6d340e52-4e63-4e09-85ba-12b7e09e395b";
        internal static string GetThirdLabel() => nameof(StringTable) + "." + nameof(GetThirdLabel);
    }
}
