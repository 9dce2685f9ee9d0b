/*
 * Drives Windows Update work: it builds its helper objects, runs a background task that refreshes
 * the map of installed and available updates at start and then every eight hours, and runs
 * commands that download and install a comma-separated list of updates. StartUpdate checks the
 * wuauserv service and waits for the shared ActionState to go idle. It then hands the selected
 * updates to Download, whose end callback calls Install, whose own end callback refreshes the map
 * and reports the job end. The paths that finish a job report to StatusRegistrator and the job
 * callbacks and reset ActionState to idle, so the next refresh or command can proceed.
 */
using System;
using System.Collections.Generic;

using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using WUApiLib;
using CYRORIO.Plugin.Commands;
using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Plugins.Models.Policy.UpdatesPolicy;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;

using CYRORIO.Plugins.Extensions.ServicesExp;
using UpdatesExplorer.Models;
using UpdatesExplorer.Policy;
using UpdatesExplorer.Tools;


using Command = CYRORIO.Plugin.Commands.Model.Command;
namespace UpdatesExplorer
{
    public class UpdatesExplorer : CYRORIO.Root.Common
    {
        public PolicyExplorer PolicyExplorer { get; set; }
        public UpdatesMapExplorer Map { get; set; }
        
        public UpdatesRegistrySettings UpdatesRegistrySettings { get; set; }
        
        /// <summary>
        /// Ten seconds by default, and used only as the stop and start wait in UpdateServicesOn;
        /// TryServiceStart waits a fixed 30 seconds instead.
        /// </summary>
        public int UpdateServiceStartStopTimeoutMs { get; set; } = 10000;

        public StatusRegistrator StatusRegistrator { get; set; }
        
