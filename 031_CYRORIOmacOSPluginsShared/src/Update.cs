/*
 * Provides the update command handlers for macOS: it lists installed and available software
 * updates and installs them with the softwareupdate tool. Refresh asks UpdatesReader for both
 * lists and saves them as indented JSON to two files under CommonPaths. Load reads those files
 * back into the Installed and Available arrays, and GetCurrentUpdates reloads and concatenates
 * them. Install commands update the shared UpdateStatus and report it through OnNewResult,
 * OnJobEnd and OnJobError. Initialization must run before the handlers, because it creates the
 * UpdatesReader that GetAvailableUpdates uses.
 */
using Cyrorio.macOS.SystemProfiler;
using System;
using System.Collections.Generic;
using System.IO;

using System.Linq;
using System.Threading.Tasks;
using System.Text;
using System.Text.Json;

using Root = CYRORIO.Root;
using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Plugin.Commands;
using CYRORIO.DataProvider;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.macOS.Common;
using CYRORIO.Plugins.Extensions.ScriptLauncher;
using static CYRORIO.Plugins.Extensions.UpdatesExplorer.UpdatesExplorer;

namespace CYRORIO.macOS.Plugins.Shared
{
    using Stat = CYRORIO.Stat.Models;

    public class Update : CYRORIO.DataProvider.DataProvider
    {
        private object _UpdateStatusLocker = new object();
        private CYRORIO.Plugins.Extensions.UpdatesExplorer.UpdatesExplorer.UpdateStatus _UpdateStatus = new();
        /// <summary>
        /// The lock guards only the swap of the reference. The install methods change Processing
        /// and InstallationError on the returned object without holding it.
        /// </summary>
        public UpdateStatus UpdateStatus
        {
            get { lock(_UpdateStatusLocker) { return _UpdateStatus; } }
            set { lock( _UpdateStatusLocker) { _UpdateStatus = value; } }
        }

        public UpdatesReader UpdatesReader { get; set; }

        /// <summary>
        /// Load replaces these arrays only when the matching file loads, so a missing or unreadable
        /// file keeps the previous contents.
        /// </summary>
        public Stat.Entities.UpdateInfo[] Available { get; set; } = new Stat.Entities.UpdateInfo[0];
        public Stat.Entities.UpdateInfo[] Installed { get; set; } = new Stat.Entities.UpdateInfo[0];

        /// <summary>
        /// Set for the whole of Refresh, so a call that arrives during a refresh returns at once
        /// instead of querying the system a second time.
        /// </summary>
        public bool RefreshLock { get; private set; } = false;

