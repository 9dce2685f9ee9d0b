namespace CYRORIO.Utils
{
    /// <summary>JSON keys of an IPEndPoint and the file pattern used when a path has no wildcard.</summary>
    public static class SearchPattern
    {
        public const string IPAddress = "IPAddress";
        public const string Port = "Port";
        public const string NotPresent = "*";
    }
}
