/*
 * Uploads a zipped diagnostic archive together with a feedback message to the agent API, either
 * awaited directly, blocking the caller's thread, or on a BackgroundWorker. SendAsync reads the
 * endpoint and owner settings, builds the zip through the diagnostic helper and the message from
 * the config, then posts both as one multipart request. The background path shares one
 * CancellationTokenSource under a lock. StartSendAsync creates it, the blocking send borrows its
 * token, and completion clears it before raising Completed, so only one background send can run at
 * a time.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Common.Models;
using CYRORIO.Agent.Feedback.Helpers;
using CYRORIO.Agent.Feedback.Options;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Utils.Exceptions;
using CYRORIO.Utils.Helpers;
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Feedback.Services
{
    /// <summary>
    /// Service for sending diagnostic logs to support with error reports and logged in users.
    /// </summary>
    public sealed class FeedbackService : IFeedbackService
    {
        /// <summary>
        /// Guards every read and write of _cts, because StartSendAsync, Cancel and the completion
        /// handler may run on different threads.
        /// </summary>
        private readonly object _locker = new();
        /// <summary>
        /// Non-null only between StartSendAsync and its completion handler, and that state is what
        /// blocks a second start.
        /// </summary>
        private CancellationTokenSource _cts;
        private readonly ISettingsService _settingsService;
        private readonly FeedbackOptions _feedbackOptions;
        private readonly ILogger _logger;
        private readonly IHttpClientFactory _clientFactory;


        /// <summary>
        /// Result of the Submit asynchronous operation.
        /// </summary>
        public class SubmitCompletedEventArgs: EventArgs
        {
            /// <summary>
            /// A null error gives Success true. An OperationCanceledException gives Cancelled true
            /// and Success false. Any other error leaves both false.
            /// </summary>
            public SubmitCompletedEventArgs(Exception error)
            {
                Error = error;
                if (error == null)
                {
                    Success = true;
                }
                else
                {
                    Cancelled = error is OperationCanceledException;
                }
            }

            /// <summary>
            /// Same outcome as passing null: success with no error.
            /// </summary>
            public SubmitCompletedEventArgs()
            {
                Error = null;
                Success = true;
            }

            public Exception Error { get; private set; }
            public bool Success { get; private set; }
            public bool Cancelled { get; private set; }
        }

        public event EventHandler<SubmitCompletedEventArgs> Completed;

        public FeedbackService(ISettingsService settingsService,
            IOptions<FeedbackOptions> feedbackOptions,
            IHttpClientFactory clientFactory,
            ILoggerFactory loggerFactory)
        {
            _settingsService = settingsService;
            _feedbackOptions = feedbackOptions.Value;
            _logger = loggerFactory.CreateLogger<FeedbackService>();
            _clientFactory = clientFactory;
        }

        /// <summary>
        /// Sends diagnostics logs file to support archived.
        /// </summary>
        /// <param name="feedbackConfig">User name, e-mail, message text and archive settings.</param>
        public async Task SendAsync(FeedbackConfig feedbackConfig)
        {
            var apiClientEndpoint = _settingsService.GetApiClientEndpoint();
            var ownerId = _settingsService.GetOwnerId(true);
            var networkAgent = _settingsService.IsNetworkAgent();
            var sellarioStageKey = _settingsService.GetSELLARIOStageKey();

            // The client is disposed in finally even when building the zip or posting fails.
            var client = _clientFactory.CreateClient("default");
            try
            {
                var data = await CreateDiagnosticZipData(feedbackConfig);
                // Settings were read above, yet CreateDiagnosticZipData reads the endpoint, owner
                // and stage key again for its own parameters.
                var message = feedbackConfig.CreateMessageText();

                await SendDiagnosticLogs(ownerId, apiClientEndpoint, networkAgent, sellarioStageKey, message, data, client, _logger, feedbackConfig.Email, feedbackConfig.UserName);
            }
            finally
            {
                client?.Dispose();
            }
        }

        public async Task<byte[]> CreateDiagnosticZipData(FeedbackConfig feedbackConfig)
        {
            // Mixes the per-call MaxFileLength, the SystemInfo option and settings values,
            // including the worker node endpoint and the upload size limit.
            var diagParams = new DiagnosticLogHelper.DiagnosticLogsParams()
            {
                ApiClientEndpoint = _settingsService.GetApiClientEndpoint(),
                OwnerId = _settingsService.GetOwnerId(true),
                SELLARIOStageKey = _settingsService.GetSELLARIOStageKey(),
                WorkerNodeEndpoint = _settingsService.GetWorkerNodeEndpoint(),

                SystemInfo = _feedbackOptions.SystemInfo,
                MaxFileLength = feedbackConfig.MaxFileLength,
                MaxUploadFileSize = _settingsService.MaxUploadFileSize,
            };
            return await DiagnosticLogHelper.CreateDiagnosticZipData(_feedbackOptions, diagParams, _logger);
        }

        /// <summary>
        /// Start send diagnostic logs to support if not sending already started.
        /// </summary>
        /// <param name="feedbackConfig">User name, e-mail, message text and archive settings.</param>
        public void StartSendAsync(FeedbackConfig feedbackConfig)
        {
            // The check and the set happen under one lock, so two concurrent starts cannot both
            // pass the null test; the second one gets an exception.
            lock (_locker)
            {
                if (_cts != null)
                {
                    throw new Exception("Sending job already running.");
                }

                // Set before the worker starts, so that DoWork, via SendSynchronously, finds the
                // token.
                _cts = new();
            }

            var worker = new BackgroundWorker();
            worker.DoWork += DoWork;
            worker.RunWorkerCompleted += RunWorkerCompleted;
            // The config becomes e.Argument in DoWork. Exceptions thrown there are captured by
            // BackgroundWorker and reach RunWorkerCompleted as e.Error.
            worker.RunWorkerAsync(feedbackConfig);
        }

        /// <summary>
        /// Cancel sending attempt. Not guaranteed cancellation, but increases chances.
        /// </summary>
        public void Cancel()
        {
            // guaranteed to be not null in between started and completed operations
            lock (_locker)
            {
                if (_cts != null)
                {
                    // Only affects a blocking wait that already holds this token; with no
                    // background send in progress it does nothing.
                    _cts.Cancel();
                }
            }
        }

        /// <summary>
        /// Send diagnostic log to support synchronously not using background thread.
        /// </summary>
        /// <param name="feedbackConfig">User name, e-mail, message text and archive settings.</param>
        public void SendSynchronously(FeedbackConfig feedbackConfig)
        {
            // Falls back to a token that never cancels when no background send owns a source, as
            // in a direct call from the caller's thread.
            var ct = CancellationToken.None;
            lock (_locker)
            {
                if (_cts != null)
                {
                    ct = _cts.Token;
                }
            }
            SendSynchronously(feedbackConfig , ct);
        }

        private void SendSynchronously(FeedbackConfig feedbackConfig, CancellationToken ct)
        {
            // The token only guards the start of Task.Run and the wait. Once it is cancelled,
            // Wait(ct) throws OperationCanceledException, while SendAsync never sees the token. A
            // failure inside SendAsync comes out of Wait as an AggregateException, which the event
            // args do not mark as cancelled.
            Task.Run(async () => await SendAsync(feedbackConfig), ct).Wait(ct);
        }

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            SendSynchronously((FeedbackConfig)e.Argument);
        }

        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnCompleted(e);
        }

        private void OnCompleted(RunWorkerCompletedEventArgs ea)
        {
            lock (_locker)
            {
                // Cleared before raising Completed, so a handler can start the next send without
                // hitting the already-running exception.
                _cts = null;
            }
            // The worker's Error decides between the success case and the failed or cancelled case
            // of SubmitCompletedEventArgs.
            Completed?.Invoke(this, ea.Error == null ? new SubmitCompletedEventArgs() : new SubmitCompletedEventArgs(ea.Error));
        }

        private static async Task SendDiagnosticLogs(Guid ownerId, string apiClientEndpoint, bool networkAgent, string sellarioStageKey, string message, byte[] data, HttpClient client,
            ILogger logger, string userEmail ="", string userName = "")
        {
            var dataRequest = new ReportIssueRequestData();
            RequestDataHelper.PrepareData(dataRequest, ownerId, networkAgent, sellarioStageKey, logger);
            dataRequest.UserEmail = userEmail;
            dataRequest.UserName = userName;
            dataRequest.Message = message;
            // The archive travels as its own multipart part, so the JSON body carries no data.
            dataRequest.Data = null;

            using var memoryStream = new MemoryStream(data);
            using var stringContent = new StringContent(JsonConvert.SerializeObject(dataRequest));
            using var streamContent = new StreamContent(memoryStream);
            // There are two parts: the serialized request JSON named requestData, and the archive
            // stream named fileData with the file name fileData.
            using var multipartContent =  new MultipartFormDataContent
            {
                { stringContent, "requestData" },
                { streamContent, "fileData", "fileData" },
            };

            // This sets the content disposition of the whole multipart body, not of either part.
            multipartContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "fileData",
                FileName = "fileData"
            };

            // Plain concatenation, so an endpoint X yields X/api/agent/reportissue.
            var requestUri = apiClientEndpoint + "/api/agent/reportissue";
            logger.Debug($"Report issue: ApiClientEndpoint={apiClientEndpoint} SELLARIOStageKey={dataRequest.SELLARIOStageKey}");
            using var response = await client.PostAsync(requestUri, multipartContent);
            await response.RethrowExceptionAsync();
            // A successful HTTP response can still report failure in its JSON body. An empty body
            // deserializes to null and is treated as success.
            var errorResponse = JsonConvert.DeserializeObject<ErrorResponseData>(await response.Content.ReadAsStringAsync());
            if (errorResponse?.Error == true)
            {
                // The server's error code and text are rethrown with the local computer name at
                // low priority.
                throw new ProblemException(errorResponse.ErrorCode, errorResponse.ErrorText, AppHelper.GetComputerName(), ProblemPriority.Low);
            }
        }
    }
}
