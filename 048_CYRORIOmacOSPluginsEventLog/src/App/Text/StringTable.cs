namespace App.Text
{
    /// <summary>
    /// The bash-script plugin's identity: name (also its log source), GUID, description; name and description are
    /// placeholders.
    /// </summary>
    internal static class StringTable
    {
        internal static string GetFirstEntry() => nameof(StringTable) + "." + nameof(GetFirstEntry);
        internal static string GetSecondEntry() => "5acb282e-b9e5-4420-b018-73516423c056";
        internal static string GetThirdEntry() => nameof(StringTable) + "." + nameof(GetThirdEntry);
    }
}
