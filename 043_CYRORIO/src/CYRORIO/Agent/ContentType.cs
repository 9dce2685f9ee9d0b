namespace CYRORIO.Agent
{
    public static class ContentType
    {
        public const string ZIP = "application/zip";
    }
}
