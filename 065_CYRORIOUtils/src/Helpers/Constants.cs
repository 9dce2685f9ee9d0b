namespace CYRORIO.Utils.Helpers
{
    /// <summary>Stands in for the missing string table; each value is the accessor's own name.</summary>
    internal static class Constants
    {
        internal static string file => nameof(file);
        internal static string reader_uri_problem => nameof(reader_uri_problem);
        internal static string retry_seconds => nameof(retry_seconds);
        internal static string retry_minutes => nameof(retry_minutes);
        internal static string retry_hours => nameof(retry_hours);
        internal static string retry_days => nameof(retry_days);
    }
}
