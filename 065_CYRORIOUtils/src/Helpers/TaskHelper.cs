using System.Diagnostics;
using System.Runtime.CompilerServices;
namespace CYRORIO.Utils.Helpers
{
    public static partial class TaskHelper
    {
        /// <summary>
        /// 异步执行任务，支持超时
        /// </summary>
        /// <param name="task">任务</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="ct">取消任务令牌</param>
        /// <returns></returns>
        /// <exception cref="TimeoutException"></exception>
        public static async Task WaitAsync(Action<CancellationToken> task, TimeSpan timeout, CancellationToken ct = default)
        {
            // The action receives the caller's token ct, not the token w that is handed to this
            // lambda. Task.Run is given no token here, so the action is queued even if ct is
            // already cancelled, and it is left to the action to observe ct.
            await WaitAsync<bool>((CancellationToken w) => Task.Run(() =>
            {
                // Any exception from the action faults the Task.Run task and comes out through the
                // awaited generic WaitAsync.
                task(ct);
                // The result is only a placeholder so that the void action fits the generic
                // Task<T> overload.
                return true;
            }), timeout, ct);
        }
        /// <summary>
        /// 异步执行任务，支持超时
        /// </summary>
        /// <param name="task">任务</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="ct">取消任务令牌</param>
        /// <returns></returns>
        /// <exception cref="TimeoutException"></exception>
        public static async Task WaitAsync(Action<CancellationToken> task, int timeout, CancellationToken ct = default)
        {
            // The int overload takes milliseconds, so 5000 becomes a 5-second limit.
            await WaitAsync(task, TimeSpan.FromMilliseconds(timeout), ct);
        }
        /// <summary>
        /// 异步执行任务，支持超时
        /// </summary>
        /// <param name="task">任务</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="ct">取消任务令牌</param>
        /// <returns></returns>
        /// <exception cref="TimeoutException"></exception>
        public static async Task WaitAsync(Action task, TimeSpan timeout, CancellationToken ct = default)
        {
            // Task.Run is given ct, so if ct is already cancelled the action never starts and the
            // task ends as cancelled.
            await WaitAsync<bool>((CancellationToken w) => Task.Run(() =>
            {
                task();
                return true;
            }, ct), timeout, ct);
        }
        /// <summary>
        /// 异步执行任务，支持超时
        /// </summary>
        /// <param name="task">任务</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="ct">取消任务令牌</param>
        /// <returns></returns>
        /// <exception cref="TimeoutException"></exception>
        public static async Task WaitAsync(Action task, int timeout, CancellationToken ct = default)
        {
            // The int overload takes milliseconds.
            await WaitAsync(task, TimeSpan.FromMilliseconds(timeout), ct);
        }
        /// <summary>
        /// 等待直到成功
        /// </summary>
        /// <param name="task"></param>
        /// <param name="taskTimeout"></param>
        /// <param name="checkTask"></param>
        /// <param name="checkTimeout"></param>
        /// <param name="checkInterval"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="TimeoutException"></exception>
        public static async Task WaitAndExecAsync(Action<CancellationToken> task, TimeSpan taskTimeout, Func<CancellationToken, Task<bool>> checkTask, TimeSpan checkTimeout, TimeSpan checkInterval, CancellationToken ct = default)
        {
            // The action gets the caller's ct, not w, and Task.Run gets no token, so an
            // already-cancelled ct does not stop the action from being queued.
            await WaitAndExecAsync<bool>((CancellationToken w) => Task.Run(() =>
            {
                task(ct);
                return true;
            }), taskTimeout, checkTask, checkTimeout, checkInterval, ct);
        }
        /// <summary>
        /// 等待直到成功
        /// </summary>
        /// <param name="task"></param>
        /// <param name="taskTimeout"></param>
        /// <param name="checkTask"></param>
        /// <param name="checkTimeout"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="TimeoutException"></exception>
        public static async Task WaitAndExecAsync(Action<CancellationToken> task, TimeSpan taskTimeout, Func<CancellationToken, Task<bool>> checkTask, TimeSpan checkTimeout, CancellationToken ct = default)
        {
            // The poll interval defaults to one second.
            await WaitAndExecAsync(task, taskTimeout, checkTask, checkTimeout, TimeSpan.FromSeconds(1), ct);
        }

