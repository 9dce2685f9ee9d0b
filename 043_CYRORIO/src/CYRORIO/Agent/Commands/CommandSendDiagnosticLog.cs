using CYRORIO.Agent.Common.Models;
using CYRORIO.Agent.Feedback.Services;

namespace CYRORIO.Agent.Commands;

/// <summary>
///     The diagnostic data sender command executor.
/// </summary>
public static class CommandSendDiagnosticLog
{
    /// <summary>
    /// 50,000,000 bytes (decimal megabytes), passed as the per-file limit for attached logs.
    /// </summary>
    const long LogFileMaxLength = 50 * 1000 * 1000;

    /// <summary>
    ///     The async command executor.
    /// </summary>
    /// <param name="serviceProvider">The service provider instance.</param>
    /// <param name="message">The diagnostic message.</param>
    public static async Task ExecuteAsync(IServiceProvider serviceProvider, string message)
    {
        // GetService returns null when no feedback service is registered, which would fail at the
        // SendAsync call.
        var feedbackService = (IFeedbackService)serviceProvider.GetService(typeof(IFeedbackService));

        var config = new FeedbackConfig
        {
            IncludeEventLogs = true,
            Text = message,
            MaxFileLength = LogFileMaxLength,
            AppendRecipients = false
        };

        await feedbackService.SendAsync(config);
    }
}
