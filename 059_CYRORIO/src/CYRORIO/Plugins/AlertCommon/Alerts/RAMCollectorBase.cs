/*
 * Fixes the memory thresholds for the shared collector and defines its total as either a reported
 * total row or the sum of all process rows.
 */
using CYRORIO.Plugins.Models.Entities;
using CYRORIO.Root;
using System.Threading;

namespace CYRORIO.Plugins.AlertCommon.Alerts
{
    public abstract class RAMCollectorBase : ResourceUsageCollectorBase
    {
        public RAMCollectorBase(Common common)
            : base(RAMAlert.GetAlertConfig(), common)
        { }

        protected override double GetTotalUsagePercent(List<ProcessRuntimeInfoEx> processes, CancellationToken ct = default(CancellationToken))
        {
            // A row with id ≤ 0 named NameTotal (case-insensitive) wins; otherwise, e.g., 20 +
            // 35.5 gives 55.5, and an empty list gives 0.
            var tmp = processes.FirstOrDefault(c => c.ProcessId <= 0 && c.Name.Equals(AlertSettings.NameTotal(), StringComparison.CurrentCultureIgnoreCase));
            if (tmp != null)
                return tmp.MemoryUsagePercent;

            return processes.Where(c => c.ProcessId > 0).Sum(c => c.MemoryUsagePercent);
        }
    }
}
