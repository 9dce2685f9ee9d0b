namespace App.Strings
{
    /// <summary>
    /// The printer plugin's identity: name (also its log source), GUID, description.
    /// </summary>
    internal static class TextCache
    {
        internal static string GetFirstText() => "macOSPrinter";
        internal static string GetSecondText() => "2181e30e-7e64-4ffb-88e6-fc0121ba6c6d";
        internal static string GetThirdText() => "macOS printers";
    }
}
