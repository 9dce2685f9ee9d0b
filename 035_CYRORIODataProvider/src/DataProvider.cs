/*
 * Receives commands from the host, checks them and hands them to the command launcher. A non-local
 * provider builds its permission checker and launcher, registers its handlers and then initializes
 * on a pool thread; a local one initializes at once on the caller's thread. Each host call stores
 * the host context and cancellation token, rejects the call until initialization is done, and
 * extracts the command. It then checks the command's registration and permissions, picks its
 * launch type and dispatches it. Any failure on that path is logged and rethrown as a
 * ProblemException.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.Root;
using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Plugin.Commands;

namespace CYRORIO.DataProvider
{
    public abstract class DataProvider: Common
    {        
        public Action Restart { get; set; }

        /// <summary>
        /// Static, so turning it on skips permission checks for every provider in the process.
        /// </summary>
        public static Boolean PermissionsCheckingOff { get; set; }
        
        public Boolean IsLocalProvider { get; set; }
        public bool IsInitializationCompleted { get; set; } = false;
        /// <summary>
        /// Called last by CommandClassificator, so it can override any launch type chosen before
        /// it.
        /// </summary>
        public Action<Command> CustomCommandClassificator {  get; set; }

        public abstract void RegisterHandlers();
        public CommandLauncher CommandLauncher { get; set; }
        public PermissionsChecker PermissionsChecker { get; set; }
        //-----------------------------------------------------------------------------------
        private object _CheckLocker_1 = new object();
        /// <summary>
        /// Each of the two locks guards one check stage in Run: the first guards the initialization
        /// and context checks, and this one guards registration, permissions, classification and
        /// logging.
        /// </summary>
        private object _CheckLocker_2 = new object();

        public DataProvider(CYRORIO.Root.Common root, Boolean localProvider) : base(root) 
        {
            this.IsLocalProvider = localProvider;

            if (!this.IsLocalProvider)
            {
                // Sets the culture of the thread running the constructor, so formatting there
                // follows en-US conventions.
                CultureInfo.CurrentCulture = new CultureInfo("en-US");

                this.PermissionsChecker = new PermissionsChecker(this);

                // Created before RegisterHandlers, because RegisterHandler forwards to the
                // launcher; a local provider gets neither a launcher nor a permission checker.
                this.CommandLauncher = new CommandLauncher(this);
                this.RegisterHandlers();
            }
            
            if (!this.IsLocalProvider)
                this.PluginStart();
            else
                this.ProviderStart();
        }
        //-----------------------------------------------------------------------------------
        void PluginStart()
        {
            
            this.Information(
$"{NL}-------------------------------------------------------------------------------{NL}[PLUGIN][START]{NL}-------------------------------------------------------------------------------{NL}"
            );
            
            Task.Run(() =>
            {
                try
                {
                    this.Initialization();
                    this.IsInitializationCompleted = true;
                    
                    // Tells the host that the plugin is ready; the catch below reports a failed
                    // start through the same call with false.
                    this.ExternalContext?.SetIsLoaded(true);

                    this.Information("[PLUGIN][START] Initialization completed " + NL + NL);
                }
                catch (System.Exception e)
                {
                    this.IsInitializationCompleted = false;
                    
                    try
                    {
                        this.ExternalContext?.SetIsLoaded(false);
                    }
                    catch (System.Exception e_1)
                    {
                        this.Error("[PLUGIN][START] Initialization error. SetIsLoaded(false) exception", e_1);
                    }

                    this.Error("[PLUGIN][START] Initialization error. Plugin is not ready for use", e);
                }
            });
        }
        //-----------------------------------------------------------------------------------
        void ProviderStart()
        {
            this.Information("[PROVAIDER][START]");

            try
            {
                // Runs on the caller's thread. A failure is logged and swallowed, so the
                // constructor still returns, with IsInitializationCompleted left false.
                this.Initialization();
                this.IsInitializationCompleted = true;
                
                this.Information("[PROVAIDER][START] Initialization completed");
            }
            catch (System.Exception e)
            {
                this.IsInitializationCompleted = false;
                this.Error("[PROVAIDER][START] Initialization error. Provider is not ready for use", e);
            }

        }

        public abstract void Initialization();
        public abstract void Terminate();

        //-----------------------------------------------------------------------------------
        public Boolean MakeSynchronousExceptGroup { get; set; }
        
        /// <summary>
        /// The rules apply in order, and each later rule overrides the ones before it. An empty
        /// AsyncID gives Sync, otherwise Async; MakeSynchronousExceptGroup forces Sync; a group
        /// task command forces Async; the custom classifier has the last word. For example, a group
        /// command with an empty AsyncID and MakeSynchronousExceptGroup on ends up Async.
        /// </summary>
        void CommandClassificator(Command command)
        {
            if (String.IsNullOrEmpty(command.AsyncID))
                command.LaunchType = LaunchType.Sync;
            else
                command.LaunchType = LaunchType.Async;
            
            if (this.MakeSynchronousExceptGroup)
                command.LaunchType = LaunchType.Sync;

            if (command.PrivateData != null && command.PrivateData.GroupTaskCommand)
                command.LaunchType = LaunchType.Async;

            if (this.CustomCommandClassificator != null)
                this.CustomCommandClassificator(command);
        }

        //-----------------------------------------------------------------------------------
        public PluginTaskResult ProcessingPolicy(
            PluginTaskCommon task,
            CancellationToken cancellationToken,
            string[] incomingStrings,
            PluginTaskContextWrapper externalContext
        )
        {

            // ProcessingPolicy and Processing differ only in their log tag; both go through Run.
            this.Information($"[PROCESSING][POLICY] TaskGuid == {task.GetTaskGuid()}");

            return this.Run(task, cancellationToken, incomingStrings, externalContext);
        }
        //-----------------------------------------------------------------------------------
        public PluginTaskResult Processing(
            PluginTaskCommon task,
            CancellationToken cancellationToken,
            string[] incomingStrings,
            PluginTaskContextWrapper externalContext
        )
        {
            this.Information($"[PROCESSING] TaskGuid == {task.GetTaskGuid()}");
            
            return this.Run(task, cancellationToken, incomingStrings, externalContext);
        }

        //-----------------------------------------------------------------------------------
        PluginTaskResult Run(
            PluginTaskCommon task,
            CancellationToken cancellationToken,
            string[] incomingStrings,
            PluginTaskContextWrapper externalContext
        )
        {
            this.GCLaunch();

            // Each call replaces the context and token kept from the previous call, and the
            // provider still holds them after the call returns.
            this.ExternalContext = externalContext;
            this.CancellationToken = cancellationToken;

            var pluginTaskResult = new PluginTaskResult(new object[0]);
            try
            {
                //-----------------------------------------------------------------
                lock (_CheckLocker_1)
                {
                    // Throws until initialization has completed, which for a plugin happens on a
                    // pool thread after construction.
                    this.CheckInitialization();
                    this.CheckExternalContext(externalContext);
                }
                //-----------------------------------------------------------------
                Command.Extract(
                    task.GetScheduleMode(),
                    incomingStrings,
                    out string parameters,//log only
                    out string permissions,
                    out CYRORIO.Plugin.Commands.Model.Command command
                );
                // Attaches the host context, task id and token to the command, so handlers and job
                // callbacks can reach the task later.
                command.ExternalContext = externalContext;
                command.TaskID = task.GetTaskGuid();
                command.CancellationToken = cancellationToken;

                //-----------------------------------------------------------------
                lock (_CheckLocker_2)
                {
                    // Rejects unknown Ids before the permission check parses the private data.
                    this.CheckCommandRegistration(command);
                    this.CheckPermissions(command, permissions);

                    // Classification follows the permission check, which can fill in the
                    // PrivateData that the group task rule reads.
                    this.CommandClassificator(command);

                    this.LogCommandParameters(command, parameters, permissions);
                }
                //-----------------------------------------------------------------
                pluginTaskResult = this.CommandLauncher.Run(task, command);

                // For Async commands this logs the returned AsyncID text, not the job's outcome.
                this.LogSyncResult(pluginTaskResult, command);
            }
            catch (System.Exception e)
            {
                Error(e);
                // Always throws, so the return below is reached only on success.
                new ExceptionHandlers(this).ThrowProblemException(e);
            }

            return pluginTaskResult;
        }
        //-----------------------------------------------------------------------------------
        public void RegisterHandler(String commandId, CommandHandler handler)
        {
            this.CommandLauncher.RegisterHandler(commandId, handler);
        }
        //-----------------------------------------------------------------------------------
        public void Unload()
        {
            Information("-------------------------------------------------------------------------------");
            Information("Unload call");
            Information("-------------------------------------------------------------------------------");

            try
            {
                // If Terminate throws, the callback resets after it are skipped and the callbacks
                // stay installed.
                this.Terminate();

                this.NewResultCallback = null;
                this.JobEndCallback = null;
            }
            catch (System.Exception e)
            {
                this.Error(e);
            }

            Information("Unload call...DONE");
        }
        private void CheckInitialization()
        {
            if (!IsInitializationCompleted)
            {
                throw new InitializationNotCompletedException("");
            }
        }
        private void CheckCommandRegistration(CYRORIO.Plugin.Commands.Model.Command command)
        {
            if (!CommandLauncher.CommandHandlers.ContainsKey(command.Id))
                throw new CommandIDNotRegisteredException(command.Id ?? "");
        }
        private void CheckExternalContext(PluginTaskContextWrapper externalContext)
        {
            // A null context is accepted only in test mode without an agent.
            if (!Common.TestModeWithoutAgent && externalContext == null)
                throw new Exception(this.SourceName + " Initialization error: External context is NULL");
        }
        private void CheckPermissions(CYRORIO.Plugin.Commands.Model.Command command, String permissions)
        {
            // Skipped in test mode, when checking is turned off for all providers, or for a local
            // provider.
            if (!Common.TestModeWithoutAgent && !DataProvider.PermissionsCheckingOff && !this.IsLocalProvider)
                PermissionsChecker.CheckPermissions(command, permissions);
        }
        private void LogCommandParameters(CYRORIO.Plugin.Commands.Model.Command command, String parameters, String permissions)
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendLine().AppendLine().AppendLine($"[COMMAND]").AppendLine()
                .AppendLine($"Id            == {command.Id}")
                .AppendLine($"TaskID        == {command.TaskID}")
                .AppendLine($"AsyncID       == {command.AsyncID}")
                .AppendLine($"UnitedID      == {command.UnitedID}")
                .AppendLine($"Permissions   == {(permissions != null ? permissions.ToString() : null)}");
            // Parameters of the Script command are logged by length only, e.g. "Par.length == 120"
            // in place of the 120 characters.
            if (command.Id != ScriptLauncherCommandID.Script)
                builder.AppendLine($"Parameters    == {parameters}").AppendLine();
            else
                builder.AppendLine($"Par.length    == {parameters?.Length}").AppendLine();

            this.Information(builder.ToString());
        }
        private void LogSyncResult(PluginTaskResult result, Command command)
        {
            var builder = new System.Text.StringBuilder();
            String resultStr = Serialize(result);
            // Keeps the first 3000 characters, so a 5000-character result logs only its first
            // 3000.
            if (resultStr.Length > 3000)
                resultStr = resultStr.Substring(0,3000);
            builder.AppendLine().AppendLine().AppendLine($"[SYNC RESULT SENT]").AppendLine()
                .AppendLine($"UnitedID == {command.UnitedID}")
                .AppendLine($"Cutted output:")
                .AppendLine(resultStr).AppendLine();

            this.Information(builder.ToString());
        }
    }
}
