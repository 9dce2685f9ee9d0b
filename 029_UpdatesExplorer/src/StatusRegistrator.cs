/*
 * Records the progress of update tasks (search, download, install, uninstall) into a shared
 * UpdateStatus held by an UpdatesMapExplorer. Almost every task method follows one pattern: take
 * UpdatesMapExplorer.StatusLocker, read the status from Map, change some fields, and in a finally
 * block write it back with Map.SetStatus, passing the method's own name. Most of them first run
 * IfRebootRequiredFound, which checks the registry and appends reboot notes to InstallationError.
 * Start methods clear the matching error text; Working and Done methods copy fields from a status
 * reported by the worker, then append exception text.
 */
using Microsoft.Win32;
using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Root;
using System;
using System.Diagnostics;
using System.Text;

using Command = CYRORIO.Plugin.Commands.Model.Command;
namespace UpdatesExplorer
{
    public class StatusRegistrator : Common
    {
        /// <summary>
        /// Most task methods read this.Map.GetStatus() without a null check, so Map must be set
        /// before they run; write-backs use Map?.
        /// </summary>
        public UpdatesMapExplorer? Map { get; set; }

        /// <summary>
        /// Passes root to the Common base and stores the two callbacks in JobEndCallback and
        /// JobErrorCallback, which this class does not declare itself.
        /// </summary>
        public StatusRegistrator(
            Common root,
            UpdatesMapExplorer map,            
#pragma warning disable CS8618 // Non-nullable field is uninitialized. Consider declaring as nullable.
            Action<object, object, Command> jobEndCallback,
            Action<object, object, Command> errorCallback) : base(root)
#pragma warning restore CS8618 // Non-nullable field is uninitialized. Consider declaring as nullable.
        {
            Map = map;
            JobEndCallback = jobEndCallback;
            JobErrorCallback = errorCallback;
        }

        /// <summary>
        /// Both texts are appended to InstallationError and also searched for there,
        /// case-insensitively, so each note is added at most once.
        /// </summary>
        public string RebootMayBeRequired { get; } = "Reboot may be required. Some updates may require manual installation.";
        public string RebootRequired { get; } = "Reboot required";


        /// <summary>
        /// Marks the combined download-and-install task as running and stamps its start time, which
        /// DownloadAndInstallCallDone later subtracts to report the duration. Unlike the other
        /// methods, it works on the status passed in rather than on one read from Map.
        /// </summary>
        public void DownloadAndInstallCall(UpdateStatus status)
        {
            // The task methods here share this static lock around their read-modify-write of the
            // status, so two updates cannot interleave.
            lock (UpdatesMapExplorer.StatusLocker)
            {
                // GetFrame(0) is this method's own frame, so the name passed to SetStatus is
                // "DownloadAndInstallCall"; the same line in each method labels its write-back.
                string? exceptionSource = new StackTrace(false).GetFrame(0)?.GetMethod()?.Name;
                try
                {
                    status.LastDownloadAndUpdateCall = DateTime.UtcNow;
                    status.Processing = true;
                }
                finally
                {
                    // The write-back sits in finally, so the status is stored even if the
                    // assignments throw.
                    Map?.SetStatus(status, exceptionSource, false);                                        
                }
            }
        }

        /// <summary>
        /// Общее завершение задачи скачать и установить. Отображать результат задачи, если требуется.
        /// </summary>
        public string DownloadAndInstallCallDone(Exception ex, Command command)
        {
            lock (UpdatesMapExplorer.StatusLocker)
            {
                string? exceptionSource = new StackTrace(false).GetFrame(0)?.GetMethod()?.Name;
                UpdateStatus status = this.Map.GetStatus();
                var desc = new StringBuilder();
                try
                {
                    status.Processing = false;
                    // IfExceptionFound returns an empty string for a null ex, so a clean finish
                    // appends nothing.
                    status.DownloadError += IfExceptionFound(ex);
                    //Должен ли перезагружаться компьютер после установки
                    IfRebootRequiredFound(status);
                }
                catch (Exception ex1)
                {
                    Error(ex1);
                }
                finally
                {
                    // The status is stored before the report is built, so the report includes any
                    // reboot notes added above.
                    Map?.SetStatus(status, exceptionSource, true);
                }

                desc.AppendLine("The result of the task to install updates:");
                // CheckForData skips sections whose text is only line breaks or spaces, so an
                // empty download or installation error produces no heading.
                if (CheckForData(status.DownloadError))
                {
                    desc.AppendLine().AppendLine("Download operations:")
                        .AppendLine().AppendLine(status.DownloadError);
                }
                if (CheckForData(status.InstallationError))
                {
                    desc.AppendLine().AppendLine("Installation operations:")
                        .AppendLine().AppendLine(status.InstallationError);
                }
                try
                {
                    // LastDownloadAndUpdateCall is nullable, so this is a nullable TimeSpan; when
                    // no start was recorded, it prints as empty text after the label.
                    var taskExecTime = DateTime.UtcNow - status.LastDownloadAndUpdateCall;
                    desc.AppendLine();
                    desc.AppendLine($"Task execution time: {taskExecTime.ToString()}");
                    desc.AppendLine();
                }
                catch { }
                return desc.ToString();
            }
        }

