namespace Localization
{
    /// <summary>
    /// The event log plugin's identity: name (also its log source), GUID, description.
    /// </summary>
    internal static class StringTable
    {
        internal static string GetFirstLabel() => "macOSEventLog";
        internal static string GetSecondLabel() => "6d340e52-4e63-4e09-85ba-12b7e09e395b";
        internal static string GetThirdLabel() => "macOS crash reports";
    }
}
