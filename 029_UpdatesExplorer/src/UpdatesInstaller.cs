/*
 * Runs an asynchronous Windows Update installation of a caller-chosen update collection and
 * reports on it through two static delegates. StartInstallation resets the shared static
 * UpdateStatus, builds a fresh session and installer, and begins the job with three callback
 * objects. The nested callbacks keep no state of their own. They write into the static
 * UpdateStatus and read the static installer, job and selection, so only one installation can be
 * tracked at a time. NewResultCallback receives the started and progress notices, and
 * JobEndCallback receives the final status.
 */
using System;
using System.Linq;
using WUApiLib;
using CYRORIO.Root;

namespace UpdatesExplorer
{
    public class UpdatesInstaller
    {
        /// <summary>
        /// The agent calls this as each update advances. The zero-based index is shifted by one, so
        /// the first of three updates reports 1 of 3.
        /// </summary>
        public class InstallationProgressChangedCallback : WUApiLib.IInstallationProgressChangedCallback
        {
            public void Invoke(IInstallationJob installationJob, IInstallationProgressChangedCallbackArgs e)
            {
                UpdateStatus.InstallationProgressDescriptor = new InstallationProgressDescriptor()
                {
                    CurrentUpdateIndex = e.Progress.CurrentUpdateIndex + 1,
                    UpdatesCount = installationJob.Updates.Count,
                    CurrentUpdatePercentComplete = e.Progress.CurrentUpdatePercentComplete
                };
                OnNewResult(UpdateStatus);
            }
        }

        public class InstallationCompletedCallback : WUApiLib.IInstallationCompletedCallback
        {
            public void Invoke(IInstallationJob iInstallationJob, IInstallationCompletedCallbackArgs e)
            {
                // Ends the job through the stored static job rather than the argument, and keeps
                // the result in the static property.
                InstallationResult = UpdateInstaller.EndInstall(InstallationJob);

                // Both branches fill the same fields and differ only in the status value. Error
                // text and the reboot flag are reported whether or not installation succeeded.
                if (InstallationResult.ResultCode == OperationResultCode.orcSucceeded)
                {
                    UpdateStatus.InstallationStatus = Status.Completed;
                    UpdateStatus.InstallationError = IInstallationResultToString.Extract(InstallationResult, SelectedUpdates);
                    UpdateStatus.RebootRequired = InstallationResult.RebootRequired;
                    OnJobEnd(UpdateStatus);
                }
                else
                {
                    UpdateStatus.InstallationStatus = Status.CompletedError;
                    UpdateStatus.InstallationError = IInstallationResultToString.Extract(InstallationResult, SelectedUpdates);
                    UpdateStatus.RebootRequired = InstallationResult.RebootRequired;
                    OnJobEnd(UpdateStatus);
                }
            }
        }

        /// <summary>
        /// Its constructor runs while StartInstallation evaluates the BeginInstall arguments, so
        /// Started is reported before the job is begun. The object is then passed as the job's
        /// state.
        /// </summary>
        public class InstallationStartedCallback
        {
            public InstallationStartedCallback()
            {
                UpdateStatus.InstallationStatus = Status.Started;
                OnNewResult(UpdateStatus);
            }
        }

        public static UpdatesErrors Errors { get; set; } = new UpdatesErrors();
        public static UpdateStatus UpdateStatus { get; set; } = new UpdateStatus();
        public static UpdateCollection SelectedUpdates { get; set; } = new UpdateCollectionClass();
        public static UpdateSession? UpdateSession { get; set; }
        public static IInstallationJob? InstallationJob { get; set; }
        public static IInstallationResult? InstallationResult { get; set; }
        public static IUpdateInstaller? UpdateInstaller { get; set; }
        public static Action<UpdateStatus>? NewResultCallback { get; set; }
        public static Action<UpdateStatus>? JobEndCallback { get; set; }

        public static void OnNewResult(UpdateStatus updateStatus)
        {
            NewResultCallback?.Invoke(updateStatus);
        }

        public static void OnJobEnd(UpdateStatus updateStatus)
        {
            JobEndCallback?.Invoke(updateStatus);
        }

        public static void StartInstallation(UpdateCollection selectedUpdates)
        {
            // Cleared first so a previous run's status is not reported again. Each call also
            // replaces the stored session, installer and job.
            UpdateStatus.ClearInstallationStatus();
            SelectedUpdates = selectedUpdates;
            UpdateSession = new UpdateSessionClass();
            UpdateInstaller = UpdateSession.CreateUpdateInstaller();
            
            UpdateInstaller.Updates = SelectedUpdates;
            InstallationJob = (IInstallationJob)UpdateInstaller.BeginInstall(new InstallationProgressChangedCallback(), new InstallationCompletedCallback(), new InstallationStartedCallback());
        }

        /// <summary>
        /// Requests an abort of the stored job; StartInstallation must have run first, or
        /// InstallationJob is null.
        /// </summary>
        public static void Abort()
        {
            InstallationJob.RequestAbort();
        }

    }

}