        /// <summary>
        /// Shared job state: the refresh path and update commands poll it once a second until it
        /// reads idle before they begin their own work.
        /// </summary>
        public ActionState ActionState { get; set; }
        /// <summary>
        /// With handInitialization true, nothing is built here and the caller must call Init itself
        /// before using any member.
        /// </summary>
        public UpdatesExplorer(Common parent, bool handInitialization = false) : base(parent)
        {
            
            if (!handInitialization)
            {
                Init();
            }
           
            
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this watch starts ticking before
        /// Init. The first timed refresh therefore comes eight hours after construction, and each
        /// later one eight hours after the previous restart.
        /// </summary>
        private Stopwatch _Refreshwatch = Stopwatch.StartNew();
        /// <summary>
        /// When either flag is false, RefreshMap logs that fact and skips that half of the map
        /// refresh.
        /// </summary>
        public bool InstalledRefreshEnable { get; set; } = true;
        public bool AvailableRefreshEnable { get; set; } = true;

        /// <summary>
        /// Set by StartUpdate and read by the Map progress handler, so progress messages are
        /// attributed to the most recent command.
        /// </summary>
        public Command CurrentCommand { get; set; }

       
        public DISMUninstaller Uninstaller { get; set; }
        /// <summary>
        /// The order matters: ActionState first, since every job path uses it; Map before
        /// StatusRegistrator, which takes Map in its constructor; Map before InitHandlers, which
        /// hooks Map.ProgressEvent; and StartThreads last, because its first step is a full
        /// RefreshMap.
        /// </summary>
        public void Init()
        {
            InitActionState();
            InitUninstaller();
            InitUpdatesRegistrySettings();
            InitUpdatesMapExplorer();
            InitStatusRegistrator();
            InitPolicyExplorer();
            InitHandlers();
           StartThreads();

        }

        /// <summary>
        /// This helper and the next four log a constructor failure and leave their property null,
        /// so Init goes on. Later code mostly uses these properties directly; the exception is
        /// Uninstaller, which RefreshMap calls through ?.
        /// </summary>
        public void InitActionState()
        {
            try
            {
                ActionState = new ActionState(this);
            }
            catch (Exception e)
            {
                Error("ActionState create error.. ", e);
            }
        }
        public void InitUninstaller()
        {
            try
            {
                Uninstaller = new DISMUninstaller(this);
            }
            catch (Exception e)
            {
                Error("DISMUninstaller create error.. ", e);
            }
        }
        public void InitUpdatesRegistrySettings()
        {
            try
            {
                UpdatesRegistrySettings = new UpdatesRegistrySettings(this);
            }
            catch (Exception e)
            {
                Error("UpdatesRegistrySettings create error...", e);
            }
        }
        public void InitUpdatesMapExplorer()
        {
            try
            {
                Map = new UpdatesMapExplorer(this);
            }
            catch (Exception e)
            {
                Error("UpdatesMapExplorer create error...", e);
            }
        }
        public void InitStatusRegistrator()
        {
            try
            {
                // JobEndCallback and JobErrorCallback come from the Common base and are handed to
                // the registrator together with the already-built Map.
                StatusRegistrator = new StatusRegistrator(this, Map, JobEndCallback, JobErrorCallback);
            }
            catch (Exception e)
            {
                Error("StatusRegistrator create error...", e);
            }
        }

        /// <summary>
        /// There is no try here, so a failure propagates out of Init and InitHandlers and
        /// StartThreads are not reached.
        /// </summary>
        public void InitPolicyExplorer()
        {
            PolicyExplorer = new PolicyExplorer(this);
        }
        
        public void InitHandlers()
        {
            // Every map progress message is forwarded twice into OnJobProgress, once as each text
            // argument, tagged with whatever command is current at the time.
            this.Map.ProgressEvent = (string message) =>
            {
                this.OnJobProgress(message, message, CurrentCommand);
            };

        }

        public void StartThreads()
        {
            try
            {
                // The catch below covers only launching the task; an exception thrown inside the
                // lambda is not caught by it.
                Task.Run((() =>
                {
                    
                    RefreshMap();
                    
                    while (!CancellationToken.IsCancellationRequested)
                    {
                        
                        // 60 * 60 * 8 * 1000 = 28,800,000 ms, which is eight hours, checked once
                        // per loop pass.
                        if (_Refreshwatch.ElapsedMilliseconds > 60 * 60 * 8 * 1000)
                        {
                            _Refreshwatch.Restart();
                            RefreshMap();
                        }
                        this.Sleep(1000);
                    }
                }));
            }
            catch (Exception e)
            {
                Error("RefreshMap Task launch error...", e);
            }
        }
        
        public UpdateStatus GetStatus()
        {
            return Map.GetStatus();
        }

       

        
        /// <summary>
        /// Refreshes the installed and available halves of the map, reports start and done to
        /// StatusRegistrator, returns ActionState to idle and then forces the external "update"
        /// schedule. It is called by the background loop and at the end of an install.
        /// </summary>
        public void RefreshMap()
        {
           
            // The wait happens only when another refresh holds the state. While a download or
            // install is running (states 10 to 40), the refresh goes ahead at once, which lets the
            // install end callback call RefreshMap without blocking on its own job.
            if (ActionState.IsRefresh)
            {
                this.Information("[WAIT MAP REFRESHING OPERATION]");
                while (!ActionState.IsIdle)
                {
                    if (this.CancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    this.Sleep(1000);
                }
            }

            try
            {
                // The null-conditional call covers the case where InitUninstaller failed and left
                // Uninstaller null.
                Uninstaller?.Update();
            }
            catch (Exception e)
            {
                this.Error("DSIMUninstaller Update call error.. ", e);
            }

            // Each half keeps its own exception, so a failure in the installed refresh does not
            // stop the available refresh, and both outcomes reach MapFullRefreshDone.
            Exception eInstalled = null;
            Exception eAvailable = null;
          
            try
            {
                // Setting the state inside the try means the finally block always resets it to
                // idle, even if MapFullRefreshStart throws.
                ActionState.Refresh();
                StatusRegistrator.MapFullRefreshStart();
                if (InstalledRefreshEnable)
                {
                    try
                    {
                        if (!CancellationToken.IsCancellationRequested)
                        {
                            Map.RefreshInstalled();
                        }
                    }
                    catch (Exception e)
                    {
                        eInstalled = e;
                        Error(e);

                    }
                }
                else
                {
                    Information("InstalledRefreshEnable == false");
                }

                if (AvailableRefreshEnable)
                {
                    try
                    {
                        if (!CancellationToken.IsCancellationRequested)
                        {
                            Map.RefreshAvailable();
                        }
                    }
                    catch (Exception e)
                    {
                        eAvailable = e;
                        Error(e);
                    }
                }
                else
                {
                    Information("AvailableRefreshEnable == false");
                }
            }
            finally
            {
                // Receives null for a half that succeeded, was disabled or was skipped on
                // cancellation.
                this.StatusRegistrator.MapFullRefreshDone(eInstalled, eAvailable);
                ActionState.Idle();
                try
                {
                    // The forced "update" schedule call runs only when an external context exists,
                    // and its failure is logged without affecting the refresh result.
                    if (ExternalContext != null)
                    {
                        Information("[FORCE SCHEDULED CALL]");
                        this.ExternalScheduleTaskManager.Force("update");
                    }
                    else
                    {
                        Information("External context is not found - [FORCE SCHEDULED CALL] breaked ");
                    }
                }
                catch (Exception e)
                {
                    Error(e);
                }
            }
        }


        /// <summary>
        /// Applies the policy's auto-update switch, picks updates from the ordered available list
        /// through PolicyExplorer.Select, and runs them through StartUpdate under the same command.
        /// </summary>
        public void StartUpdateByPolicy(CancellationToken cancellationToken, Command command, UpdatesPolicy policy)
        {
            Information("StartUpdateByPolicy call");
            PolicyExplorer.NewPolicyIncoming(policy, command);
            // WindowsLocalUpdates is a nullable flag: true turns both automatic updates and OS
            // upgrade on, false turns both off, and null leaves the registry as it is.
            if (policy.WindowsLocalUpdates != null)
            {
                if ((bool)policy.WindowsLocalUpdates)
                {
                    Information("Auto Update On");
                    UpdatesRegistrySettings.AutoUpdateEnable();
                    UpdatesRegistrySettings.OSUpgradeEnable();
                }
                else
                {
                    Information("Auto Update Off");
                    UpdatesRegistrySettings.AutoUpdateDisable();
                    UpdatesRegistrySettings.OSUpgradeDisable();
                }
            }
            else
            {
                Information("Auto Update is not changed");
            }
            
            // GetAvailableUpdates orders the list Critical first, then Important, then the rest,
            // and that order is what Select receives.
            var available = GetAvailableUpdates();
            var kbs = PolicyExplorer.Select(available, policy);
            StartUpdate(kbs, cancellationToken , command );
        }
        
        
        /// <summary>
        /// Runs a download and install job for a comma-separated KB list, reporting the result
        /// through OnJobEnd or OnJobError for the given command.
        /// </summary>
        public void StartUpdate(string kbListString, CancellationToken cancellationToken, Command command, CYRORIO.Plugins.Models.Policy.UpdatesPolicy.UpdatesPolicy updatesPolicy = null)
        {
            CurrentCommand = command;
            // The checks short-circuit, so TryServiceStart, which may start the service, runs only
            // when the service exists and is not disabled.
            if (!ServiceIsPresent() || !ServiceIsEnabled() || !TryServiceStart())
            {
                var errorMessage = StatusRegistrator.ServiceError(null, command);
                Information("[*** ON JOB ERROR CALL] ");
                OnJobError(GetStatus(), errorMessage, command);
                ActionState.Idle();
                return;
            }
            
            
            // IsRefresh implies not idle, so this waits whenever the state is non-zero.
            // Cancellation during the wait returns without reporting to the job callbacks and
            // without changing the state.
            if (ActionState.IsRefresh || !ActionState.IsIdle)
            {
                        this.Information("[WAIT MAP REFRESHING OR PREVIOUS OPERATION]");
                        while (!ActionState.IsIdle)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }
                            this.Sleep(1000);
                        }
            }

            try
            {
                Information("Check Map Refresh errors");

                // A failed last search means the available list cannot be relied on, so the job
                // ends with an error before any download starts.
                if (Map.UpdateStatus.SearchStatus == Status.CompletedError )
                {
                    Information("Map Refresh errors found - Download and Install process interupted");
                    var errorMessage = StatusRegistrator.MapRefreshingError(command);
                    Information("[*** ON JOB ERROR CALL] ");
                    OnJobError(GetStatus(), errorMessage, command);
                    ActionState.Idle();
                    return;
                }
            }
            catch (Exception e)
            {
                Error(e);
            }
            

            try
            {
                // The KB list is split on commas, e.g. "KB5001,KB5002" gives ["KB5001", "KB5002"],
                // and combined with the current map status. A null list throws here and takes the
                // rethrow path below.
                StatusRegistrator.DownloadAndInstallCall(UpdateStatus.Create(kbListString.Split(','), Map.UpdateStatus));
                // Start sets state 40. Download only raises values below 10 and Install only
                // values below 20, so the state stays 40 for the rest of the job until an Idle
                // call.
                ActionState.Start();
            }
            catch (Exception e)
            {
                var errorMessage = StatusRegistrator.DownloadAndInstallCallDone(e, command);
                Information("[*** ON JOB ERROR CALL]");
                OnJobError(GetStatus(), errorMessage, command);
                ActionState.Idle();
                // Unlike the later failure paths, this one reports the error and resets the state,
                // then still throws to the caller.
                throw new CYRORIO.Plugin.Commands.UpdatesListErrorException(kbListString, e);
            }
            
            try
            {
                Information("Prepare update list....Started");
                // Having nothing available ends the job as a normal end with a message, not as an
                // error.
                if (Map.UpdateCollectionAvailable == null || Map.UpdateCollectionAvailable.Count == 0)
                {
                    StatusRegistrator.AlreadyInstalled(null, command, "No relevant updates found");
                    Information("[*** ON JOB END CALL] ");
                    OnJobEnd(GetStatus(), "No relevant updates found", command);
                    ActionState.Idle();
                    return;
                }
                
                // Only a null result is treated as "nothing selected" here; a non-null collection
                // goes on to Download.
                var selectedUpdates = new UpdatesSelector(this).PrepareUpdatesList(kbListString, Map.UpdateCollectionAvailable);
                Information("Prepare update list....Done");
                
                
                if (selectedUpdates == null)
                {
                    Information("Prepare update list is empty");
                    StatusRegistrator.AlreadyInstalled(null, command, "No relevant updates found");
                    Information("[*** ON JOB END CALL] ");
                    OnJobEnd(GetStatus(), "No relevant updates found", command);
                    ActionState.Idle();
                    return;
                }

                foreach (IUpdate2 update in selectedUpdates)
                {
                    try
                    {
                        var kb = string.Empty;
                        // The first KB article ID is logged when present; otherwise the update's
                        // UpdateID is logged as its identifier.
                        if (update.KBArticleIDs != null && update.KBArticleIDs.Count > 0) 
                        {
                            kb = update.KBArticleIDs[0];
                        }
                        else
                        {
                            kb = update.Identity.UpdateID;
                        }
                        Information("Start Download and Install Update KB/ID: " + kb + " " + update.Title, true);
                    }
                    catch (Exception e)
                    {
                        Error(e);
                    }
                }
                

                Download(selectedUpdates, cancellationToken, command , updatesPolicy);
            }
            catch (Exception e)
            {

                var errorMessage = StatusRegistrator.DownloadAndInstallCallDone(e, command);
                Information("[*** ON JOB ERROR CALL]");
                OnJobError(GetStatus(), errorMessage, command);
                ActionState.Idle();
                
                Error(e);
            }
           
        }

