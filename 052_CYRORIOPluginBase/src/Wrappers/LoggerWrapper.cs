/*
 * Forwards log calls and level checks to one of two targets chosen at construction: either a typed
 * Microsoft.Extensions.Logging ILogger, or an arbitrary object that is called through runtime
 * binding. Every method checks the untyped target first and uses the typed logger only when no
 * object was supplied. The two fields are never both set by these constructors, so each instance
 * stays on one path for its lifetime.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Extensions.Logging;

namespace CYRORIO.Plugin.Base.Wrappers;

public partial class LoggerWrapper : ILogger
{
    /// <summary>
    /// Untyped target, set only by the object constructor; when non-null it wins in every method.
    /// </summary>
    private readonly object _loggerWrapper;
    /// <summary>
    /// Typed target, set only by the ILogger constructor; used only when the untyped target is
    /// null.
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// Runtime non CYRORIO plugins will use this
    /// </summary>
    /// <param name="loggerWrapper"></param>
    public LoggerWrapper(object loggerWrapper)
    {
        // _logger stays null here, so every call on this instance goes through dynamic dispatch.
        _loggerWrapper = loggerWrapper;
    }

    /// <summary>
    /// CYRORIO plugins will use this, because it references the Built in CYRORIO.Plugin.BaseS Logger Wrapper but also uses the plugins Microsoft.Extensions.Logging version used
    /// </summary>
    /// <param name="logger"></param>
    public LoggerWrapper(ILogger logger)
    {
        // _loggerWrapper stays null here, so every call on this instance uses the typed logger
        // directly.
        _logger = logger;
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        if (_loggerWrapper != null)
        {
            // Casting to dynamic defers member lookup to run time. If the object has no matching
            // member, the call throws RuntimeBinderException instead of failing to compile.
            // Extension methods are not found on dynamic receivers, so the object must define
            // these members itself.
            dynamic dynLoggerWrapper = _loggerWrapper;
            return dynLoggerWrapper.IsEnabled(logLevel);
        }

        // IsEnabled is an ILogger interface member, so this call is bound at compile time.
        return _logger.IsEnabled(logLevel);
    }

    public void LogCritical(Exception exception, string message, params object[] args)
    {
        if (_loggerWrapper != null)
        {
            dynamic dynLoggerWrapper = _loggerWrapper;
            // args is passed as the array itself; the runtime binder matches it against whatever
            // parameters the target's LogCritical declares.
            dynLoggerWrapper.LogCritical(exception, message, args);
        }
        else
        {
            // LogCritical and the other level helpers on _logger are LoggerExtensions methods over
            // ILogger, bound at compile time.
            _logger.LogCritical(exception, message, args);
        }
    }

    public void LogCritical(string message, params object[] args)
    {
        if (_loggerWrapper != null)
        {
            dynamic dynLoggerWrapper = _loggerWrapper;
            dynLoggerWrapper.LogCritical(message, args);
        }
        else
        {
            _logger.LogCritical(message, args);
        }
    }

    public void LogDebug(Exception exception, string message, params object[] args)
    {
        if (_loggerWrapper != null)
        {
            dynamic dynLoggerWrapper = _loggerWrapper;
            // Same dispatch as LogCritical, at Debug level with an exception.
            dynLoggerWrapper.LogDebug(exception, message, args);
        }
        else
        {
            _logger.LogDebug(exception, message, args);
        }
    }

    public void LogDebug(string message, params object[] args)
    {
        if (_loggerWrapper != null)
        {
            dynamic dynLoggerWrapper = _loggerWrapper;
            dynLoggerWrapper.LogDebug(message, args);
        }
        else
        {
            _logger.LogDebug(message, args);
        }
    }

    public void LogError(Exception exception, string message, params object[] args)
    {
        if (_loggerWrapper != null)
        {
            dynamic dynLoggerWrapper = _loggerWrapper;
            // Exception, message and args are forwarded in the same order the typed overload takes
            // them.
            dynLoggerWrapper.LogError(exception, message, args);
        }
        else
        {
            _logger.LogError(exception, message, args);
        }
    }

    public void LogError(string message, params object[] args)
    {
        if (_loggerWrapper != null)
        {
            dynamic dynLoggerWrapper = _loggerWrapper;
            dynLoggerWrapper.LogError(message, args);
        }
        else
        {
            _logger.LogError(message, args);
        }
    }

    public void LogInformation(Exception exception, string message, params object[] args)
    {
        if (_loggerWrapper != null)
        {
            dynamic dynLoggerWrapper = _loggerWrapper;
            dynLoggerWrapper.LogInformation(exception, message, args);
        }
        else
        {
            _logger.LogInformation(exception, message, args);
        }
    }

    public void LogInformation(string message, params object[] args)
    {
        if (_loggerWrapper != null)
        {
            dynamic dynLoggerWrapper = _loggerWrapper;
            // No exception is passed, so the target needs a matching two-argument LogInformation.
            dynLoggerWrapper.LogInformation(message, args);
        }
        else
        {
            _logger.LogInformation(message, args);
        }
    }

    public void LogTrace(Exception exception, string message, params object[] args)
    {
        if (_loggerWrapper != null)
        {
            dynamic dynLoggerWrapper = _loggerWrapper;
            dynLoggerWrapper.LogTrace(exception, message, args);
        }
        else
        {
            // Trace-level fallback through the typed extension method.
            _logger.LogTrace(exception, message, args);
        }
    }

    public void LogTrace(string message, params object[] args)
    {
        if (_loggerWrapper != null)
        {
            dynamic dynLoggerWrapper = _loggerWrapper;
            dynLoggerWrapper.LogTrace(message, args);
        }
        else
        {
            _logger.LogTrace(message, args);
        }
    }

    public void LogWarning(Exception exception, string message, params object[] args)
    {
        if (_loggerWrapper != null)
        {
            dynamic dynLoggerWrapper = _loggerWrapper;
            dynLoggerWrapper.LogWarning(exception, message, args);
        }
        else
        {
            _logger.LogWarning(exception, message, args);
        }
    }

    public void LogWarning(string message, params object[] args)
    {
        if (_loggerWrapper != null)
        {
            dynamic dynLoggerWrapper = _loggerWrapper;
            dynLoggerWrapper.LogWarning(message, args);
        }
        else
        {
            // Warning-level fallback through the typed extension method; like every method here,
            // its result depends only on which constructor was used.
            _logger.LogWarning(message, args);
        }
    }
}
