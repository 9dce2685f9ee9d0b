/*
 * Tracks consecutive connection failures and the earliest time the next attempt is allowed, with
 * all state under one lock. MarkFailed doubles the delay for each failure up to the maximum and
 * adds up to 25% jitter, still capped. MarkSucceeded resets both fields.
 */
namespace Cyrorio.Agent.Infrastructure;

/// <summary>Bounded exponential backoff with up to 25% additive jitter.</summary>
public sealed class ReconnectBackoff
{
    private readonly TimeSpan _initialDelay;
    private readonly TimeSpan _maximumDelay;
    private readonly object _gate = new();

    private int _failures;
    /// <summary>
    /// MinValue lets CanAttempt allow an attempt at once.
    /// </summary>
    private DateTimeOffset _nextAttemptAt = DateTimeOffset.MinValue;

    public ReconnectBackoff(
        TimeSpan? initialDelay = null,
        TimeSpan? maximumDelay = null)
    {
        _initialDelay = initialDelay ?? TimeSpan.FromSeconds(5);
        _maximumDelay = maximumDelay ?? TimeSpan.FromMinutes(5);
    }

    public DateTimeOffset NextAttemptAt
    {
        get
        {
            lock (_gate)
            {
                return _nextAttemptAt;
            }
        }
    }

    public bool CanAttempt(DateTimeOffset now)
    {
        lock (_gate)
        {
            return now >= _nextAttemptAt;
        }
    }

    public void MarkSucceeded()
    {
        lock (_gate)
        {
            _failures = 0;
            _nextAttemptAt = DateTimeOffset.MinValue;
        }
    }

    public TimeSpan MarkFailed(DateTimeOffset now)
    {
        lock (_gate)
        {
            // The failure count stops at 30 and the exponent at 16, so Math.Pow stays small. With
            // the default 5 s, failures give 5, 10, 20, 40, 80, 160 s and then 300 s. Once the
            // base delay reaches the maximum, the Min below removes the jitter, giving exactly 300
            // s.
            _failures = Math.Min(_failures + 1, 30);
            var exponent = Math.Min(_failures - 1, 16);
            var baseDelay = Math.Min(
                _initialDelay.TotalMilliseconds * Math.Pow(2, exponent),
                _maximumDelay.TotalMilliseconds);
            var jitter = baseDelay * Random.Shared.NextDouble() * 0.25;
            var delay = TimeSpan.FromMilliseconds(
                Math.Min(baseDelay + jitter, _maximumDelay.TotalMilliseconds));

            _nextAttemptAt = now + delay;
            return delay;
        }
    }
}