        /// <summary>
        /// Downloads what still needs downloading, then continues into Install, either directly
        /// when nothing needs downloading or from the downloader's end callback.
        /// </summary>
        void Download(UpdateCollection selectedUpdates, CancellationToken cancellationToken, Command command , CYRORIO.Plugins.Models.Policy.UpdatesPolicy.UpdatesPolicy updatesPolicy = null)
        {
            try
            {
                ActionState.Download();
                StatusRegistrator.DownloadStart();
                // Both callbacks are assigned before StartDownload so they are in place when the
                // downloader reports progress or completion.
                UpdatesDownloader.NewResultCallback = (UpdateStatus updateStatus) =>
                {
                    this.StatusRegistrator.DownloadWorking(null, updateStatus);
                };
                UpdatesDownloader.JobEndCallback = (UpdateStatus updateStatus) =>
                {
                    this.StatusRegistrator.DownloadDone(null, updateStatus);
                    // This path passes null as the policy, while the no-download branch below
                    // passes the caller's updatesPolicy.
                    Install(selectedUpdates, cancellationToken, command , null);
                };

                // Only updates still needing a download are passed on; with none, the
                // already-downloaded set goes straight to Install.
                var forDownLoading = new UpdatesSelector(this).UpdatesForDownLoading(selectedUpdates);
                if (forDownLoading.Count > 0)
                {
                    
                    UpdatesDownloader.StartDownload(forDownLoading);    
                }
                else
                {
                    Install(selectedUpdates, cancellationToken, command , updatesPolicy);
                }
               
            }
            catch (Exception e)
            {
                var errorMessage = StatusRegistrator.DownloadAndInstallCallDone(e, command);
                Information("[*** ON JOB ERROR CALL]");
                OnJobError(GetStatus(), errorMessage, command);
                ActionState.Idle();
                
                Error(e);
            }
        }

