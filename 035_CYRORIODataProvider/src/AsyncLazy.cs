/*
 * Defers starting a task until Value is first read, runs the factory on the thread pool, and lets
 * the instance be awaited directly.
 */
using System;
using System.Threading.Tasks;

namespace CYRORIO.DataProvider;

public class AsyncLazy<T> : Lazy<Task<T>>
{
    public AsyncLazy(Func<T> valueFactory) :
        base(() => Task.Factory.StartNew(valueFactory))
    {
    }

    /// <summary>
    /// Unwrap flattens the Task&lt;Task&lt;T&gt;&gt; from StartNew, so awaiting yields T rather
    /// than the inner task.
    /// </summary>
    public AsyncLazy(Func<Task<T>> taskFactory) :
        base(() => Task.Factory.StartNew(taskFactory).Unwrap())
    {
    }

    public System.Runtime.CompilerServices.TaskAwaiter<T> GetAwaiter() { return Value.GetAwaiter(); }
}