        /// <summary>
        /// Example: "\r\n \r\n" becomes " " after CR and LF are removed, then "" after Trim, so the
        /// result is false, while "x" gives true. A null data throws on Replace.
        /// </summary>
        public bool CheckForData(string data)
        {
            return data.Replace("\r", "").Replace("\n", "").Trim().Length > 0;
        }

        /// <param name="newUpdateStatus">обновляет внутренний статус</param>
        public void UnInstallCall(Exception ex, UpdateStatus newUpdateStatus = null)
        {
            lock (UpdatesMapExplorer.StatusLocker)
            {
                string? exceptionSource = new StackTrace(false).GetFrame(0)?.GetMethod()?.Name;

                UpdateStatus status = this.Map.GetStatus();
                try
                {
                    // A supplied status replaces the stored one entirely, but first inherits the
                    // last download-and-install time and the last map-refresh time, so those
                    // survive the swap.
                    if (newUpdateStatus is not null)
                    {
                        newUpdateStatus.LastDownloadAndUpdateCall = status.LastDownloadAndUpdateCall;
                        newUpdateStatus.LastTablesUpdate = status.LastTablesUpdate;
                        status = newUpdateStatus;
                    }
                    // Marks the uninstall as running. Exception text goes to UnInstallationError,
                    // while the reboot check below writes to InstallationError.
                    status.LastUnInstallCall = DateTime.UtcNow;
                    status.Processing = true;
                    status.UnInstallationError += IfExceptionFound(ex);
                    //Есть что? По идее здесь не может требоваться перезагрузка.
                    IfRebootRequiredFound(status);

                }
                finally
                {
                    Map?.SetStatus(status, exceptionSource, false);
                }
            }
        }

        public void AlreadyInstalled(Exception ex, Command command, string message = "No relevant updates found")
        {
            lock (UpdatesMapExplorer.StatusLocker)
            {
                string? exceptionSource = new StackTrace(false).GetFrame(0)?.GetMethod()?.Name;

                UpdateStatus status = this.Map.GetStatus();
                try
                {
                    // Closes an installation that had nothing to do: processing is cleared,
                    // installation is marked Completed, and any exception text is appended to
                    // InstallationError.
                    status.Processing = false;
                    status.InstallationStatus = Status.Completed;
                    status.InstallationError += IfExceptionFound(ex);
                    //Должен ли перезагружаться компьютер после установки
                    IfRebootRequiredFound(status);
                }
                catch (Exception ex1)
                {
                    Error(ex1);
                }
                finally
                {
                    Map?.SetStatus(status, exceptionSource, true);
                }
            }
        }

        public void MapFullRefreshStart()
        {
            lock (UpdatesMapExplorer.StatusLocker)
            {
                string? exceptionSource = new StackTrace(false).GetFrame(0)?.GetMethod()?.Name;

                UpdateStatus status = this.Map.GetStatus();
                try
                {
                    // Starting a full refresh clears the previous search error but leaves
                    // SearchStatus unchanged.
                    status.SearchError = string.Empty;     
                    IfRebootRequiredFound(status);
                }
                finally
                {
                    Map?.SetStatus(status, exceptionSource, true);
                }
            }
        }


        public void MapFullRefreshDone(Exception installedException, Exception availableException)
        {
            lock (UpdatesMapExplorer.StatusLocker)
            {
                string? exceptionSource = new StackTrace(false).GetFrame(0)?.GetMethod()?.Name;

                UpdateStatus status = this.Map.GetStatus();
                try
                {
                    //Время последнего обновления карты есть всегда, для обоих типов операций
                    status.LastTablesUpdate = DateTime.UtcNow;
                    status.SearchStatus = Status.Completed;

                    // The map's own refresh time is set to the same instant as the status, so the
                    // two agree.
                    Map.LastRefreshTime = status.LastTablesUpdate;

                    // The status starts as Completed and drops to CompletedError if either query
                    // failed.
                    if (installedException != null)
                    {
                        status.SearchError = $" Error requesting list of installed updates: {IfExceptionFound(installedException)} ";
                        status.SearchStatus = Status.CompletedError;
                    }
                    if (availableException != null)
                    {
                        // The installed-list error overwrote SearchError above, and this one is
                        // appended, so when both fail the text holds both messages in that order.
                        status.SearchError += $" Error requesting list of available updates: {IfExceptionFound(availableException)} ";
                        status.SearchStatus = Status.CompletedError;
                    }
                    IfRebootRequiredFound(status);
                }
                finally
                {
                    Map?.SetStatus(status, exceptionSource, true);
                }
            }
        }