        /// <summary>
        /// Accepts the EULAs, sets up the installer callbacks and starts installation of the
        /// updates that still need it; the job end is reported from the installer's end callback or
        /// from the branches below.
        /// </summary>
        void Install(UpdateCollection selectedUpdates, CancellationToken cancellationToken, Command command , CYRORIO.Plugins.Models.Policy.UpdatesPolicy.UpdatesPolicy updatesPolicy = null)
        {
            try
            {
                ActionState.Install();
                StatusRegistrator.InstallationStart();
                foreach (IUpdate2 update in selectedUpdates)
                {
                    // Each selected update gets its EULA accepted before the installer is started.
                    if (!update.EulaAccepted)
                    {
                        update.AcceptEula();
                    }
                }
                
                UpdatesInstaller.NewResultCallback = (UpdateStatus updateStatus) =>
                {
                    this.StatusRegistrator.InstallationWorking(null, updateStatus);
                };
                // After an install the map is refreshed so the reported status shows the new
                // state. RefreshMap itself resets ActionState to idle, and the finally block does
                // so again.
                UpdatesInstaller.JobEndCallback = (UpdateStatus updateStatus) =>
                {
                    try
                    {
                        
                        RefreshMap();
                        StatusRegistrator.InstallationDone(null, updateStatus);
                    }
                    finally
                    {
                        // In the finally block, the job end is reported and the state reset even
                        // if the refresh or InstallationDone throws.
                        var endMessage = StatusRegistrator.DownloadAndInstallCallDone(null, command);
                        Information("[*** ON JOB END CALL] ");
                        command.MeaningfulResponse = true;
                        OnJobEnd(GetStatus(), endMessage, command);
                        ActionState.Idle();
                        // The reboot check comes after the job end is reported and the state is
                        // idle, so PolicyExplorer.RebootRequired runs outside the job.
                        if (StatusRegistrator.Map.GetStatus().RebootRequired.Value)
                        {
                            PolicyExplorer.RebootRequired(cancellationToken, command);
                        }
                    }
                   
                };
                
                var forInstallation = new UpdatesSelector(this).UpdatesForInstallation(selectedUpdates);
                if (forInstallation != null && forInstallation.Count > 0)
                {
                    UpdatesInstaller.StartInstallation(forInstallation);
                }
                else
                {
                    // With nothing left to install, the map is still refreshed so the status
                    // reflects updates that were already installed.
                    RefreshMap();
                    StatusRegistrator.AlreadyInstalled(null, command, "No relevant updates found");
                    Information("[*** ON JOB END CALL] ");
                    OnJobEnd(GetStatus(), "No relevant updates found", command);
                    ActionState.Idle();
                }
            }
            catch (Exception e)
            {
                // A failure here is reported through AlreadyInstalled with the exception and ends
                // the job through OnJobEnd with the exception message, not through OnJobError.
                StatusRegistrator.AlreadyInstalled(e, command, "No relevant updates found");
                Information("[*** ON JOB ERROR CALL] ");
                OnJobEnd(GetStatus(), e.Message, command);
                ActionState.Idle();
            }
        }

