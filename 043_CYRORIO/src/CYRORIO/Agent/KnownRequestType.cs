namespace CYRORIO.Agent
{
    public static class KnownRequestType
    {
        public const string UpdateSettingsService_v2 = nameof(UpdateSettingsService_v2);
    }
}
