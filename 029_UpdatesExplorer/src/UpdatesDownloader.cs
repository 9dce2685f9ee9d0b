/*
 * Runs one asynchronous download through the Windows Update API and reports on it through static
 * callbacks. All state is static and shared: StartDownload creates a session and a downloader and
 * begins the job, and the nested callback classes update the static UpdateStatus. They call
 * NewResultCallback for the start and for progress, and JobEndCallback on completion. A new
 * StartDownload overwrites the stored job and collection, so only the latest download is tracked.
 */
using System;
using WUApiLib;

namespace UpdatesExplorer
{
    public class UpdatesDownloader
    {
        public static Action<UpdateStatus>? NewResultCallback { get; set; }        
        public static Action<UpdateStatus>? JobEndCallback { get; set; }

        /// <summary>
        /// The callbacks mutate and pass out this same object on every invocation, so receivers see
        /// it change in place.
        /// </summary>
        public static UpdateStatus UpdateStatus { get; set; } = new UpdateStatus();

        public static void OnNewResult(UpdateStatus updateStatus)
        {
            NewResultCallback?.Invoke(updateStatus);
        }

        public static void OnJobEnd(UpdateStatus updateStatus)
        {
            JobEndCallback?.Invoke(updateStatus);
        }

        public static UpdateSession? UpdateSession { get; set; }
        public static IUpdateDownloader? UpdateDownloader { get; set; }
        public static IDownloadJob? DownloadJob { get; set; }
        public static IDownloadResult? DownloadResult { get; set; }

        public static UpdateCollection SelectedUpdates { get; set; } = new UpdateCollection();

         public static void StartDownload(UpdateCollection selectedUpdates)
        {
            UpdateStatus.ClearDownloadStatus();            
            SelectedUpdates = selectedUpdates;
            UpdateSession = new UpdateSession();
            UpdateDownloader = UpdateSession.CreateUpdateDownloader();
            UpdateDownloader.Updates = SelectedUpdates;            

            UpdateDownloader.Priority = DownloadPriority.dpHigh;
            // The state argument is a new DownloadStartedCallback whose constructor runs while the
            // arguments are evaluated, so "Started" is set and reported before BeginDownload is
            // called.
            DownloadJob = UpdateDownloader.BeginDownload(
                onProgressChanged: new DownloadProgressChangedCallback(),
                onCompleted: new DownloadCompletedCallback(),
                state: new DownloadStartedCallback());
        }

        public static void Abort()
        {
            // Requires a prior StartDownload; until then DownloadJob is null.
            DownloadJob.RequestAbort();
        }
               

        public class DownloadProgressChangedCallback : IDownloadProgressChangedCallback
        {
            public void Invoke(IDownloadJob downloadJob, IDownloadProgressChangedCallbackArgs e)
            {
                // The API index is zero-based, so adding one gives "1 of 3" for the first of three
                // updates.
                UpdateStatus.DownloadProgressDescriptor = new DownloadProgressDescriptor()
                {
                    CurrentUpdateIndex = e.Progress.CurrentUpdateIndex + 1,
                    UpdatesCount = ((IUpdateCollection)(downloadJob.Updates)).Count,
                    TotalBytesDownloaded = e.Progress.TotalBytesDownloaded,
                    TotalBytesToDownload = e.Progress.TotalBytesToDownload,
                };
                OnNewResult(UpdateStatus);
            }
        }

        public class DownloadCompletedCallback : IDownloadCompletedCallback
        {
            public void Invoke(IDownloadJob downloadJob, IDownloadCompletedCallbackArgs e)
            {
                // Ends the job stored by StartDownload rather than the downloadJob argument, and
                // keeps the result in the static property.
                DownloadResult = UpdateDownloader.EndDownload(DownloadJob);
                // Only orcSucceeded counts as Completed; any other code, including succeeded with
                // errors, becomes CompletedError. In both cases DownloadError holds the full
                // per-update report, even on success.
                if(DownloadResult.ResultCode == OperationResultCode.orcSucceeded)
                {
                    UpdateStatus.DownloadStatus = CYRORIO.Root.Status.Completed;
                    UpdateStatus.DownloadError = IDownloadResultToString.Extract(DownloadResult, SelectedUpdates);
                    OnJobEnd(UpdateStatus);
                }
                else
                {
                    UpdateStatus.DownloadStatus = CYRORIO.Root.Status.CompletedError;
                    UpdateStatus.DownloadError = IDownloadResultToString.Extract(DownloadResult, SelectedUpdates);
                    OnJobEnd(UpdateStatus);
                }
            }
        }

        public class DownloadStartedCallback
        {     
            public DownloadStartedCallback()
            {            
                UpdateStatus.DownloadStatus = CYRORIO.Root.Status.Started;
                OnNewResult(UpdateStatus);
            }
        }
    }
}