        /// <summary>
        /// 等待直到成功
        /// </summary>
        /// <param name="task"></param>
        /// <param name="taskTimeout"></param>
        /// <param name="checkTask"></param>
        /// <param name="checkTimeout"></param>
        /// <param name="checkInterval"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="TimeoutException"></exception>
        public static async Task WaitAndExecAsync(Action<CancellationToken> task, int taskTimeout, Func<CancellationToken, Task<bool>> checkTask, int checkTimeout, int checkInterval = 1000, CancellationToken ct = default)
        {
            // All three int arguments are milliseconds, and checkInterval defaults to 1000 ms, the
            // same as the TimeSpan overload's one second.
            await WaitAndExecAsync(task, TimeSpan.FromMilliseconds(taskTimeout), checkTask, TimeSpan.FromMilliseconds(checkTimeout), TimeSpan.FromMilliseconds(checkInterval), ct);
        }
        /// <summary>
        /// 等待直到成功
        /// </summary>
        /// <param name="task"></param>
        /// <param name="taskTimeout"></param>
        /// <param name="checkTask"></param>
        /// <param name="checkTimeout"></param>
        /// <param name="checkInterval"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="TimeoutException"></exception>
        public static async Task WaitAndExecAsync(Action task, TimeSpan taskTimeout, Func<CancellationToken, Task<bool>> checkTask, TimeSpan checkTimeout, TimeSpan checkInterval, CancellationToken ct = default)
        {
            // Task.Run is given ct, so an already-cancelled token keeps the action from starting.
            await WaitAndExecAsync<bool>((CancellationToken w) => Task.Run(() =>
            {
                task();
                return true;
            }, ct), taskTimeout, checkTask, checkTimeout, checkInterval, ct);
        }
        /// <summary>
        /// 等待直到成功
        /// </summary>
        /// <param name="task"></param>
        /// <param name="taskTimeout"></param>
        /// <param name="checkTask"></param>
        /// <param name="checkTimeout"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="TimeoutException"></exception>
        public static async Task WaitAndExecAsync(Action task, TimeSpan taskTimeout, Func<CancellationToken, Task<bool>> checkTask, TimeSpan checkTimeout, CancellationToken ct = default)
        {
            // The poll interval defaults to one second.
            await WaitAndExecAsync(task, taskTimeout, checkTask, checkTimeout, TimeSpan.FromSeconds(1), ct);
        }
        /// <summary>
        /// 等待直到成功
        /// </summary>
        /// <param name="task"></param>
        /// <param name="taskTimeout"></param>
        /// <param name="checkTask"></param>
        /// <param name="checkTimeout"></param>
        /// <param name="checkInterval"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="TimeoutException"></exception>
        public static async Task WaitAndExecAsync(Action task, int taskTimeout, Func<CancellationToken, Task<bool>> checkTask, int checkTimeout, int checkInterval = 1000, CancellationToken ct = default)
        {
            // All int arguments are milliseconds.
            await WaitAndExecAsync(task, TimeSpan.FromMilliseconds(taskTimeout), checkTask, TimeSpan.FromMilliseconds(checkTimeout), TimeSpan.FromMilliseconds(checkInterval), ct);
        }
        /// <summary>
        /// 指定时间，checkTask返回true
        /// </summary>
        /// <param name="checkTask"></param>
        /// <param name="checkTimeout"></param>
        /// <param name="checkInterval"></param>
        /// <param name="ct"></param>
        /// <param name="throwTimeoutException"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static async Task<bool> WaitAsync(Func<CancellationToken, Task<bool>> checkTask, TimeSpan checkTimeout, TimeSpan checkInterval, CancellationToken ct = default, bool throwTimeoutException = true)
        {
            // The whole loop, including every check and every delay, is measured against one
            // stopwatch, so checkTimeout bounds the total wait and not each attempt.
            Stopwatch stopwatchTimeout = new();
            stopwatchTimeout.Start();
            // checkTimeout1 is the limit for a single check. It starts at the full timeout and
            // only ever shrinks to what is left. With a 10 s timeout and 9.4 s already used, the
            // next check gets 0.6 s.
            TimeSpan checkTimeout1 = checkTimeout;
            while (true)
            {
                try
                {
                    // A zero or negative checkTimeout makes this negative on the first pass, so a
                    // timeout is raised before checkTask ever runs.
                    TimeSpan timeout2 = checkTimeout - stopwatchTimeout.Elapsed;
                    if (timeout2.TotalMilliseconds <= 0)
                    {
                        throw new TimeoutException();
                    }
                    if (checkTimeout1 > timeout2)
                    {
                        checkTimeout1 = timeout2;
                    }
                    // A check that returns false is retried after the interval. A TimeoutException
                    // raised inside this call is caught below like the overall timeout.
                    if (await WaitAsync<bool>(checkTask, checkTimeout1, ct))
                    {
                        return true;
                    }
                    // Remaining time is measured again because the check itself used part of the
                    // budget.
                    timeout2 = checkTimeout - stopwatchTimeout.Elapsed;
                    // The loop sleeps only when a full interval still fits before the deadline.
                    // Otherwise it gives up at once instead of sleeping past the deadline. With a
                    // 10 s timeout, a 1 s interval and 9.3 s used, 0.7 s remains, so it times out
                    // without one last check.
                    if (checkInterval < timeout2)
                    {
                        // Cancelling ct during the delay throws OperationCanceledException, which
                        // the catch below does not handle, so cancellation always propagates even
                        // when throwTimeoutException is false.
                        await Task.Delay(checkInterval, ct);
                    }
                    else
                    {
                        throw new TimeoutException();
                    }
                    // This also covers cancellation that is requested after the delay has
                    // completed.
                    ct.ThrowIfCancellationRequested();
                }
                catch (TimeoutException)
                {
                    // Only TimeoutException is turned into a false result. Exceptions thrown by
                    // checkTask and cancellation reach the caller unchanged.
                    if (throwTimeoutException)
                    {
                        throw;
                    }
                    return false;
                }
            }
        }
        /// <summary>
        /// 指定时间，checkTask返回true
        /// </summary>
        /// <param name="checkTask"></param>
        /// <param name="checkTimeout"></param>
        /// <param name="ct"></param>
        /// <param name="throwTimeoutException"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static async Task<bool> WaitAsync(Func<CancellationToken, Task<bool>> checkTask, TimeSpan checkTimeout, CancellationToken ct = default, bool throwTimeoutException = true)
        {
            // The poll interval defaults to one second.
            return await WaitAsync(checkTask, checkTimeout, TimeSpan.FromSeconds(1), ct, throwTimeoutException);
        }
        /// <summary>
        /// 指定时间，checkTask返回true
        /// </summary>
        /// <param name="checkTask"></param>
        /// <param name="checkTimeout"></param>
        /// <param name="checkInterval"></param>
        /// <param name="ct"></param>
        /// <param name="throwTimeoutException"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static async Task<bool> WaitAsync(Func<CancellationToken, Task<bool>> checkTask, int checkTimeout, int checkInterval = 1000, CancellationToken ct = default, bool throwTimeoutException = true)
        {
            // Both int arguments are milliseconds.
            return await WaitAsync(checkTask, TimeSpan.FromMilliseconds(checkTimeout), TimeSpan.FromMilliseconds(checkInterval), ct, throwTimeoutException);
        }
        /// <summary>
        /// 指定时间，checkTask返回true
        /// </summary>
        /// <param name="checkTask"></param>
        /// <param name="checkTimeout"></param>
        /// <param name="checkInterval"></param>
        /// <param name="ct"></param>
        /// <param name="throwTimeoutException"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static async Task<bool> WaitAsync(Func<Task<bool>> checkTask, TimeSpan checkTimeout, TimeSpan checkInterval, CancellationToken ct = default, bool throwTimeoutException = true)
        {
            // This guard throws up front. Without it, a null delegate would fail only later,
            // inside Task.Run on the first poll.
            if (checkTask is null)
            {
                throw new ArgumentNullException(nameof(checkTask));
            }
            // Each poll runs checkTask on the thread pool with ct. The w token is not forwarded,
            // so checkTask itself cannot observe the per-check limit.
            return await WaitAsync(async (CancellationToken w) => await Task.Run(checkTask, ct), checkTimeout, checkInterval, ct, throwTimeoutException);
        }
        /// <summary>
        /// 指定时间，checkTask返回true
        /// </summary>
        /// <param name="checkTask"></param>
        /// <param name="checkTimeout"></param>
        /// <param name="checkInterval"></param>
        /// <param name="ct"></param>
        /// <param name="throwTimeoutException"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static async Task<bool> WaitAsync(Func<Task<bool>> checkTask, int checkTimeout, int checkInterval = 1000, CancellationToken ct = default, bool throwTimeoutException = true)
        {
            // Both int arguments are milliseconds.
            return await WaitAsync(checkTask, TimeSpan.FromMilliseconds(checkTimeout), TimeSpan.FromMilliseconds(checkInterval), ct, throwTimeoutException);
        }
        /// <summary>
        /// 指定时间，checkTask返回true
        /// </summary>
        /// <param name="checkTask"></param>
        /// <param name="checkTimeout"></param>
        /// <param name="checkInterval"></param>
        /// <param name="ct"></param>
        /// <param name="throwTimeoutException"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static async Task<bool> WaitAsync(Func<bool> checkTask, TimeSpan checkTimeout, TimeSpan checkInterval, CancellationToken ct = default, bool throwTimeoutException = true)
        {
            // A null delegate is rejected before any waiting starts.
            if (checkTask is null)
            {
                throw new ArgumentNullException(nameof(checkTask));
            }
            // The synchronous predicate runs on the thread pool, so a blocking check does not hold
            // the caller's thread. If ct is cancelled before a poll starts, that poll ends as
            // cancelled.
            return await WaitAsync((CancellationToken w) => Task.Run(checkTask, ct), checkTimeout, checkInterval, ct, throwTimeoutException);
        }
        /// <summary>
        /// 指定时间，checkTask返回true
        /// </summary>
        /// <param name="checkTask"></param>
        /// <param name="checkTimeout"></param>
        /// <param name="checkInterval"></param>
        /// <param name="ct"></param>
        /// <param name="throwTimeoutException"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static async Task<bool> WaitAsync(Func<bool> checkTask, int checkTimeout, int checkInterval = 1000, CancellationToken ct = default, bool throwTimeoutException = true)
        {
            // Both int arguments are milliseconds.
            return await WaitAsync(checkTask, TimeSpan.FromMilliseconds(checkTimeout), TimeSpan.FromMilliseconds(checkInterval), ct, throwTimeoutException);
        }
        /// <summary>
        /// 延迟毫秒数
        /// </summary>
        /// <param name="millisecondsDelay"></param>
        /// <param name="throwException"></param>
        /// <returns></returns>
        public static async Task DelayAsync(int millisecondsDelay, CancellationToken cancellationToken = default, bool throwException = false)
        {
            // By default any failure of the delay is swallowed, so cancellation just ends the
            // pause early and the caller carries on.
            try
            {
                // Besides cancellation, Task.Delay throws ArgumentOutOfRangeException for a
                // negative value other than -1. With throwException false, that error is swallowed
                // too and the method returns immediately.
                await Task.Delay(millisecondsDelay, cancellationToken);
            }
            catch
            {
                if (throwException)
                {
                    // Rethrowing with bare throw keeps the original exception type, such as
                    // TaskCanceledException, and its stack trace.
                    throw;
                }
            }
        }
    }
}
