namespace CYRORIO.Utils.Helpers
{
    public static partial class TaskHelper
    {
        /// <summary>Runs the task with a time limit; throws TimeoutException when it is not done in time.</summary>
        public static async Task<T> WaitAsync<T>(Func<CancellationToken, Task<T>> task, TimeSpan timeout, CancellationToken ct = default)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            var work = task(cts.Token);
            var done = await Task.WhenAny(work, Task.Delay(timeout, cts.Token));
            if (done != work)
            {
                ct.ThrowIfCancellationRequested();
                cts.Cancel();
                throw new TimeoutException();
            }
            cts.Cancel();
            return await work;
        }

        /// <summary>Runs the task with a time limit, then waits until the check returns true.</summary>
        public static async Task<T> WaitAndExecAsync<T>(Func<CancellationToken, Task<T>> task, TimeSpan taskTimeout, Func<CancellationToken, Task<bool>> checkTask, TimeSpan checkTimeout, TimeSpan checkInterval, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(checkTask);
            var result = await WaitAsync(task, taskTimeout, ct);
            await WaitAsync(checkTask, checkTimeout, checkInterval, ct);
            return result;
        }
    }
}
