using CYRORIO.Agent.Common.Models;

namespace CYRORIO.Agent.Feedback.Services
{
    public interface IFeedbackService
    {
        event EventHandler<FeedbackService.SubmitCompletedEventArgs> Completed;
        Task SendAsync(FeedbackConfig feedbackConfig);
        Task<byte[]> CreateDiagnosticZipData(FeedbackConfig feedbackConfig);
        void StartSendAsync(FeedbackConfig feedbackConfig);
        void Cancel();
        void SendSynchronously(FeedbackConfig feedbackConfig);
    }
}
