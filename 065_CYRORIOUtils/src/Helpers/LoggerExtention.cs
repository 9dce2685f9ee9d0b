/*
 * Adds ILogger extensions for six levels, Error, Debug, Information, Warning, Critical and Trace,
 * each with an exception form and a message-only form. The exception forms first merge the
 * exception's message and its direct inner message into the caller's message. They then append the
 * caller's file, member and line plus optional owner and host identifiers, and for a
 * ProblemException a further line with its code, known type and detail. Caller details come from
 * the Caller* attributes at each call site, and only the Error forms include them by default.
 */
using Microsoft.Extensions.Logging;
using CYRORIO.Utils.Exceptions;
using System.Runtime.CompilerServices;

namespace CYRORIO.Utils.Helpers;

/// <summary>
/// Logger扩展类
/// </summary>
public static class LoggerExtention
{
    #region # 第一部分：由方法组成的静态类 —— public static void Error(this ILogger logger, Exception ex, string message = null, bool includeCallerInfo = true, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    /// <summary>
    /// 记录异常（组合消息，异常明细，异常堆栈消息和调用信息）
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="ex">异常</param>
    /// <param name="message">附加消息</param>
    /// <param name="includeCallerInfo">包含调用信息</param>
    /// <param name="memberName">调用方法名</param>
    /// <param name="sourceFilePath">调用方法所在源码文件路径</param>
    /// <param name="sourceLineNumber">调用方法所在源码行号</param>
    public static void Error(this ILogger logger, Exception ex, string? message = null, Guid? ownerId = null, string? hid = null, bool includeCallerInfo = true, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        // The exception text is merged first, so the location and identifiers added next end up on
        // the last line.
        message = Concat(ex, message);
        message = Concat(includeCallerInfo, message, ownerId, hid, memberName, sourceFilePath, sourceLineNumber);
        // The exception object is passed along with the text; a ProblemException also gets its
        // code and type on a separate line after the location.
        if (ex is ProblemException pex)
            logger.LogError(ex, message + "\r\n" + Concat(pex));
        else
            logger.LogError(ex, message);

    }

    /// <summary>
    /// 记录异常（组合消息，异常明细，异常堆栈消息和调用信息）
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="message">消息</param>
    /// <param name="includeCallerInfo">包含调用信息</param>
    /// <param name="memberName">调用方法名</param>
    /// <param name="sourceFilePath">调用方法所在源码文件路径</param>
    /// <param name="sourceLineNumber">调用方法所在源码行号</param>
    public static void Error(this ILogger logger, string message, Guid? ownerId = null, string? hid = null, bool includeCallerInfo = true, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        // With no exception, only the location and identifiers are added; includeCallerInfo
        // defaults to true here, as in the exception form.
        logger.LogError(Concat(includeCallerInfo, message, ownerId, hid, memberName, sourceFilePath, sourceLineNumber) ?? "");
    }
    #endregion

    #region # 第一部分：由方法组成的静态类 —— public static void Debug(this ILogger logger, Exception ex, string message = null, bool includeCallerInfo = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    /// <summary>
    /// 记录调试(组合消息，异常明细，异常堆栈消息和调用信息)
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="ex">异常</param>
    /// <param name="message">附加消息</param>
    /// <param name="includeCallerInfo">包含调用信息</param>
    /// <param name="memberName">调用方法名</param>
    /// <param name="sourceFilePath">调用方法所在源码文件路径</param>
    /// <param name="sourceLineNumber">调用方法所在源码行号</param>
    public static void Debug(this ILogger logger, Exception ex, string? message = null, Guid? ownerId = null, string? hid = null, bool includeCallerInfo = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        // Same composition as Error, but includeCallerInfo defaults to false, so the location
        // appears only when a caller passes true.
        message = Concat(ex, message);
        // With caller info off and no identifiers, the merged exception text passes through
        // unchanged apart from trimming.
        message = Concat(includeCallerInfo, message, ownerId, hid, memberName, sourceFilePath, sourceLineNumber);
        if (ex is ProblemException pex)
            logger.LogDebug(ex, message + "\r\n" + Concat(pex));
        else
            logger.LogDebug(ex, message);
    }

