/*
 * Shared string keys kept in one place so every caller uses the same spelling.
 */
namespace CYRORIO.Plugin.Manager
{
    public static class Constants
    {
        /// <summary>
        /// Each value drops the Parameter prefix, so the key text is just CommandMode.
        /// </summary>
        public const string ParameterCommandMode = "CommandMode";
        public const string ParameterForceMode = "ForceMode";
        public const string ParameterAddStatData = "AddStatData";
        public const string ParameterSkipCheckChanges = "SkipCheckChanges";
        public const string LOG_TRACE_FLAG = "LogTrace";
    }
}
