using Microsoft.Extensions.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace CYRORIO.Agent.Common.Helpers
{
    /// <summary>The log level of the running program: a default from configuration, raised by debug mode.</summary>
    public static class LogConfigurationHelper
    {
        private const string MinimumLevelKey = "Serilog:MinimumLevel:Default";
        private static IConfiguration _configuration;

        public static LoggingLevelSwitch LoggingLevelSwitch { get; } = new(LogEventLevel.Information);

        public static LogEventLevel LogMinimumLevelDefault { get; private set; } = LogEventLevel.Information;

        public static LogEventLevel LogMinimumLevelCurrent => LoggingLevelSwitch.MinimumLevel;

        public static void SetConfiguration(IConfiguration configuration) => _configuration = configuration;

        public static void SetLogMinimumLevelDefault(LogEventLevel level) => LogMinimumLevelDefault = level;

        public static void SetLogMinimumLevel(LogEventLevel level) => LoggingLevelSwitch.MinimumLevel = level;

        /// <summary>Writes the current level back to the configuration, so that loggers built from it later use it too.</summary>
        public static void SyncLogMinimumLevel()
        {
            if (_configuration != null)
            {
                _configuration[MinimumLevelKey] = LogMinimumLevelCurrent.ToString();
            }
            Serilog.Log.Information("Log minimum level: {Level}", LogMinimumLevelCurrent);
        }
    }
}