    /// <summary>
    /// 记录调试(组合消息，异常明细，异常堆栈消息和调用信息)
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="message">消息</param>
    /// <param name="includeCallerInfo">包含调用信息</param>
    /// <param name="memberName">调用方法名</param>
    /// <param name="sourceFilePath">调用方法所在源码文件路径</param>
    /// <param name="sourceLineNumber">调用方法所在源码行号</param>
    public static void Debug(this ILogger logger, string message, Guid? ownerId = null, string? hid = null, bool includeCallerInfo = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        // Logged at Debug level with no exception object; the text is the message plus any
        // identifiers.
        logger.LogDebug(Concat(includeCallerInfo, message, ownerId, hid, memberName, sourceFilePath, sourceLineNumber) ?? "");
    }
    #endregion

    #region # 第一部分：由方法组成的静态类 —— public static void Information(this ILogger logger, Exception ex, string message = null, bool includeCallerInfo = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    /// <summary>
    /// 记录情报(组合消息，异常明细，异常堆栈消息和调用信息)
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="ex">异常</param>
    /// <param name="message">附加消息</param>
    /// <param name="includeCallerInfo">包含调用信息</param>
    /// <param name="memberName">调用方法名</param>
    /// <param name="sourceFilePath">调用方法所在源码文件路径</param>
    /// <param name="sourceLineNumber">调用方法所在源码行号</param>
    public static void Information(this ILogger logger, Exception ex, string? message = null, Guid? ownerId = null, string? hid = null, bool includeCallerInfo = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        // Same steps as the other exception forms. ownerId and hid come before includeCallerInfo,
        // so turning caller info on needs those two arguments or a named argument.
        message = Concat(ex, message);
        message = Concat(includeCallerInfo, message, ownerId, hid, memberName, sourceFilePath, sourceLineNumber);
        if (ex is ProblemException pex)
            logger.LogInformation(ex, message + "\r\n" + Concat(pex));
        else
            logger.LogInformation(ex, message);
    }

    /// <summary>
    /// 记录情报(组合消息，异常明细，异常堆栈消息和调用信息)
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="message">消息</param>
    /// <param name="includeCallerInfo">包含调用信息</param>
    /// <param name="memberName">调用方法名</param>
    /// <param name="sourceFilePath">调用方法所在源码文件路径</param>
    /// <param name="sourceLineNumber">调用方法所在源码行号</param>
    public static void Information(this ILogger logger, string message, Guid? ownerId = null, string? hid = null, bool includeCallerInfo = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        // Message, then any caller location and identifiers, logged at Information level.
        logger.LogInformation(Concat(includeCallerInfo, message, ownerId, hid, memberName, sourceFilePath, sourceLineNumber) ?? "");
    }
    #endregion

    #region # 第一部分：由方法组成的静态类 —— public static void Warning(this ILogger logger, Exception ex, string message = null, bool includeCallerInfo = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    /// <summary>
    /// 记录警告(组合消息，异常明细，异常堆栈消息和调用信息)
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="ex">异常</param>
    /// <param name="message">附加消息</param>
    /// <param name="includeCallerInfo">包含调用信息</param>
    /// <param name="memberName">调用方法名</param>
    /// <param name="sourceFilePath">调用方法所在源码文件路径</param>
    /// <param name="sourceLineNumber">调用方法所在源码行号</param>
    public static void Warning(this ILogger logger, Exception ex, string? message = null, Guid? ownerId = null, string? hid = null, bool includeCallerInfo = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        // Same steps at Warning level; when message already contains ex.Message, the inner
        // exception's message is not added.
        message = Concat(ex, message);
        message = Concat(includeCallerInfo, message, ownerId, hid, memberName, sourceFilePath, sourceLineNumber);
        if (ex is ProblemException pex)
            logger.LogWarning(ex, message + "\r\n" + Concat(pex));
        else
            logger.LogWarning(ex, message);
    }

    /// <summary>
    /// 记录警告(组合消息，异常明细，异常堆栈消息和调用信息)
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="message">消息</param>
    /// <param name="includeCallerInfo">包含调用信息</param>
    /// <param name="memberName">调用方法名</param>
    /// <param name="sourceFilePath">调用方法所在源码文件路径</param>
    /// <param name="sourceLineNumber">调用方法所在源码行号</param>
    public static void Warning(this ILogger logger, string message, Guid? ownerId = null, string? hid = null, bool includeCallerInfo = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        // A whitespace-only message leaves just the location and identifiers, or an empty string
        // when there are none.
        logger.LogWarning(Concat(includeCallerInfo, message, ownerId, hid, memberName, sourceFilePath, sourceLineNumber) ?? "");
    }
    #endregion

