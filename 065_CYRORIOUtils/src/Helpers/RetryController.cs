/*
 * Paces the retries of an operation using a strategy made of a retry count limit, a time window
 * and a base interval that can optionally double. A caller builds a RetryController from a
 * RetryStrategy and awaits RetryDelayAsync after each failed attempt. A true result means the
 * pause elapsed and another attempt may follow. A false result means the strategy is disabled, a
 * limit was reached or the pause was cancelled. The retry count, current interval and start time
 * persist between calls until Reset clears them, and OnBeforeRetry receives each interval first,
 * which RetryEventArgs can format as a rounded time unit.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CYRORIO.Utils.Helpers
{
    public class RetryController
    {
        public readonly RetryStrategy Strategy;

        public RetryController.RetryEventHandler OnBeforeRetry;
        private int _retryCount;
        private int _currentIntervalMs;
        /// <summary>
        /// Marks the start of the StopAfter window; it is set on construction and again by each
        /// Reset.
        /// </summary>
        private DateTime _startTime;
        /// <summary>
        /// True only while RetryDelayAsync is running, so RetryEnabled reports false to anything
        /// that checks it during a pending delay.
        /// </summary>
        private bool _internalRetry = false;

        public RetryController(RetryStrategy strategy)
        {
            Strategy = strategy;
            Reset();
        }

        /// <summary>
        /// Resets retry counters. For example, if this object is intended to be reused for next iteration.
        /// </summary>
        public void Reset()
        {
            _retryCount = 0;
            _currentIntervalMs = 0;
            _startTime = DateTime.Now;
        }
        
        public bool RetryEnabled
        {
            get
            {
                if (!Strategy.Enabled)
                {
                    return false;
                }

                // internal operations retry, not applicable
                if (_internalRetry)
                {
                    return false;
                }
                
                bool result = true;
                // A MaxRetriesCount of zero or less means the retry count is unlimited.
                if (Strategy.MaxRetriesCount > 0)
                {
                    result = _retryCount < Strategy.MaxRetriesCount;
                }

                // A zero StopAfter means there is no time limit, so a default RetryStrategy allows
                // unlimited retries with a 0 ms pause.
                if (Strategy.StopAfter != TimeSpan.Zero)
                {
                    result = result && ((_startTime.Add(Strategy.StopAfter)) > DateTime.Now);
                }

                return result;

            }
        }
        
        /// <summary>
        /// Do a retry delay, if retries are enabled.
        /// </summary>
        /// <returns>True if retry delay was done.</returns>
        public async Task<bool> RetryDelayAsync(CancellationToken cancellationToken)
        {
            if (!RetryEnabled)
            {
                return false;
            }

            try
            {
                _internalRetry = true;

                // The count is incremented before the delay, so a cancelled pause still uses up
                // one retry.
                _retryCount = _retryCount + 1;
                // Zero marks the first retry, which uses the base interval, for example 1000 ms.
                // Later retries give 2000 then 4000 when exponential, or stay at 1000 otherwise.
                if (_currentIntervalMs == 0)
                {
                    _currentIntervalMs = Strategy.IntervalMs;
                }
                else if (Strategy.IsExponentialInterval)
                {
                    _currentIntervalMs = _currentIntervalMs * 2;
                }

                if (OnBeforeRetry != null)
                {
                    // The handler runs before the pause begins; if it throws, no delay happens and
                    // the finally block still clears the flag.
                    OnBeforeRetry.Invoke(new RetryEventArgs(_currentIntervalMs));
                }

                try
                {
                    await Task.Delay(_currentIntervalMs, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is reported as false instead of being thrown to the caller.
                    return false;
                }

                return true;
            }
            finally
            {
                _internalRetry = false;
            }
        }

        public class RetryEventArgs
        {
            public readonly int IntervalMs;
            
            public RetryEventArgs(int intervalMs)
            {
                IntervalMs = intervalMs;
            }

            public string FormatInterval()
            {
                // Rounded to whole units; Math.Round on decimal rounds halves to even, so 2500 ms
                // gives 2 seconds.
                if (IntervalMs < 60000)
                {
                    return $"{Math.Round(IntervalMs / (decimal) 1000)}{Constants.retry_seconds}";
                }
                else if (IntervalMs < 3600000)
                {
                    // For example, 90000 ms is 1.5 minutes, which rounds half to even and gives 2
                    // minutes.
                    return $"{Math.Round(IntervalMs / (decimal) 60000)}{Constants.retry_minutes}";
                }
                else if (IntervalMs < 86400000)
                {
                    return $"{Math.Round(IntervalMs / (decimal) 3600000)}{Constants.retry_hours}";
                }
                
                return $"{Math.Round(IntervalMs / (decimal) 86400000)}{Constants.retry_days}";
            }
        }

        public delegate void RetryEventHandler(RetryEventArgs e);
    }

    /// <summary>
    /// Keeps retry strategy settings for job: retry count limit, stop time and retry interval.
    /// </summary>
    public class RetryStrategy
    {
        public readonly int MaxRetriesCount;
        public readonly TimeSpan StopAfter;
        public readonly int IntervalMs;
        public readonly bool IsExponentialInterval;
        public bool Enabled = true;

        public RetryStrategy()
        {
            
        }

        public RetryStrategy(int maxRetriesCount, TimeSpan stopAfter, int intervalMs, bool isExponentialInterval)
        {
            MaxRetriesCount = maxRetriesCount;
            StopAfter = stopAfter;
            IntervalMs = intervalMs;
            IsExponentialInterval = isExponentialInterval;
        }

        /// <summary>
        /// Only the count, interval and stop time are compared, so IsExponentialInterval and
        /// Enabled may differ between matching strategies.
        /// </summary>
        public bool Matches(RetryStrategy otherInstance)
        {
            if (otherInstance == null)
            {
                return false;
            }

            if (otherInstance.MaxRetriesCount != MaxRetriesCount ||
                otherInstance.IntervalMs != IntervalMs ||
                !(otherInstance.StopAfter.Equals(StopAfter)))
            {
                return false;
            }
            
            return true;
        }
            
    }
}
