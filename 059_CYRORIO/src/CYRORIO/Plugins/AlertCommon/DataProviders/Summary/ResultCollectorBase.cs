/*
 * Produces the summary result under one lock: the derived CollectData fills the resource states
 * and alert list, decimal commas become dots, and outside refresh mode post-actions run and
 * new-alert flags are cleared. Construction prepares collectors and alerts, calls Load on the
 * alerts and starts polling, in that order. GetPerformanceInfo lets a caller that arrives during a
 * collection take the previous result instead of starting another.
 */
using AlertCommon;
using Newtonsoft.Json;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Stat.Models.Entities.Alerts;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.Extensions.PostAction;
using CYRORIO.Plugins.AlertCommon.Alerts;

namespace CYRORIO.Plugins.AlertCommon.DataProviders.Summary
{
    public abstract class ResultCollectorBase : Collector
    {
        private readonly object _locker = new object();

        /// <summary>
        /// Данные собранные последним сбором 
        /// </summary>
        private object? _lastCollectedData = null;

        /// <summary>
        /// Пометка, что поток сбора данных запущен 
        /// </summary>
        private volatile bool _inGetPerformanceInfo = false;

        /// <summary>
        /// The abstract methods run from this base constructor before the derived constructor body,
        /// so InitCollectorsAndAlerts must set up whatever GetAlerts returns without relying on
        /// that body.
        /// </summary>
        public ResultCollectorBase(CYRORIO.Root.Common common)
            : base(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(60), common, nameof(AlertCommon))
        {
            this.InitCollectorsAndAlerts();
            this.GetAlerts().Load();
            this.PollingStart();
        }

        protected abstract void InitCollectorsAndAlerts();

        protected abstract void CloseCollectorsAndAlerts();

        /// <summary>
        /// Refresh-only run: post-actions and new-flag clearing are skipped and the result is
        /// discarded.
        /// </summary>
        public override void Refresh()
        {
            GetResult(false, true, out _);
        }

        public SummaryInfo GetResult(bool addAntivirusInfo, bool onlyRefresh, out bool importantAlertsExist)
        {
            // The lock keeps GetResult and GetPerformanceInfoImplementation from driving the
            // collectors at the same time.
            lock (_locker)
            {
                SummaryInfo result = new SummaryInfo();

                var alerts = new List<SummaryAlertInfo>();
                var disabledAlerts = new List<SummaryAlertInfo>();
                CollectData(result, alerts, disabledAlerts, addAntivirusInfo, onlyRefresh);

                List<SummaryStateInfo?> summaryStateInfos = new List<SummaryStateInfo?>();
                summaryStateInfos.Add(result.CPU);
                summaryStateInfos.Add(result.RAM);
                summaryStateInfos.Add(result.HDD);
                summaryStateInfos.Add(result.Temperature);

                foreach (var s in summaryStateInfos)
                {
                    if (s is not null)
                    {
                        // E.g. "42,5" becomes "42.5", whatever culture produced it.
                        s.Value = s.Value?.Replace(',', '.');
                    }
                }

                // Always false in refresh-only mode.
                importantAlertsExist = false;

                if (!onlyRefresh)
                {
                    PostAction.Processing(this, SettingsAlerts.PostActions, alerts);
                    // Post-actions receive this round's alerts before DisableIsNewState is called
                    // on the alert objects, so the clearing happens only after they have been
                    // processed.
                    importantAlertsExist = alerts.Any(a => a.IsNewAlert || a.EndUtcTime is not null);
                    if (importantAlertsExist)
                    {
                        this.GetAlerts().DisableIsNewState();
                    }
                }

                result.Alerts = alerts.ToArray();

                return result;
            }
        }

        protected abstract void CollectData(SummaryInfo result, List<SummaryAlertInfo> alerts, List<SummaryAlertInfo> disabledAlerts, bool addAntivirusActivityInfo, bool onlyRefresh);

        protected abstract AllAlertsBase GetAlerts();

        public object? GetPerformanceInfo()
        {
            // Запускаем сбор данных только если он еще НЕ запущен
            // Если же поток сбора данных запущен, то возвращаем последний результат 
            if (!_inGetPerformanceInfo)
            {
                // A caller that finds a collection running returns the previous result at once; it
                // is null until one succeeds, and a failure keeps the old one.
                _inGetPerformanceInfo = true;
                try
                {
                    lock (_locker)
                    {
                        _lastCollectedData = GetPerformanceInfoImplementation();
                    }
                }
                catch (Exception exc)
                {
                    this.Error(exc);
                }
                finally
                {
                    _inGetPerformanceInfo = false;
                }
            }

            return _lastCollectedData;
        }

        protected abstract object? GetPerformanceInfoImplementation();

        public void CloseAll()
        {
            try
            {
                this.Information("Finishing ..");
                // If Close throws, CloseCollectorsAndAlerts is skipped; either failure is logged,
                // not thrown.
                this.Close();

                this.CloseCollectorsAndAlerts();
            }
            catch (Exception exc)
            {
                Error(exc);
            }
        }
    }
}