    #region # 第一部分：由方法组成的静态类 —— public static void Critical(this ILogger logger, Exception ex, string message = null, bool includeCallerInfo = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    /// <summary>
    /// 记录严重(组合消息，异常明细，异常堆栈消息和调用信息)
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="ex">异常</param>
    /// <param name="message">附加消息</param>
    /// <param name="includeCallerInfo">包含调用信息</param>
    /// <param name="memberName">调用方法名</param>
    /// <param name="sourceFilePath">调用方法所在源码文件路径</param>
    /// <param name="sourceLineNumber">调用方法所在源码行号</param>
    public static void Critical(this ILogger logger, Exception ex, string? message = null, Guid? ownerId = null, string? hid = null, bool includeCallerInfo = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        // Unlike Error, the Critical exception form omits the caller location unless
        // includeCallerInfo is true.
        message = Concat(ex, message);
        message = Concat(includeCallerInfo, message, ownerId, hid, memberName, sourceFilePath, sourceLineNumber);
        if (ex is ProblemException pex)
            logger.LogCritical(ex, message + "\r\n" + Concat(pex));
        else
            logger.LogCritical(ex, message);
    }

    /// <summary>
    /// 记录严重(组合消息，异常明细，异常堆栈消息和调用信息)
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="message">消息</param>
    /// <param name="includeCallerInfo">包含调用信息</param>
    /// <param name="memberName">调用方法名</param>
    /// <param name="sourceFilePath">调用方法所在源码文件路径</param>
    /// <param name="sourceLineNumber">调用方法所在源码行号</param>
    public static void Critical(this ILogger logger, string? message, Guid? ownerId = null, string? hid = null, bool includeCallerInfo = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        // message may be null here; Concat then returns only the suffix, so with only ownerId set
        // the text is just the owningServerId part.
        logger.LogCritical(Concat(includeCallerInfo, message, ownerId, hid, memberName, sourceFilePath, sourceLineNumber) ?? "");
    }
    #endregion

    #region # 第一部分：由方法组成的静态类 —— public static void Trace(this ILogger logger, Exception ex, string message = null, bool includeCallerInfo = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    /// <summary>
    /// 记录跟踪(组合消息，异常明细，异常堆栈消息和调用信息)
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="ex">异常</param>
    /// <param name="message">附加消息</param>
    /// <param name="includeCallerInfo">包含调用信息</param>
    /// <param name="memberName">调用方法名</param>
    /// <param name="sourceFilePath">调用方法所在源码文件路径</param>
    /// <param name="sourceLineNumber">调用方法所在源码行号</param>
    public static void Trace(this ILogger logger, Exception ex, string? message = null, Guid? ownerId = null, string? hid = null, bool includeCallerInfo = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        message = Concat(ex, message);
        message = Concat(includeCallerInfo, message, ownerId, hid, memberName, sourceFilePath, sourceLineNumber);
        // A ProblemException's detail line is appended after the location, so it is the last line
        // of the entry.
        if (ex is ProblemException pex)
            logger.LogTrace(ex, message + "\r\n" + Concat(pex));
        else
            logger.LogTrace(ex, message);
    }

    /// <summary>
    /// 记录跟踪(组合消息，异常明细，异常堆栈消息和调用信息)
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="message">消息</param>
    /// <param name="includeCallerInfo">包含调用信息</param>
    /// <param name="memberName">调用方法名</param>
    /// <param name="sourceFilePath">调用方法所在源码文件路径</param>
    /// <param name="sourceLineNumber">调用方法所在源码行号</param>
    public static void Trace(this ILogger logger, string message, Guid? ownerId = null, string? hid = null, bool includeCallerInfo = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        // As with the other levels, an ownerId without caller info still adds an owningServerId
        // suffix.
        logger.LogTrace(Concat(includeCallerInfo, message, ownerId, hid, memberName, sourceFilePath, sourceLineNumber) ?? "");
    }
    #endregion

