using CYRORIO.Root;

namespace CYRORIO.Plugins.Extensions.PerformanceCounters
{
    /// <summary>
    /// Counters of every network interface: one reading on demand, or readings taken every
    /// pollingTimeMs and kept, the last queueLength of them, until read with GetStatistic.
    /// </summary>
    public class NetworkPerformance : PerformanceCounterExplorer
    {
        private const string Category = "Network Interface";
        private readonly List<NetworkCommonCounters> _adapters = new List<NetworkCommonCounters>();
        private readonly Queue<CommonPerformanceCountersList> _statistic = new Queue<CommonPerformanceCountersList>();
        private Timer _timer;
        private int _queueLength;

        public NetworkPerformance(Common common) : base(common)
        {
            foreach (var instance in GetInstancesNames(Category))
                _adapters.Add(new NetworkCommonCounters(Category, instance, this));
        }

        /// <summary>One entry per adapter, named after it, holding its counters as children.</summary>
        public CommonPerformanceCountersList GetInfo()
        {
            var list = new CommonPerformanceCountersList();
            foreach (var adapter in _adapters)
                list.Add(new PerformanceCounterDescriptor { Name = adapter.InstanceName, Instance = adapter.InstanceName, Childs = adapter.GetInfo().Counters });
            return list;
        }

        public List<CommonPerformanceCountersList> GetStatistic()
        {
            lock (_statistic) return _statistic.ToList();
        }

        public void StatisticOn(int queueLength, int pollingTimeMs)
        {
            StatisticOff();
            _queueLength = queueLength;
            _timer = new Timer(_ =>
            {
                var info = GetInfo();
                lock (_statistic)
                {
                    _statistic.Enqueue(info);
                    while (_statistic.Count > _queueLength) _statistic.Dequeue();
                }
            }, null, 0, pollingTimeMs);
        }

        public void StatisticOff()
        {
            _timer?.Dispose();
            _timer = null;
            lock (_statistic) _statistic.Clear();
        }
    }
}
