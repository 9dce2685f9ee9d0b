/*
 * Removes a set of updates through Windows Update, either blocking in Uninstall or asynchronously
 * in StartUninstallation, which sends progress and completion to static delegates. The
 * asynchronous path works like the installer. It clears the uninstall fields of the shared
 * UpdateStatus, creates a fresh session and installer, and begins the job with three callback
 * objects that write into that static status. Only the uninstall fields of UpdateStatus are
 * touched, and one job is tracked at a time.
 */
using System;
using WUApiLib;
using CYRORIO.Root;

namespace UpdatesExplorer
{
    public class UpdatesUninstaller
    {
        public class UninstallationProgressChangedCallback : WUApiLib.IInstallationProgressChangedCallback
        {
            /// <summary>
            /// The zero-based index is shifted by one, so the second of four updates reports 2 of
            /// 4.
            /// </summary>
            public void Invoke(IInstallationJob installationJob, IInstallationProgressChangedCallbackArgs e)
            {
                UpdateStatus.UnInstallationProgressDescriptor = new InstallationProgressDescriptor()
                {
                    CurrentUpdateIndex = e.Progress.CurrentUpdateIndex + 1,
                    UpdatesCount = installationJob.Updates.Count,
                    CurrentUpdatePercentComplete = e.Progress.CurrentUpdatePercentComplete
                };
                OnNewResult(UpdateStatus);
            }
        }

        public class UninstallationCompletedCallback : WUApiLib.IInstallationCompletedCallback
        {
            public void Invoke(IInstallationJob iInstallationJob, IInstallationCompletedCallbackArgs e)
            {
                // Ends the job through the stored static job and installer. Unlike installation,
                // neither branch records a reboot flag.
                InstallationResult = UpdateInstaller.EndUninstall(InstallationJob);

                if (InstallationResult.ResultCode == OperationResultCode.orcSucceeded)
                {
                    UpdateStatus.UnInstallationStatus = Status.Completed;
                    UpdateStatus.UnInstallationError = "No errors";
                    OnJobEnd(UpdateStatus);
                }
                else
                {
                    UpdateStatus.UnInstallationStatus = Status.CompletedError;
                    // Reports the enum name without its first three characters, e.g. orcFailed
                    // gives "Failed".
                    UpdateStatus.UnInstallationError = Enum.GetName(typeof(OperationResultCode), InstallationResult.ResultCode)!.Substring(3);
                    OnJobEnd(UpdateStatus);
                }
            }
        }

        public class UninstallationStartedCallback
        {
            /// <summary>
            /// Runs during argument evaluation in StartUninstallation, so Started is reported
            /// before BeginUninstall is called.
            /// </summary>
            public UninstallationStartedCallback()
            {
                UpdateStatus.UnInstallationStatus = Status.Started;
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

        /// <summary>
        /// Blocks until the agent finishes and replaces the stored session and installer. It
        /// neither clears UpdateStatus nor raises either delegate.
        /// </summary>
        public static void Uninstall(UpdateCollection selectedUpdates)
        {
            SelectedUpdates = selectedUpdates;
            UpdateSession = new UpdateSessionClass();
            UpdateInstaller = UpdateSession.CreateUpdateInstaller();
            UpdateInstaller.Updates = SelectedUpdates;
            IInstallationResult instResult = UpdateInstaller.Uninstall();
            OperationResultCode result = instResult.ResultCode;
            bool rebootRequired = instResult.RebootRequired;
        }

        public static void StartUninstallation(UpdateCollection selectedUpdates)
        {
            // Clears only the uninstall fields, so a previous run's outcome is not reported again.
            UpdateStatus.ClearUnInstallationStatus();
            SelectedUpdates = selectedUpdates;
            UpdateSession = new UpdateSessionClass();
            UpdateInstaller = UpdateSession.CreateUpdateInstaller();
            UpdateInstaller.Updates = SelectedUpdates;
            InstallationJob = (IInstallationJob)UpdateInstaller.BeginUninstall(new UninstallationProgressChangedCallback(), new UninstallationCompletedCallback(), new UninstallationStartedCallback());
        }

    }

}
