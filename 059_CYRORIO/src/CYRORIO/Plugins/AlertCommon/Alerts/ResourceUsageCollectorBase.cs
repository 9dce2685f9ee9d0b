/*
 * Turns a snapshot of process records into a summary state for one resource. Derived classes
 * supply the records and their total; GetSummaryStateInfo caps the total at 100, averages it with
 * up to two earlier readings, rounds to two decimals and rates it against the config as OK,
 * Warning or Alarm. Alarm has hysteresis: _alertable, kept between calls, holds Alarm until the
 * average falls to AlertPercentMin or below.
 */
using AlertCommon;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Plugins.Models.Entities;
using CYRORIO.Root;
using CYRORIO.Plugins.Models;
using System.Threading;

namespace CYRORIO.Plugins.AlertCommon.Alerts
{
    public abstract class ResourceUsageCollectorBase : Common
    {
        private readonly ResourceUsageAlertConfig _alertConfig;
        private double _lastTotalUsagePercent = 0;

        /// <summary>
        /// Last smoothed total; it keeps its previous value when gathering the records or their
        /// total throws.
        /// </summary>
        public double LastTotalUsagePercent
        {
            get { return _lastTotalUsagePercent; }
            private set { _lastTotalUsagePercent = value; }
        }

        private readonly Aggregator _aggregator = new Aggregator(3);
        private bool _alertable = false;
        /// <summary>
        /// The reading taken here puts a value in the smoothing queue before the first real
        /// request, and its errors are only logged. It calls the derived overrides before the
        /// derived constructor body has run, so they must not rely on state set there.
        /// </summary>
        public ResourceUsageCollectorBase(ResourceUsageAlertConfig alertConfig, Common common)
            : base(common)
        {
            _alertConfig = alertConfig;

            try
            {
                GetSummaryStateInfo();
                Sleep(1000);
            }
            catch (Exception exc)
            {
                this.Error(exc);
            }
        }

        protected abstract List<ProcessRuntimeInfoEx> GetProcessesWithTotal(CancellationToken ct = default(CancellationToken));

        protected abstract double GetTotalUsagePercent(List<ProcessRuntimeInfoEx> processes, CancellationToken ct = default(CancellationToken));

        public SummaryStateInfoExt GetSummaryStateInfo(CancellationToken ct = default(CancellationToken))
        {
            var result = new SummaryStateInfo()
            {
                Title = _alertConfig.ResourceTitle + AlertSettings.LoadString(),
                State = SummaryState.Pending,
                Description = AlertSettings.NoData(),
                ExtData = new KeyValueData[]
                {
                    new KeyValueData()
                    {
                        // ExtData carries the configured alert percent, as a string, under the
                        // AlertPercent key.
                        Key = AlertSettings.AlertPercent(),
                        Value = $"{_alertConfig.AlertPercent}"
                    }
                }
            };

            try
            {
                var processesWithTotal = GetProcessesWithTotal(ct);

                // E.g. totals 120, 50, 40, 10 give 100, 75, 63.33, 33.33: each reading is capped
                // at 100, then averaged over the queue of the last three.
                LastTotalUsagePercent = Math.Round(_aggregator.Add(Math.Min(GetTotalUsagePercent(processesWithTotal, ct), 100)), 2);
                // ToString uses the current culture, which may write a decimal comma;
                // ResultCollectorBase.GetResult later turns it into a dot.
                result.Value = LastTotalUsagePercent.ToString();
                result.State = SummaryState.OK;
                result.Description = AlertSettings.OK();

                if (LastTotalUsagePercent > _alertConfig.WarningPercent)
                {
                    result.State = SummaryState.Warning;
                    result.Description = AlertSettings.ArrtibuteUsageStateWarning();
                }

                // Checked after Warning so Alarm overrides it; both comparisons are strictly
                // greater than the threshold.
                if (LastTotalUsagePercent > _alertConfig.AlertPercent)
                {
                    result.State = SummaryState.Alarm;
                    result.Description = AlertSettings.ArrtibuteUsageStateAlarm();
                    _alertable = true;
                }

                // Снижение уровня оповещения

                if (_alertable)
                {
                    // With AlertPercent 90 and AlertPercentMin 70: 95 sets Alarm and the flag; a
                    // later 80 stays Alarm; 65 clears the flag and keeps the OK or Warning chosen
                    // above.
                    if (LastTotalUsagePercent > _alertConfig.AlertPercentMin)
                    {
                        result.State = SummaryState.Alarm;
                        result.Description = AlertSettings.ArrtibuteUsageStateAlarm();
                    }
                    else
                    {
                        _alertable = false;
                    }
                }

                return new SummaryStateInfoExt()
                {
                    SummaryStateInfo = result,
                    ProcessRuntimeInfoListWithTotal = processesWithTotal.ToList<CYRORIO.Stat.Models.Entities.ProcessRuntimeInfo>()
                };
            }
            catch (Exception exc)
            {
                // A failure while gathering the records or their total reports Alarm without a
                // process list and leaves the queue, LastTotalUsagePercent and _alertable as they
                // were.
                result.State = SummaryState.Alarm;
                result.Description = AlertSettings.ArrtibuteUsageStateException();
                this.Error(exc);
            }

            return new SummaryStateInfoExt() { SummaryStateInfo = result };
        }

        /// <summary>
        /// Moving average over the most recent QueueLength values.
        /// </summary>
        private class Aggregator
        {
            public int QueueLength
            {
                get { return _queueLength; }
                set { _queueLength = value; }
            }

            private readonly Queue<double> _queue = new Queue<double>();
            private int _queueLength = 3;

            public Aggregator(int queueLength = 3)
            {
                QueueLength = queueLength;
            }

            public double Add(double value)
            {
                _queue.Enqueue(value);
                if (_queue.Count > QueueLength)
                {
                    _queue.Dequeue();
                }

                double returnValue = 0;
                foreach (var val in _queue.ToArray())
                {
                    returnValue += val;
                }

                // The value just enqueued keeps Count at least 1, so this never divides by zero.
                return returnValue / _queue.Count;
            }
        }
    }
}
