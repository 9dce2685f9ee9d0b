using CYRORIO.Agent.Common.Helpers;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Settings.Services
{
    public class DebugConfig
    {
        public bool DebugMode { get; set; }
    }

    /// <summary>Debug mode kept across restarts in the file debug.config of the agent's data folder.</summary>
    public static class DebuggingService
    {
        private static string ConfigPath => AppHelper.CombineAppDataPath("debug.config");

        public static void SaveDebugMode(bool debugMode)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(new DebugConfig { DebugMode = debugMode }));
        }

        public static DebugConfig LoadDebugConfig() =>
            File.Exists(ConfigPath) ? JsonConvert.DeserializeObject<DebugConfig>(File.ReadAllText(ConfigPath)) : null;

        public static void DeleteDebugConfig() => File.Delete(ConfigPath);
    }
}