    #region # 第一部分：由方法组成的静态类 —— private static string Concat(Exception ex, string message)
    /// <summary>
    /// 连接异常消息头和附加消息
    /// </summary>
    /// <param name="ex">异常</param>
    /// <param name="message">消息</param>
    /// <returns></returns>
    private static string Concat(Exception ex, string message)
    {
        // Without an extra message, the result is ex.Message plus only the direct InnerException's
        // message in full-width parentheses, not the innermost one as in GetInnerException. For
        // example, "Save failed" wrapping "disk full" gives "Save failed（disk full）".
        if (ex != null && string.IsNullOrWhiteSpace(message)) return ex.InnerException != null ? $"{ex.Message}（{ex.InnerException.Message}）" : (ex.Message ?? "");
        // When the message does not already contain ex.Message (case-sensitive), the exception
        // text follows a fixed separator: message "Import" with ex "timeout" gives
        // "Import，以下是具体异常信息：timeout".
        if (ex != null && !string.IsNullOrWhiteSpace(message) && !message.Contains(ex.Message)) return ex.InnerException != null ? $"{message}，以下是具体异常信息：{ex.Message}（{ex.InnerException.Message}）" : $"{message}，以下是具体异常信息：{ex.Message}";
        // Reached when ex is null or when message already contains ex.Message; the message is kept
        // and the inner exception's text is dropped.
        return message;
    }
    #endregion

    #region # 第一部分：由方法组成的静态类 —— private static string Concat(bool includeCallerInfo, string message, Guid? ownerId, string? hid, string memberName, string sourceFilePath, int sourceLineNumber)
    /// <summary>
    /// 连接附加消息和调用消息信息
    /// </summary>
    /// <param name="includeCallerInfo">包含调用信息</param>
    /// <param name="message">附加消息</param>
    /// <param name="memberName">调用方法名</param>
    /// <param name="sourceFilePath">调用方法所在源码文件路径</param>
    /// <param name="sourceLineNumber">调用方法所在源码行号</param>
    private static string Concat(bool includeCallerInfo, string message, Guid? ownerId, string? hid, string memberName, string sourceFilePath, int sourceLineNumber)
    {
        // Builds a suffix of location and identifiers, then places the message on the line above
        // it.
        var messageInfo = string.Empty;
        if (includeCallerInfo)
        {
            // Keeps only the file name, splitting on '\\' if present and otherwise on '/':
            // "/src/App/Job.cs" gives "Job.cs". A path holding both separators is split only on
            // '\\'.
            var file = sourceFilePath;
            if (sourceFilePath.Contains('\\'))
                file = sourceFilePath.Split('\\').Last();
            else if (sourceFilePath.Contains('/'))
                file = sourceFilePath.Split('/').Last();
            messageInfo += $"（{file}，{memberName}，{sourceLineNumber}行）";
        }

        // hid is written only together with ownerId; a hid without an ownerId is left out.
        if (ownerId != null && !string.IsNullOrWhiteSpace(hid))
            messageInfo += $"（owningServerId:{ownerId}，hostid:{hid}）";
        else if (ownerId != null)
            messageInfo += $"（owningServerId:{ownerId}）";

        // A null or whitespace message is left out, so the result is just the suffix.
        if (!string.IsNullOrWhiteSpace(message)) messageInfo = message + "\r\n" + messageInfo;

        // Trim removes the "\r\n" left behind when there is no suffix, so message "Import" comes
        // back as "Import".
        return messageInfo.Trim();
    }
    #endregion

    #region # 第一部分：由方法组成的静态类 —— private static string Concat(ProblemException pex)
    /// <summary>
    /// 连接业务异常信息
    /// </summary>
    /// <param name="pex">业务异常</param>
    /// <returns></returns>
    private static string Concat(ProblemException pex)
    {
        // Detail is added only when it has non-whitespace text; Code and KnownType are written in
        // both cases.
        if (!string.IsNullOrWhiteSpace(pex.Detail))
            return $"异常代码：{pex.Code}，异常类型：{pex.KnownType}，异常详情：{pex.Detail}";
        else
            return $"异常代码：{pex.Code}，异常类型：{pex.KnownType}";
    }
    #endregion
}
