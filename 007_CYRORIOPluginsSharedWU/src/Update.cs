/*
 * A data provider that turns incoming commands into calls on an UpdatesExplorer instance. The
 * commands list available and installed updates, read or switch the automatic-update setting,
 * start an install or uninstall by a KB parameter or by a policy, and report the current status.
 * The constructor sets a per-command classifier. Initialization creates the explorer and forwards
 * its four job callbacks to the provider's own reporting methods. The handlers bound in
 * RegisterHandlers all read UpdatesExplorer, which stays null until Initialization has run.
 */
using CYRORIO.DataProvider;
using CYRORIO.Plugin.Commands;
using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Plugins.Models.Policy.UpdatesPolicy;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using System.Collections.Generic;
using UpdatesExplorer;

namespace CYRORIO.Plugins.Shared.WU
{
    public class Update : DataProvider.DataProvider
    {
        public UpdatesExplorer.UpdatesExplorer UpdatesExplorer { get; set; }

        public Update(Common common, bool localProvider = false) : base(common, localProvider)
        {
            // The classifier runs once for each command. Only GetUpdateStatus has its launch type
            // set, to RELAY; every other command keeps the launch type it already has.
            base.CustomCommandClassificator = command =>
            {
                if (command.Id == UpdateCommandID.GetUpdateStatus)
                {
                    command.LaunchType = LaunchType.RELAY;
                }
            };
        }

        public override void Initialization()
        {
            UpdatesExplorer = new UpdatesExplorer.UpdatesExplorer(this, false);
            // Each lambda passes data, raw data and the originating command unchanged to the
            // matching base-class reporter. Jobs started below return at once and deliver their
            // results, progress and errors through these callbacks.
            UpdatesExplorer.NewResultCallback += (data, rawData, command) => OnNewResult(data, rawData, command);
            UpdatesExplorer.JobEndCallback += (data, rawData, command) => OnJobEnd(data, rawData, command);
            UpdatesExplorer.JobErrorCallback += (data, rawData, command) => OnJobError(data, rawData, command);
            UpdatesExplorer.JobProgressCallback += (data, rawData, command) => OnJobProgress(data, rawData, command);
        }

        public override void Terminate()
        {
        }

        public override void RegisterHandlers()
        {
            RegisterHandler("SetPolicy", (command, response) =>
            {
                // install update accordingly
                this.Information("CommonCommandID.SetPolicy handler call...");

                // A new policy run is refused with an exception while the explorer reports a job
                // in progress; requests are not queued.
                if (UpdatesExplorer.GetStatus().Processing)
                {
                    throw new PreviousTaskNotCompletedException();
                }

                // The policy arrives as a JSON string in the POLICY_AS_JSON parameter and is
                // deserialized into an UpdatesPolicy before the run starts.
                var param = command.Find("POLICY_AS_JSON");
                Information($"Find POLICY_AS_JSON..Ok: {param}");
                var updatesPolicy = Deserialize<UpdatesPolicy>(param.Value);
                Information($"Deserialize Update Policy..Ok");

                // The handler returns the response unchanged right away; the outcome arrives later
                // through the callbacks wired in Initialization.
                UpdatesExplorer.StartUpdateByPolicy(CancellationToken, command, updatesPolicy);

                return response;
            });

            RegisterHandler("ScheduledCall", (command, response) =>
            {
                // The result lists available updates first, then installed ones, concatenated
                // without removing duplicates. GetInfo builds the same array.
                var results = new List<UpdateInfo>();
                results.AddRange(UpdatesExplorer.GetAvailableUpdates());
                results.AddRange(UpdatesExplorer.GetInstalledUpdates());
                return results.ToArray();

            });

            RegisterHandler(UpdateCommandID.GetInfo, (command, response) =>
            {
                var results = new List<UpdateInfo>();
                results.AddRange(UpdatesExplorer.GetAvailableUpdates());
                results.AddRange(UpdatesExplorer.GetInstalledUpdates());
                return results.ToArray();
            });

            RegisterHandler(UpdateCommandID.GetInstalled, (command, response) =>
            {
                // This handler and the query handlers after it report their data at once through
                // OnJobEnd, passing null raw data. They return the response unchanged, whereas
                // GetInfo returns its data as the handler result.
                OnJobEnd(UpdatesExplorer.GetInstalledUpdates(), null, command);

                return response;
            });

            RegisterHandler(UpdateCommandID.GetAvailable, (command, response) =>
            {
                OnJobEnd(UpdatesExplorer.GetAvailableUpdates(), null, command);

                return response;
            });

            RegisterHandler(UpdateCommandID.IsAutomaticUpdates, (command, response) =>
            {
                OnJobEnd(UpdatesExplorer.UpdatesRegistrySettings.IsAutoUpdateEnabled(), null, command);

                return response;
            });

            RegisterHandler(UpdateCommandID.AutomaticUpdatesOn, (command, response) =>
            {
                var result = UpdatesExplorer.UpdatesRegistrySettings.AutoUpdateEnable();
                OnJobEnd(result, null, command);

                return response;
            });

            RegisterHandler(UpdateCommandID.AutomaticUpdatesOff, (command, response) =>
            {
                var result = UpdatesExplorer.UpdatesRegistrySettings.AutoUpdateDisable();
                OnJobEnd(result, null, command);

                return response;
            });

            RegisterHandler(UpdateCommandID.DownloadAndInstallAll, (command, response) =>
            {
                OnJobEnd(null, null, command);

                return response;
            });

            RegisterHandler(UpdateCommandID.DownloadAndInstall, (command, response) =>
            {
                // This is the same busy guard as SetPolicy, so only one install job can run at a
                // time.
                if (UpdatesExplorer.GetStatus().Processing)
                {
                    throw new PreviousTaskNotCompletedException();
                }


                var param = command.Find("KB");
                UpdatesExplorer.StartUpdate(param.Value, CancellationToken, command);

                return response;
            });

            RegisterHandler(UpdateCommandID.Uninstall, (command, response) =>
            {
                var param = command.Find("KB");
                UpdatesExplorer.StartUnInstall(param.Value, CancellationToken);

                return response;
            });

            RegisterHandler(UpdateCommandID.GetUpdateStatus, (command, response) =>
            {
                // The status object is reported through OnJobEnd; the constructor's classifier
                // marks this command for RELAY launch.
                OnJobEnd(UpdatesExplorer.GetStatus(), null, command);

                return response;
            });
        }
    }
}
