/*
 * Data provider for the summary plug-in that answers commands for summary state, workstation lock,
 * restart and performance counters. Summary state comes from a ResultCollector made in
 * Initialization and closed in Terminate. It is rebuilt whenever a command brings alert settings
 * that are applied successfully. Scheduled calls publish their result through two static members,
 * which SummaryAsyncReader reads and subscribes to. Lock and restart act on the machine through a
 * batch file run as the user and through WAPIHaltLock.
 */
namespace CYRORIO.Plugins.Shared.Summary
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Threading;

    using CYRORIO.Alert.Models;
    using CYRORIO.Alert.Models.Data;
    using CYRORIO.Plugin.Commands;
    using CYRORIO.Plugin.Commands.Model;
    using CYRORIO.Plugins.Extensions.PerformanceCounters;
    using CYRORIO.Plugins.Extensions.ProcessesExp;
    using CYRORIO.Plugins.Shared.Runtime;
    using CYRORIO.Root;
    using CYRORIO.Stat.Models.Entities;
    using CYRORIO.Alert.Models.NotificationSettings;

    using static CYRORIO.Plugin.Commands.SummaryCommandID;
    using static CYRORIO.Plugins.CommonDefines.CommonPaths;
    using static CYRORIO.Plugins.CommonDefines.SettingsAlerts;
    using Command = CYRORIO.Plugin.Commands.Model.Command;

    public class Summary : CYRORIO.DataProvider.DataProvider
    {
        private ResultCollector ResultCollector { get; set; }

        public Summary(Common common, bool localProvider) : base(common, localProvider)
        {
            MakeSynchronousExceptGroup = true;
        }

        public override void Initialization()
        {
            // Each step has its own try, so a failed folder report does not stop the collector
            // from being created. If construction fails, ResultCollector stays null.
            try { Information(GetFoldersReport()); } catch (Exception ex) { Error(ex); }

            try { ResultCollector = new ResultCollector(this); }
            catch (Exception ex) { Error(ex); }
        }

        public override void Terminate()
        {
            if (ResultCollector != null)
                ResultCollector.Close();
        }

        /// <summary>
        /// Static, so a separate SummaryAsyncReader instance can subscribe to the callback and read
        /// the latest scheduled result.
        /// </summary>
        public static Action<SummaryInfo[]> SummaryInfoNewForSummaryAsyncReader { get; set; }
        public static object LastResultsForSummaryAsyncReader { get; set; }

        public override void RegisterHandlers()
        {
            RegisterHandler("ScheduledCall", (command, response) =>
                                             {
                                                 // Scheduled calls include antivirus activity and ask
                                                 // for a full result, not a refresh-only one. The
                                                 // result is stored and broadcast before it is
                                                 // returned.
                                                 var data = GetInfo(command, true, false);
                                                 LastResultsForSummaryAsyncReader = data;
                                                 SummaryInfoNewForSummaryAsyncReader?.Invoke(data);
                                                 return data;
                                             });

            RegisterHandler(SummaryCommandID.GetInfo, (command, response) => GetInfo(command, true, true));

            // A refresh leaves out antivirus activity, and its array is returned wrapped in the
            // response.
            RegisterHandler(GetRefreshedInfo, (command, response) =>
                                              {
                                                  var className = GetInfo(command, false, true);
                                                  response.SetData(className);
                                                  return response;
                                              });

            RegisterHandler(SummaryCommandID.Lock,
                            (command, response) =>
                            {
                                // The batch file is recreated on every call so only the lock
                                // command is launched.
                                var BatFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "lock.bat");
                                if (File.Exists(BatFile))
                                    File.Delete(BatFile);
                                File.WriteAllText(BatFile, "Rundll32.exe user32.dll, LockWorkStation");

                                // The batch file is started as the logged-on user through
                                // ProcessLauncher rather than directly by this process. The
                                // response returns without waiting for the lock to happen.
                                ProcessLauncher.LaunchProcessAsUser(BatFile, null, null, true);
                                return response;
                            });

            RegisterHandler(SummaryCommandID.Restart,
                            (command, response) =>
                            {
                                // FORCEAPPCLOSED is optional. Only the value "true", in any letter
                                // case, forces applications closed; any other value, or no value,
                                // passes false to Shutdown.
                                var ForceAppClosed = command.FindWithoutException("FORCEAPPCLOSED");
                                var bForceAppClosed = false;
                                if (ForceAppClosed?.Value?.ToLower() == "true") bForceAppClosed = true;

                                // Shutdown runs on a background task after a two-second pause, so
                                // the response can be returned first. Its errors are only logged.
                                System.Threading.Tasks.Task.Run(() =>
                                                                {
                                                                    //Fire and forget

                                                                    try
                                                                    {
                                                                        //Let's give it a bit of time to report back.
                                                                        Sleep(2000);
                                                                        var x = new WAPIHaltLock();
                                                                        x.Shutdown(bForceAppClosed, true);
                                                                    }
                                                                    catch (Exception ex)
                                                                    {
                                                                        Error(ex);
                                                                    }
                                                                });
                                return response;
                            });

            RegisterHandler(GetPerformanceInfo,
                            (command, response) =>
                            {
                                response.SetData(GetSummaryPerformance());
                                return response;
                            });
        }

        /*
         * Method returns the information of the 'Summary' plug-in
         */
        public SummaryInfo[] GetInfo(Command command, bool addAntivirusActivityInfo, bool onlyRefresh)
        {
            // When GetSettings yields new settings, SetNewAlerts applies them. Its Item1 being
            // true means failure, and Item2 carries the message that gets logged in either case.
            if (new SettingsManager(this).GetSettings(
                command,
                out var newCyrorioAlertSettings,
                out var newCyrorioAlertPostActionScript,
                out var newCommonScriptPolicy))
            {
                var tryAlertSet =
                    SetNewAlerts(newCyrorioAlertSettings, newCyrorioAlertPostActionScript, newCommonScriptPolicy);
                if (tryAlertSet.Item1) Error(tryAlertSet.Item2);
                else
                {
                    Information(tryAlertSet.Item2);

                    // After a successful change, all collectors are closed and a new
                    // ResultCollector is built so the new settings take effect. On failure the old
                    // collector stays.
                    ResultCollector.CloseAll();
                    ResultCollector = new ResultCollector(this);
                }
            }

            // The result is always a one-element array, and it is logged in serialized form before
            // being returned.
            var result = new[] { ResultCollector.GetResult(addAntivirusActivityInfo, onlyRefresh) };

            Information(Serialize(result));

            return result;
        }

        public CommonPerformanceCountersList GetSummaryPerformance()
        {
            // Initialization errors left by earlier counter reads are cleared before each
            // performance summary is built.
            PerformanceCounterExplorer.InitializationErrorsClear();
            return new CommonPerformanceSummary(this).GetInfo();
        }
    }
}
