/*
 * Exposes plugin identity values for the two summary tasks, each property reading the matching
 * SensitiveData member on every access.
 */
using CYRORIO.DataProvider;

namespace CYRORIO.Plugin.Summary
{
    internal class PluginInfo
    {
        public static string NAME => SensitiveData.NAME;
        public static string GUID_STRING => SensitiveData.GUID_STRING;
        public static string AUTHOR => SensitiveData.AUTHOR;

        public static string NAME_ASYNC_READER => SensitiveData.NAME_ASYNC_READER;
        public static string GUID_STRING_ASYNC_READER => SensitiveData.GUID_STRING_ASYNC_READER;
        public static string AUTHOR_ASYNC_READER => SensitiveData.AUTHOR_ASYNC_READER;
    }
}