        public void DownloadStart()
        {
            lock (UpdatesMapExplorer.StatusLocker)
            {
                string? exceptionSource = new StackTrace(false).GetFrame(0)?.GetMethod()?.Name;

                UpdateStatus status = this.Map.GetStatus();
                try
                {
                    status.DownloadStatus = Status.Started;
                    // A new download starts with empty error text, so messages from earlier runs
                    // do not carry over.
                    status.DownloadError = string.Empty;
                    IfRebootRequiredFound(status);
                }
                finally
                {
                    Map?.SetStatus(status, exceptionSource, false);
                }
            }
        }

        public void DownloadWorking(Exception? ex, UpdateStatus? newUpdateStatus = null)
        {
            lock (UpdatesMapExplorer.StatusLocker)
            {
                string? exceptionSource = new StackTrace(false).GetFrame(0)?.GetMethod()?.Name;

                UpdateStatus status = this.Map.GetStatus();
                try
                {
                    // Worker fields replace the stored ones rather than merge with them. If the
                    // worker's DownloadError is "a", the stored error becomes "a"; an exception
                    // whose converted message is m then makes it "a m ".
                    if (newUpdateStatus is not null)
                    {
                        status.DownloadError = newUpdateStatus?.DownloadError;
                        status.DownloadProgressDescriptor = newUpdateStatus?.DownloadProgressDescriptor;
                        status.DownloadStatus = newUpdateStatus?.DownloadStatus;                
                    }
                    status.DownloadError += IfExceptionFound(ex);
                    IfRebootRequiredFound(status);
                }
                finally
                {
                    Map?.SetStatus(status, exceptionSource, false);
                }
            }
        }

        /// <summary>
        /// Same steps as DownloadWorking; the two differ only in the method name passed to
        /// SetStatus.
        /// </summary>
        public void DownloadDone(Exception ex, UpdateStatus newUpdateStatus = null)
        {
            lock (UpdatesMapExplorer.StatusLocker)
            {
                string? exceptionSource = new StackTrace(false).GetFrame(0)?.GetMethod()?.Name;

                UpdateStatus status = this.Map.GetStatus();
                try
                {
                    if (newUpdateStatus is not null)
                    {
                        status.DownloadError = newUpdateStatus?.DownloadError;
                        status.DownloadProgressDescriptor = newUpdateStatus?.DownloadProgressDescriptor;
                        status.DownloadStatus = newUpdateStatus?.DownloadStatus;                        
                    }
                    status.DownloadError += IfExceptionFound(ex);
                    IfRebootRequiredFound(status);
                }
                finally
                {
                    Map?.SetStatus(status, exceptionSource, false);
                }
            }
        }

        public void InstallationStart()
        {
            lock (UpdatesMapExplorer.StatusLocker)
            {
                string? exceptionSource = new StackTrace(false).GetFrame(0)?.GetMethod()?.Name;

                UpdateStatus status = this.Map.GetStatus();
                try
                {
                    status.InstallationStatus = Status.Started;
                    // Clearing InstallationError also removes reboot notes from earlier runs;
                    // IfRebootRequiredFound below adds them back if the registry still signals a
                    // reboot.
                    status.InstallationError = string.Empty;
                    IfRebootRequiredFound(status);
                }
                finally
                {
                    Map?.SetStatus(status, exceptionSource, false);
                }
            }
        }

        public void InstallationWorking(Exception? ex, UpdateStatus? newUpdateStatus = null)
        {
            lock (UpdatesMapExplorer.StatusLocker)
            {
                string? exceptionSource = new StackTrace(false).GetFrame(0)?.GetMethod()?.Name;

                UpdateStatus status = this.Map.GetStatus();
                try
                {
                    if (newUpdateStatus is not null)
                    {
                        status.InstallationError = newUpdateStatus?.InstallationError;
                        status.InstallationProgressDescriptor = newUpdateStatus?.InstallationProgressDescriptor;
                        status.InstallationStatus = newUpdateStatus?.InstallationStatus;
                        // RebootRequired is copied before the reboot check, so the registry check
                        // can still raise it to true but never lowers it to false.
                        status.RebootRequired = newUpdateStatus?.RebootRequired;                        
                    }
                    status.InstallationError += IfExceptionFound(ex);
                    IfRebootRequiredFound(status);
                }
                finally
                {
                    Map?.SetStatus(status, exceptionSource, false);
                }
            }
        }

