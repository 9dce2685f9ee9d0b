/*
 * Serves a machine summary built by ResultCollector and also answers performance queries and
 * reboot requests. The constructor starts a watchdog client and forwards its log events to this
 * provider's log. The client is kept in a static property, so the last Summary constructed owns
 * it. Every GetInfo call first checks the alert notification settings, and when new ones are
 * applied it replaces the collector before asking it for a result.
 */
using System;
using System.Threading.Tasks;
using WD = WatchdogClient;
using CYRORIO.macOS.Common;
using CYRORIO.Plugin.Commands;
using CYRORIO.Plugin.Commands.Model;
using Command = CYRORIO.Plugin.Commands.Model.Command;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Alert.Models.NotificationSettings;
using CYRORIO.Plugins.CommonDefines;

namespace CYRORIO.macOS.Plugins.Shared
{
    public class Summary : CYRORIO.DataProvider.DataProvider
    {
        public ResultCollector ResultCollector { get; set; }
        public static WD.WDClient WDClient { get; set; }

        public Summary(CYRORIO.Root.Common common, bool localProvider) : base(common, localProvider)
        {
            MakeSynchronousExceptGroup = true;

            // A failure while starting the watchdog is only logged, so the provider is still built
            // without it.
            try
            {
                WDClient = new WD.WDClient(CancellationToken);
                WDClient.LogInformation += (msg) => Information(msg);
                WDClient.LogError += (msg, ex) => Error(msg, ex);
                WDClient.Start();

                Information(CommonPaths.GetFoldersReport());
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        public override void Initialization()
        {
            CYRORIO.DataProvider.DataProvider.PermissionsCheckingOff = false;
            ResultCollector = new ResultCollector(this);
        }

        public override void Terminate()
        {
        }

        public override void RegisterHandlers()
        {
            // Scheduled calls pass false and the GetInfo command passes true as onlyRefresh to
            // ResultCollector.GetResult.
            base.RegisterHandler("ScheduledCall", (command, response) =>
            {
                return GetInfo(command, false);
            });

            base.RegisterHandler("GetInfo", (command, response) =>
            {
                return GetInfo(command, true);
            });

            base.RegisterHandler(SummaryCommandID.GetRefreshedInfo, (command, response) =>
            {
                response.SetData(GetInfo(command, true));
                return response;
            });

            base.RegisterHandler(SummaryCommandID.GetPerformanceInfo, (command, response) =>
            {
                response.SetData(ResultCollector.GetPerformanceInfo());
                return response;
            });

            base.RegisterHandler(SummaryCommandID.Restart, (command, response) =>
            {
                // The reboot runs on a background task after Sleep(2000), and the handler returns
                // at once without waiting for the shutdown command.
                Task.Run(() =>
                {
                    try
                    {
                        Sleep(2000);
                        var processExecutor = new ProcessExecutor(this);
                        processExecutor.Start("shutdown", "-r now");
                    }
                    catch (Exception ex)
                    {
                        Error(ex);
                    }
                });

                return response;
            });
        }

        public SummaryInfo[] GetInfo(Command command, bool onlyRefresh)
        {
            //checking alert configuration variables
            if (new SettingsManager(this).GetSettings(command, out CyrorioAlertNotification notification, out CyrorioAlertPostActionScript postActionScript, out var notificationScripts))
            {
                var res = SettingsAlerts.SetNewAlerts(notification, postActionScript, notificationScripts);
                // Item1 true means applying the settings failed and Item2 holds the error text. On
                // success the old collector is closed and a fresh one takes its place.
                if (res.Item1)
                    Error(res.Item2);
                else
                {
                    Information(res.Item2);

                    ResultCollector.CloseAll();
                    ResultCollector = new ResultCollector(this);
                }
            }

            // The result is always a single-element array.
            return new[] { ResultCollector.GetResult(onlyRefresh) };
        }
    }
}
