using System.IO;
using System.Reflection;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Constants;
using Newtonsoft.Json;

namespace CYRORIO.TrayApp.Utils
{
    /// <summary>The tray's fixed names and paths, and the diagnostic dialog's choices kept per user.</summary>
    public class TrayAppSettings
    {
        private static string SettingsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            AgentConstants.GetCyrorioAgentProductName(), "TrayApp.settings.json");

        /// <summary>While this file exists the tray icon is hidden (re-checked on the agent's "checkhidetray" notice).</summary>
        public static string LocalTraySettingsHide => AppHelper.TraySettingsHidePath;

        /// <summary>The tray's log file, beside the agent's logs (config: TrayLogger).</summary>
        public static string LogPath => AppHelper.CombineAppDataPath("logs", "TrayApp.log");

        public static string ServiceDisplayName => AgentConstants.GetCyrorioAgentServiceDisplayName();

        public static string ProductVersion => Assembly.GetExecutingAssembly().GetName().Version?.ToString();

        private static TrayAppSettings s_instance;

        public static TrayAppSettings Instance => s_instance ??= File.Exists(SettingsPath)
            ? JsonConvert.DeserializeObject<TrayAppSettings>(File.ReadAllText(SettingsPath))
            : new TrayAppSettings { SendToSupport = true };

        public string UserEmail { get; set; }
        public bool SendToSupport { get; set; }
        public bool SendToEmail { get; set; }
        public string Ticket { get; set; }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
            File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(Instance));
        }
    }
}
