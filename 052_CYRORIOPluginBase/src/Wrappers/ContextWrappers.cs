using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Utils.Exceptions;
using Microsoft.Extensions.Logging;

namespace CYRORIO.Plugin.Base.Wrappers
{
    /// <summary>Keys of the shared context store.</summary>
    public static class Keys
    {
        public const string SellarioStageKey = "SellarioStageKey";
        public const string TaskSettingValue = "TaskSettingValue";
        public const string TaskIsLoaded = "TaskIsLoaded";
        public const string TaskLogger = "TaskLogger";
        public const string TaskStorageManager = "TaskStorageManager";
        public const string TaskScheduler = "TaskScheduler";
        public const string TaskReportRegistrator = "TaskReportRegistrator";
        public const string TaskCommander = "TaskCommander";
        public const string TaskHttpClientFactory = "TaskHttpClientFactory";
    }

    /// <summary>
    /// Forwards to a typed context, or late-bound to a context object from another load context.
    /// </summary>
    public class PluginTaskContextWrapper : IPluginTaskContext
    {
        private readonly dynamic _context;

        public PluginTaskContextWrapper(object context)
        {
            _context = context;
        }

        public PluginTaskContextWrapper(IPluginTaskContext context)
        {
            _context = context;
        }

        public string GetSellarioStageKey() => _context.GetSellarioStageKey();
        public string GetSettingValue(string key) => _context.GetSettingValue(key);
        public DateTime GetServerUtcTime() => _context.GetServerUtcTime();
        public void SetIsLoaded(bool value) => _context.SetIsLoaded(value);
        public object GetLogger() => _context.GetLogger();
        public object GetStorageManager() => _context.GetStorageManager();
        public object GetScheduleTaskManager() => _context.GetScheduleTaskManager();
        public object GetReportRegistrator() => _context.GetReportRegistrator();
        public object GetHttpClientFactory() => _context.GetHttpClientFactory();

        public void RegisterMessage(Guid taskGuid, string message, byte progress = 0, bool actions = false, string channelId = null, string channelMessage = null, string channelData = null)
            => _context.RegisterMessage(taskGuid, message, progress, actions, channelId, channelMessage, channelData);

        public void RegisterChannelMessage(Guid taskGuid, string channelId, string channelMessage, string channelData = null)
            => _context.RegisterChannelMessage(taskGuid, channelId, channelMessage, channelData);

        public void RegisterChannelMessage(Guid taskGuid, ProblemException exception, string channelId)
            => _context.RegisterChannelMessage(taskGuid, exception, channelId);

        public void RegisterSuccessResult(Guid taskGuid, string result, string message = "Operation completed", bool actions = false, string channelId = null, string channelMessage = null, string channelData = null)
            => _context.RegisterSuccessResult(taskGuid, result, message, actions, channelId, channelMessage, channelData);

        public void RegisterFailureResult(Guid taskGuid, string error, string result, string message = "Operation failure", bool actions = false, string channelId = null, string channelMessage = null, string channelData = null)
            => _context.RegisterFailureResult(taskGuid, error, result, message, actions, channelId, channelMessage, channelData);
    }

    public class ReportRegistratorWrapper : IReportRegistrator
    {
        private readonly dynamic _registrator;

        public ReportRegistratorWrapper(object registrator)
        {
            _registrator = registrator;
        }

        public ReportRegistratorWrapper(IReportRegistrator registrator)
        {
            _registrator = registrator;
        }

        public void RegisterMessage(ReportMessage message) => _registrator.RegisterMessage(message);
        public void RegisterChannelMessage(ReportChannelMessage message) => _registrator.RegisterChannelMessage(message);
        public void RegisterSuccessResult(ReportSuccessResult result) => _registrator.RegisterSuccessResult(result);
        public void RegisterFailureResult(ReportFailureResult result) => _registrator.RegisterFailureResult(result);
    }

    public class HttpClientFactoryWrapper : IHttpClientFactory
    {
        private readonly dynamic _factory;

        public HttpClientFactoryWrapper(object factory)
        {
            _factory = factory;
        }

        // The host's factory is an internal type: late binding would see only object, so the
        // interface is called when the host shares this IHttpClientFactory.
        public HttpClient CreateClient(string name) => _factory is IHttpClientFactory factory ? factory.CreateClient(name) : _factory.CreateClient(name);
    }

    public partial class LoggerWrapper
    {
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (_loggerWrapper != null)
            {
                dynamic dynLoggerWrapper = _loggerWrapper;
                dynLoggerWrapper.Log(logLevel, eventId, state, exception, formatter);
            }
            else
            {
                _logger.Log(logLevel, eventId, state, exception, formatter);
            }
        }

        public IDisposable BeginScope<TState>(TState state) where TState : notnull
        {
            if (_loggerWrapper != null)
            {
                dynamic dynLoggerWrapper = _loggerWrapper;
                return dynLoggerWrapper.BeginScope(state);
            }
            return _logger.BeginScope(state);
        }
    }
}

namespace CYRORIO.Plugin.Base.Enums
{
    // Imported by 009 with nothing used from it; a namespace exists for other assemblies only with a type in it.
    internal static class NamespaceMarker
    {
    }
}

namespace CYRORIO.Plugin.Base.Commands
{
    // Imported by 035 with nothing used from it; a namespace exists for other assemblies only with a type in it.
    internal static class NamespaceMarker
    {
    }
}