        private object _IOLocker = new object();
        public Update(Root.Common common, bool localProvider = false) : base(common, localProvider)
        {
            // Marks only GetUpdateStatus commands as local launches; every other command keeps its
            // own launch type.
            CustomCommandClassificator = (CYRORIO.Plugin.Commands.Model.Command command) =>

            {
                if (command.Id == UpdateCommandID.GetUpdateStatus)
                {
                    command.LaunchType = CYRORIO.Plugin.Commands.Model.LaunchType.Local;
                }
            };
        }
        public override void Initialization()
        {
            // Permission checking stays on for this provider, and the reader is created before the
            // cached lists are loaded.
            PermissionsCheckingOff = false;
            UpdatesReader = new UpdatesReader(this);
            Load();
        }
        public override void Terminate()
        {

        }
        public override void RegisterHandlers()
        {
            // With no cached data, the refresh runs synchronously so the first caller gets real
            // results. Otherwise the cached array is returned at once and a background refresh
            // updates the files, so the answer can be one refresh out of date.
            RegisterHandler("ScheduledCall", (Command command, Response response) =>
            {
                var array = GetCurrentUpdates();

                if (array.Length == 0)
                {
                    Refresh();
                    return GetCurrentUpdates();
                }
                Task.Run(() =>
                {
                    Refresh();
                });
                return array;

            });

            RegisterHandler(UpdateCommandID.GetInfo, (Command command, Response response) =>
             {
                 return GetCurrentUpdates();
             });

            RegisterHandler(UpdateCommandID.GetInstalled, (Command command, Response response) =>
             {
                 // Called only to reload Installed from disk; the list is sent through OnJobEnd
                 // instead of as the handler's return value.
                 GetCurrentUpdates();
                 OnJobEnd(Installed, Installed, command);
                 return response;
             });
            RegisterHandler(UpdateCommandID.GetAvailable, (Command command, Response response) =>
            {
                GetCurrentUpdates();
                OnJobEnd(Available, Available, command);
                return response;
            });
            RegisterHandler(UpdateCommandID.DownloadAndInstallAll, (Command command, Response response) =>
            {
                DownloadAndInstallAll(command);
                return response;
            });

            RegisterHandler(UpdateCommandID.DownloadAndInstall, (Command command, Response response) =>
             {
                 // KB holds a comma-separated list of update titles that is passed on to
                 // softwareupdate.
                 var kbs = command.Find("KB");
                 DownloadAndInstall(kbs.Value, command);
                 return response;
             });
            RegisterHandler(UpdateCommandID.GetUpdateStatus, (Command command, Response response) =>
             {
                 OnJobEnd(UpdateStatus, null, command);
                 return response;
             });
        }
        /// <summary>
        /// Rereads both files on every call. With 3 installed and 2 available entries it returns 5
        /// items, installed ones first.
        /// </summary>
        public Stat.Entities.UpdateInfo[] GetCurrentUpdates()
        {
            Load();
            List<Stat.Entities.UpdateInfo> result = new List<Stat.Entities.UpdateInfo>();
            result.AddRange(Installed);
            result.AddRange(Available);
            return result.ToArray();
        }
        private void Load()
        {
            List<Stat.Entities.UpdateInfo> available;
            if (Load(CommonPaths.UpdatesAvailableFile, out available))
            {
                Available = available.ToArray();
            }
            List<Stat.Entities.UpdateInfo> installed;

            if (Load(CommonPaths.UpdatesInstalledFile, out installed))
            {
                Installed = installed.ToArray();
            }
        }
        /// <summary>
        /// Installed updates are queried before available ones. If the first step throws, the
        /// second is skipped, the error is logged and finally still clears the lock.
        /// </summary>
        public void Refresh()
        {
            if(RefreshLock)
            {
                return;
            }
            Information($"[REFRESH] Start...");
            try
            {
                RefreshLock = true;
                GetInstalledUpdates();
                GetAvailableUpdates();
                Information($"[REFRESH] ...Done");

            }
            catch (Exception e)
            {
                Error(e);
            }
            finally
            {
                RefreshLock = false;
            }

        }
        public void GetAvailableUpdates()
        {

            
            List<Stat.Entities.UpdateInfo> updates = new List<Stat.Entities.UpdateInfo>();

            foreach (var update in UpdatesReader.GetAvailable())
            {
                Stat.Entities.UpdateInfo info = new Stat.Entities.UpdateInfo();

                info.Title = update.Name;
                info.IsInstalled = "False";
                // Entries with a null or whitespace-only name are dropped. The file is saved even
                // when the list is empty, so an empty result clears the cached available updates.
                if (!string.IsNullOrEmpty(update.Name?.Trim())) updates.Add(info);
            }

            Information($"[REFRESH][AVAILABLE]{Root.Common.NL} GetAvailableUpdates result: {Root.Common.NL} {Serialize(updates)} {Root.Common.NL}");
            Save(CommonPaths.UpdatesAvailableFile, updates);

        }
        public void GetInstalledUpdates()
        {
            List<Stat.Entities.UpdateInfo> updates = new List<Stat.Entities.UpdateInfo>();

            UpdatesReader re = new UpdatesReader(this);

            foreach (var update in re.GetInstalled())
            {
                Stat.Entities.UpdateInfo info = new Stat.Entities.UpdateInfo();

                info.Title = update.Name;
                info.IsInstalled = "True";
                // Month 3, day 5 becomes 3/05/yyyy, with the slash replaced by the current
                // culture's date separator.
                info.InstalledOn = update.InstalledOn.ToString("M/dd/yyyy");
                info.LastDeploymentChangeTimeUTC = update.InstalledOn;
                if (!string.IsNullOrEmpty(info.Title) && !string.IsNullOrEmpty(info.Title.Trim()))
                    updates.Add(info);
            }

            Information($"[REFRESH][INSTALLED]{Root.Common.NL} GetInstalledUpdates result: {Root.Common.NL} {Serialize(updates)} {Root.Common.NL}");
            // Unlike the available list, an empty result is not saved, so the previous installed
            // file stays in place.
            if (updates.Count > 0) Save(CommonPaths.UpdatesInstalledFile, updates);
        }