        public void StartUnInstall(string idList, CancellationToken cancellationToken)
        {
           
        }


        /// <summary>
        /// Returns the map's available updates, each marked uninstallable or not, reordered by
        /// severity. On an exception it returns whatever was collected so far, possibly an empty
        /// array.
        /// </summary>
        public UpdateInfo[] GetAvailableUpdates()
        {
            Information("Get Available updates call..");
            List<UpdateInfo> resultUpdates = new List<UpdateInfo>();
            try
            {
                var availableUpdates = Map.GetAvailable();

                foreach (var update in availableUpdates)
                {
                    // IsUninstallable is a string, so it holds bool.ToString() output: "True" or
                    // "False".
                    if (Uninstaller.CanUninstalled(update.KB))
                    {
                        update.IsUninstallable = true.ToString();
                    }
                    else
                    {
                        update.IsUninstallable = false.ToString();
                    }
                }
                
               
                    // Example: severities A "Moderate", B "Critical", C "Important", D null give
                    // the order B, C, A, D. Matching is a case-insensitive substring test, and a
                    // null or empty severity never matches.
                    foreach (var update in availableUpdates)
                    {
                        if (!string.IsNullOrEmpty(update.Severity) && update.Severity.Contains("Critical", StringComparison.InvariantCultureIgnoreCase))
                        {
                            resultUpdates.Add(update);
                        
                        }
                    }
                    
                    foreach (var update in availableUpdates)
                    {
                        if (!string.IsNullOrEmpty(update.Severity) && update.Severity.Contains("Important", StringComparison.InvariantCultureIgnoreCase))
                        {
                            resultUpdates.Add(update);
                        
                        }
                    }

                    foreach (var update in availableUpdates)
                    {
                        // The third pass appends every update not already taken by the first two,
                        // keeping the map's order among them.
                        if (!resultUpdates.Contains(update))
                        {
                            resultUpdates.Add(update);
                        }
                    }
                    
                    
                
            }
            catch (Exception e)
            {
                Error(e);
            }
            Information(LogUpdateList( "Available updates:", resultUpdates.ToArray()));
            return resultUpdates.ToArray();
        }

