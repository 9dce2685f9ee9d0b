namespace CYRORIO.Agent
{
    /// <summary>Names of the named HTTP clients.</summary>
    public static class ClientType
    {
        public const string Stat = nameof(Stat);
    }

    public static class KnownRequestType
    {
        public const string UpdateSettingsService_v2 = nameof(UpdateSettingsService_v2);
    }

    public static class ContentType
    {
        public const string ZIP = "application/zip";
    }
}
