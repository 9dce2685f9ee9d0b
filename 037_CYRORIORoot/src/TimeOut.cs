/*
 * Checks elapsed time since Start against a fixed limit, calling the optional handler when it is
 * exceeded.
 */
using System;
using System.Diagnostics;

namespace CYRORIO.Root;

public class TimeOut
{
    private readonly Stopwatch _stopwatch;
    public Action TimeOutHandler { get; set; }

    public TimeSpan TimeOutValue { get; }

    public TimeOut(TimeSpan timeOutValue)
    {
        TimeOutValue = timeOutValue;
        _stopwatch = new Stopwatch();
    }

    public void Start()
    {
        _stopwatch.Restart();
    }

    /// <summary>
    /// Must be polled; after firing the stopwatch stops, so each later check returns true and calls
    /// the handler again until Start.
    /// </summary>
    public bool CheckTimeOut()
    {
        if (_stopwatch.Elapsed > TimeOutValue)
        {
            TimeOutHandler?.Invoke();
            _stopwatch.Stop();
            return true;
        }

        return false;
    }
}