        /// <summary>
        /// Produces a blank line, the title and another blank line, then one indented line per
        /// update with Categories serialized as JSON, then a final blank line.
        /// </summary>
        public static string LogUpdateList(string title, UpdateInfo[] updates)
        {
            StringBuilder log = new StringBuilder();
            log.AppendLine().AppendLine(title).AppendLine();
            foreach (var update in updates)
            {
                log.AppendLine($"        {update.KB} {update.LastDeploymentChangeTimeUTC} Severity: {update.Severity} Categories: {JsonSerializer.Serialize(update.Categories)} Size: {update.Size}");
            }
            log.AppendLine();
            return log.ToString();
        }
        
        /// <summary>
        /// Marks each installed update with IsInstalled "True" and returns them as an array; on an
        /// exception it logs and returns an empty array.
        /// </summary>
        public UpdateInfo[] GetInstalledUpdates()
        {
            Information("Get Installed updates call..");
            try
            {
                var updates = Map.GetInstalled();
                foreach (var update in updates)
                {
                    update.IsInstalled = true.ToString();
                }
                Information(LogUpdateList("Installed updates:", updates.ToArray()));
                if (updates != null)
                {
                    return updates.ToArray();
                }
                
            }
            catch (Exception e)
            {
                Error(e);
            }
            return new UpdateInfo[0];
        }

