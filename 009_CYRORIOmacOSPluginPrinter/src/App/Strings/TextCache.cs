namespace App.Strings
{
    /// <summary>
    /// The printer plugin's identity: name (also its log source), GUID, description. The name is the stat type of its
    /// result, under which the agent pools the report for upload; the description is a placeholder.
    /// </summary>
    internal static class TextCache
    {
        internal static string GetFirstText() => CYRORIO.Stat.Models.StatTypes.Printer;
        internal static string GetSecondText() => "2181e30e-7e64-4ffb-88e6-fc0121ba6c6d";
        internal static string GetThirdText() => nameof(TextCache) + "." + nameof(GetThirdText);
    }
}
