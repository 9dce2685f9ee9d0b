/*
 * Runs a synchronous action on every item of a sequence in parallel and collects each failure
 * instead of letting it end the loop. The collected exceptions come back as an array, and a
 * TaskCanceledException from an item is dropped rather than reported.
 */
namespace CYRORIO.Utils.Extensions
{
    /// <summary>
    /// 集合扩展方法类
    /// </summary>
    public static class EnumerableExtension
    {
        /// <summary>
        /// 并行执行相同的工作，等待完成
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="work"></param>
        /// <param name="paralleloption"></param>
        /// <returns></returns>
        public static async Task<Exception[]> ForEachAsync<T>(this IEnumerable<T> source, Action<T, CancellationToken> work, ParallelOptions? paralleloption = null)
        {
            List<Exception> exceptions = [];
            object countLock = new();
            // LongCount enumerates source once here, and Parallel.ForEachAsync enumerates it
            // again, so the sequence must yield the same items both times.
            long count = source.LongCount();
            // A caller's options are used as given; otherwise at most Environment.ProcessorCount
            // items run at once.
            paralleloption ??= new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount };
            await Parallel.ForEachAsync(source, paralleloption, (x, ct) =>
            {
                try
                {
                    work(x, ct);
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // Workers add at the same time and List is not thread-safe, so every Add is
                    // locked.
                    lock (exceptions)
                    {
                        exceptions.Add(ex);
                    }
                }
                finally
                {
                    // Runs on success and on failure alike, so count reaches zero once every item
                    // has finished.
                    lock (countLock)
                        count--;
                }
                return ValueTask.CompletedTask;
            });
            // Polls every 100 ms until count reaches zero or the options' token is cancelled.
            while (count > 0)
            {
                if (paralleloption != null && paralleloption.CancellationToken != null && paralleloption.CancellationToken.IsCancellationRequested == true)
                    break;
                await Task.Delay(100);
            }
            // An empty array means no item failed.
            return ([.. exceptions]);
        }
    }
}