        /// <summary>
        /// Restarts wuauserv, stopping it first if it is not already stopped and waiting up to the
        /// configured timeout for each step. It then enables the automatic updates service if
        /// WUApiLib reports it disabled. The two steps are in separate try blocks, so a service
        /// failure does not block the enable step.
        /// </summary>
        public void UpdateServicesOn()
        {
            try
            {
                // The service name is compared in lower case, so a differently cased name still
                // matches.
                foreach (var service in ServiceController.GetServices().Where(x => x.ServiceName.ToLower() == "wuauserv"))
                {
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        // WaitForStatus throws System.ServiceProcess.TimeoutException when the
                        // timeout passes, which skips the start below and is logged by the catch.
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(this.UpdateServiceStartStopTimeoutMs));
                    }
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(this.UpdateServiceStartStopTimeoutMs));

                }
            }
            catch (Exception e)
            {
                Error(e);
            }

            try
            {
                var autoUpdate = new AutomaticUpdatesClass();
                if (!autoUpdate.ServiceEnabled)
                {
                    autoUpdate.EnableService();
                    
                }
            }
            catch (Exception e)
            {
                Error(e);
            }
            
        }

        /// <summary>
        /// Returns true only when a wuauserv service is running and WUApiLib also reports the
        /// automatic updates service enabled.
        /// </summary>
        public bool IsUpdateServiceRunning()
        {
            foreach (var service in ServiceController.GetServices().Where(x => x.ServiceName.ToLower() == "wuauserv"))
            {
                if (service.Status == ServiceControllerStatus.Running)
                {
                    var autoUpdate = new AutomaticUpdatesClass();
                    if (autoUpdate.ServiceEnabled)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if wuauserv is found and already running, or starts within 30 seconds. A
        /// missing service, a failed start or an exception gives false, and the exception is
        /// logged.
        /// </summary>
        public bool TryServiceStart()
        {
            var forUpdates = new ServicesHelper();
            var find = forUpdates.FindServiceByName("wuauserv");
            if (find)
            {
                var running = forUpdates.IsRunning();
                if (running == true)
                {
                    return true;
                }
                else
                {
                    try
                    {
                        forUpdates.CurrentService.Start();
                        // new TimeSpan(0, 0, 0, 30) is 0 days, 0 hours, 0 minutes and 30 seconds.
                        forUpdates.CurrentService.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 0, 30));
                        running = forUpdates.IsRunning();
                        if (running == true)
                        {
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        Error(e);
                    }
                }
            }

            return false;
        }
        public bool ServiceIsPresent()
        {
            var forUpdates = new ServicesHelper();
            var find = forUpdates.FindServiceByName("wuauserv");
            if (find)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Any start type other than Disabled, such as Manual or Automatic, counts as enabled; a
        /// missing service gives false.
        /// </summary>
        public bool ServiceIsEnabled()
        {
            var forUpdates = new ServicesHelper();
            var find = forUpdates.FindServiceByName("wuauserv");
            if (find)
            {
                var service = forUpdates.CurrentService;
                if (service != null && service.StartType != ServiceStartMode.Disabled)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }
    }
}
