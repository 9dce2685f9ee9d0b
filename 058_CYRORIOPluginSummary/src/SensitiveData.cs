namespace CYRORIO.Plugin.Summary
{
    /// <summary>Identity of the two summary tasks; the GUIDs must stay the same across versions.</summary>
    internal static class SensitiveData
    {
        public const string NAME = CYRORIO.Plugins.CommonDefines.PluginNames.Summary;
        public const string GUID_STRING = "5b0f3c7e-2d41-4a8e-9f36-1c7d8e2a9b54";
        public const string AUTHOR = "Author";

        public const string NAME_ASYNC_READER = "summaryasyncreader";
        public const string GUID_STRING_ASYNC_READER = "9e4a6d21-7c3b-4f05-b8e2-3a5f1d6c0e97";
        public const string AUTHOR_ASYNC_READER = "Author async reader";
    }
}
