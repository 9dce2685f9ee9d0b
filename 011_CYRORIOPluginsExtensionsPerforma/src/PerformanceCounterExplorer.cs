using System.Diagnostics;
using CYRORIO.Root;

namespace CYRORIO.Plugins.Extensions.PerformanceCounters
{
    /// <summary>One counter reading, with per-instance readings as children.</summary>
    public class PerformanceCounterDescriptor
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Instance { get; set; }
        public double Value { get; set; }
        public List<PerformanceCounterDescriptor> Childs { get; set; } = new List<PerformanceCounterDescriptor>();

        public void CopyTo(PerformanceCounterDescriptor target)
        {
            target.Name = Name;
            target.Description = Description;
            target.Instance = Instance;
            target.Value = Value;
            target.Childs = new List<PerformanceCounterDescriptor>(Childs);
        }
    }

    /// <summary>
    /// Base of the counter sets: creates counters, reads them into descriptors (each appended to
    /// the current list) and logs a failing counter once until InitializationErrorsClear.
    /// </summary>
    public class PerformanceCounterExplorer : Common
    {
        private static readonly HashSet<string> InitializationErrors = new HashSet<string>();
        private CommonPerformanceCountersList _list = new CommonPerformanceCountersList();

        public PerformanceCounterExplorer(Common common) : base(common)
        {
        }

        public static void InitializationErrorsClear()
        {
            lock (InitializationErrors) InitializationErrors.Clear();
        }

        public void InitializationErrorRegister(string title, Exception ex)
        {
            bool first;
            lock (InitializationErrors) first = InitializationErrors.Add(title);
            if (first) Error(title, ex);
        }

        /// <summary>Null when the counter can't be opened; the error is registered.</summary>
        public PerformanceCounter CreatePerformanceCounter(string category, string counter, string instance = null)
        {
            try
            {
                return new PerformanceCounter(category, counter, instance ?? string.Empty, true);
            }
            catch (Exception ex)
            {
                InitializationErrorRegister($"Cannot open performance counter '{category}\\{counter}\\{instance}'", ex);
                return null;
            }
        }

        public PerformanceCounterDescriptor CreateDescriptor(PerformanceCounter counter, string name = null, string description = null)
        {
            var descriptor = new PerformanceCounterDescriptor
            {
                Name = name ?? counter?.CounterName,
                Description = description ?? counter?.CounterName,
                Instance = counter?.InstanceName
            };
            if (counter != null)
            {
                try
                {
                    descriptor.Value = Math.Round(counter.NextValue(), 2);
                }
                catch (Exception ex)
                {
                    InitializationErrorRegister($"Cannot read performance counter '{counter.CategoryName}\\{counter.CounterName}\\{counter.InstanceName}'", ex);
                }
            }
            _list.Add(descriptor);
            return descriptor;
        }

        public void NewPerformanceCountersList() => _list = new CommonPerformanceCountersList();

        public CommonPerformanceCountersList GetPerformanceCountersList() => _list;

        public IEnumerable<string> GetInstancesNames(string category) =>
            new PerformanceCounterCategory(category).GetInstanceNames();
    }
}
