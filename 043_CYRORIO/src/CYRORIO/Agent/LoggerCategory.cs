namespace CYRORIO.Agent
{
    public static class LoggerCategory
    {
        public const string Install = nameof(Install);
        public const string WatchProsesses = nameof(WatchProsesses);
    }

    public static class LogEvents
    {
        public const string BufferWrite = "Buffer write failed";
    }
}