        /// <summary>
        /// Installs every available update by running softwareupdate -i -a through ProcessExecutor.
        /// A failure inside the inner try is logged and still ends with OnJobEnd; only an exception
        /// outside it reports OnJobError. Processing is cleared on both paths.
        /// </summary>
        public void DownloadAndInstallAll(CYRORIO.Plugin.Commands.Model.Command command)
        {
            try
            {
                UpdateStatus.Processing = true;


                Information("Download and Install updates start all");
                try
                {
                    ProcessExecutor executor = new ProcessExecutor(this);
                    executor.Start("softwareupdate", "-i -a ");
                    
                }
                catch (Exception ex)
                {
                    Error("Download updates error for all", ex);
                }
                UpdateStatus.Processing = false;
                OnJobEnd(UpdateStatus, null, command);
            }
            catch (Exception e)
            {
                UpdateStatus.Processing = false;
                Error(e);
                OnJobError(UpdateStatus, null, command);
            }

        }

        /// <summary>
        /// Installs the named updates by building a bash script that calls softwareupdate with
        /// restart, license-agreement and force flags, then running it through ScriptLauncher.
        /// Progress is pushed twice through OnNewResult before the run. Afterwards Refresh updates
        /// the cached lists, and the job ends as a success only when the launcher's stdErr is
        /// empty.
        /// </summary>
        public void DownloadAndInstall(string updatesString, CYRORIO.Plugin.Commands.Model.Command command)
        {
            try
            {
                Information($"[{command.UnitedID}][DOWNLOAD AND INSTALL] Start...");

                    UpdateStatus.Processing = true;
                    UpdateStatus.InstallationError = "Pending...";

                OnNewResult(UpdateStatus, null, command);


                string[] kbs = updatesString.Split(',');
                StringBuilder script = new StringBuilder();

                script.AppendLine("#!/bin/bash")
                    .Append("softwareupdate --install");
                foreach (var kb in kbs)
                {
                    // Each title is wrapped in single quotes and any embedded quote becomes '\''
                    // so that it stays one argument; for example, It's Ready becomes 'It'\''s
                    // Ready'.
                    script.Append($" '{kb.Trim().Replace("'", "'\\''")}'");
                }

                script.Append(" --restart --agree-to-license --force");

                Information($"[{command.UnitedID}][DOWNLOAD AND INSTALL]{Root.Common.NL}[SCRIPT]{Root.Common.NL}{script.ToString()}{Root.Common.NL}");
                ScriptLauncher launcher = new ScriptLauncher(this);

                // Errors reported by the launcher clear Processing and are forwarded unchanged as
                // a job error.
                launcher.JobErrorCallback =
                    (object @object, object rawData, Command @do) =>
                    {
                        UpdateStatus.Processing = false;
                        OnJobError(@object, rawData, @do);
                    };
                UpdateStatus.InstallationError = "Start update process. Updates: " + updatesString;

                OnNewResult(UpdateStatus, null, command);
      
                launcher.Run(script.ToString(),command);
                string stdErr = launcher.stdErr;

                // Refreshing before reporting lets the installed and available files reflect the
                // install by the time the result is sent.
                Refresh();
                if (string.IsNullOrEmpty(stdErr))
                {
                    UpdateStatus.InstallationError = "All updates was successfully installed";
                    OnJobEnd(UpdateStatus, null, command);
                }
                else
                {
                    UpdateStatus.InstallationError = "Error: " + stdErr;
                    OnJobError(UpdateStatus, null, command);
                }
            }
            catch (Exception e)
            {
                Error(e);
                UpdateStatus.InstallationError = "Error: " + e.Message;
                OnJobError(UpdateStatus, null, command);
            }
            // Reached after both the success and the error paths, so Processing ends up false
            // either way.
            UpdateStatus.Processing = false;
            Information($"[{command.UnitedID}][DOWNLOAD AND INSTALL] ...Done");
        }

        /// <summary>
        /// Overwrites the file with indented JSON under _IOLocker, the same lock that Load takes,
        /// so Load on this instance never reads a file that this instance's Save has only half
        /// written. A failure is logged and returns false.
        /// </summary>
        public bool Save(string path, object data)
        {
            lock(_IOLocker)
            {
                try
                {
                    System.IO.File.WriteAllText(path, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
                    return true;
                }
                catch (Exception e)
                {
                    Error(e);
                }
                return false;
            }
            
        }
        /// <summary>
        /// Returns true only when the file exists and parses. Otherwise data is a new empty list
        /// and the result is false, which tells the caller to keep its previous array.
        /// </summary>
        public bool Load(string path, out List<Stat.Entities.UpdateInfo> data)
        {
            lock (_IOLocker)
            {
                try
                {
                    if (File.Exists(path))
                    {
                        data = JsonSerializer.Deserialize<List<Stat.Entities.UpdateInfo>>(File.ReadAllText(path));
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Error(e);
                }
                data = new List<Stat.Entities.UpdateInfo>();
                return false;
            }
        }

        

    }

}