        /// <summary>
        /// Same steps as InstallationWorking, labelled with this method's name.
        /// </summary>
        public void InstallationDone(Exception? ex, UpdateStatus? newUpdateStatus = null)
        {
            lock (UpdatesMapExplorer.StatusLocker)
            {
                string? exceptionSource = new StackTrace(false).GetFrame(0)?.GetMethod()?.Name;

                UpdateStatus status = this.Map.GetStatus();
                try
                {
                    if (newUpdateStatus is not null)
                    {
                        status.InstallationError = newUpdateStatus?.InstallationError;
                        status.InstallationProgressDescriptor = newUpdateStatus?.InstallationProgressDescriptor;
                        status.InstallationStatus = newUpdateStatus?.InstallationStatus;
                        status.RebootRequired = newUpdateStatus?.RebootRequired;  
                    }
                    status.InstallationError += IfExceptionFound(ex);
                    IfRebootRequiredFound(status);
                }
                finally
                {
                    Map?.SetStatus(status, exceptionSource, false);
                }
            }
        }


        public string MapRefreshingError(Command command)
        {
            lock (UpdatesMapExplorer.StatusLocker)
            {
                string? exceptionSource = new StackTrace(false).GetFrame(0)?.GetMethod()?.Name;
                UpdateStatus status = this.Map.GetStatus();
                try
                {
                    status.Processing = false;
                }
                finally
                {
                    Map?.SetStatus(status, exceptionSource, false);
                }
                // Returns the current SearchError text after the processing flag has been cleared
                // and stored.
                return status.SearchError;
            }
        }

        public string ServiceError(Exception ex, Command command)
        {
            lock (UpdatesMapExplorer.StatusLocker)
            {
                string? exceptionSource = new StackTrace(false).GetFrame(0)?.GetMethod()?.Name;
                UpdateStatus status = this.Map.GetStatus();
                try
                {                    
                    status.InstallationStatus = Status.CompletedError;
                    status.InstallationError = $"Windows Update Service is disabled";
                    status.Processing = false;
                    // No reboot check runs here, so the returned text is exactly the fixed service
                    // message and RebootRequired stays false.
                    status.RebootRequired = false;
                }
                finally
                {
                    Map?.SetStatus(status,exceptionSource,false);
                }
                return status.InstallationError;
            }
        }       

        /// <summary>
        /// Returns empty text for null, so callers can append with += unconditionally. Otherwise
        /// the message, passed through UpdatesErrors().Replace, is wrapped in single spaces to
        /// separate it from neighbouring text.
        /// </summary>
        public static string IfExceptionFound(Exception? ex)
        {
            if (ex is null)
            {
                return string.Empty;
            }
            else
            {
                return " " + new UpdatesErrors().Replace(ex.Message) + " ";
            }
        }

        /// <summary>
        /// Runs two independent checks, each in its own try, so a failure in one (passed to Error)
        /// does not skip the other.
        /// </summary>
        public void IfRebootRequiredFound(UpdateStatus status)
        {
            //Look for registry
            //if the value presents
            try
            {
                // Only the existence of this HKLM key matters, not its values. When it is present,
                // RebootRequired is forced to true and the "Reboot required" note is appended
                // once.
                if (Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\WindowsUpdate\\Auto Update\\RebootRequired") is not null)
                {
                    status.RebootRequired = true;
                    if (!status.InstallationError.Contains(RebootRequired, StringComparison.InvariantCultureIgnoreCase))
                        status.InstallationError += Environment.NewLine + Environment.NewLine + RebootRequired;

                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
            //not to mix with other logic
            try
            {
                // Adds the softer note only when the installation ended in CompletedError, reboot
                // is true or unknown, and neither note is already present; when RebootRequired is
                // false, nothing is added.
                if (status.RebootRequired == true || status.RebootRequired == null)
                    if (status.InstallationStatus == Status.CompletedError)
                        if (!status.InstallationError.Contains(RebootRequired, StringComparison.InvariantCultureIgnoreCase) &&
                            !status.InstallationError.Contains(RebootMayBeRequired, StringComparison.InvariantCultureIgnoreCase))
                            status.InstallationError += Environment.NewLine + Environment.NewLine + RebootMayBeRequired;
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }
    }
}
