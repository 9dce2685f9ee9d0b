using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;

namespace AlertCommon;

/// <summary>Calls Refresh on a timer (first after dueTime, then every period) until Close.</summary>
public class Collector : Common
{
    private readonly TimeSpan _dueTime;
    private readonly TimeSpan _period;
    private Timer _timer;
    private int _busy;

    public Collector(TimeSpan dueTime, TimeSpan period, Common common, string name) : base(common)
    {
        _dueTime = dueTime;
        _period = period;
        SourceName = name;
    }

    public virtual void Refresh()
    {
    }

    public void PollingStart()
    {
        _timer ??= new Timer(_ =>
        {
            // A slow pass is not overlapped by the next tick.
            if (Interlocked.Exchange(ref _busy, 1) == 1) return;
            try
            {
                Refresh();
            }
            catch (Exception ex)
            {
                Error(ex);
            }
            finally
            {
                _busy = 0;
            }
        }, null, _dueTime, _period);
    }

    public void Close()
    {
        _timer?.Dispose();
        _timer = null;
    }
}

/// <summary>A collector that keeps the last state its Refresh put.</summary>
public class SummaryStateCollector : Collector
{
    private volatile SummaryStateInfoExt _last;

    public SummaryStateCollector(TimeSpan dueTime, TimeSpan period, Common common, string name) : base(dueTime, period, common, name)
    {
    }

    public void PutResult(SummaryStateInfoExt result) => _last = result;

    public SummaryStateInfoExt GetLastResult() => _last;
}

public class SummaryStateInfoExt
{
    public SummaryStateInfo SummaryStateInfo { get; set; }
    public List<ProcessRuntimeInfo> ProcessRuntimeInfoListWithTotal { get; set; }
    public List<HddSmartInfo> HddSmartInfoList { get; set; }
}
