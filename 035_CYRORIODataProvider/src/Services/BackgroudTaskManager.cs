/*
 * Runs fire-and-forget background work with at most 32 tasks at once. Each task is pushed as an
 * observable into a subject that is merged with that concurrency limit. Every task gets a token
 * linked to both the caller's token and a manager-wide token, so disposal cancels all of them. The
 * merged stream becomes a monitor task that completes once the subject is completed and all queued
 * tasks end, and Dispose waits on it for up to five seconds.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.Plugin.Base.Wrappers;

namespace CYRORIO.DataProvider.Services;

public class BackgroudTaskManager : IBackgroudTaskManager, IDisposable
{
    private readonly LoggerWrapper _logger;
    private readonly int maxConcurrentBackgroudTasks = 32;
    private readonly TimeSpan gracefulShutdownTimeout = TimeSpan.FromSeconds(5);
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    private readonly Subject<IObservable<Unit>> _subjectManagedTasks = new();
    private readonly Task _managedTaskCompletionMonotorTask;

    public BackgroudTaskManager(LoggerWrapper logger)
    {
        _logger = logger;
        // DefaultIfEmpty stops ToTask from faulting for lack of elements when the subject
        // completes before any task was added.
        _managedTaskCompletionMonotorTask = _subjectManagedTasks.Merge(maxConcurrentBackgroudTasks).DefaultIfEmpty(Unit.Default).ToTask();
    }

    public void Add(Func<CancellationToken, Task> func, CancellationToken cancellationToken)
    {
        try
        {
            // Merge subscribes only when a slot is free, so func is not called until then.
            // Observable.Using disposes the linked token source when that task's observable ends.
            _subjectManagedTasks.OnNext(Observable.Using(
                () => CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellationTokenSource.Token),
                linked => RunManagedTask(linked.Token).ToObservable()
            ));
        }
        catch (ObjectDisposedException)
        {
            _logger.LogDebug($"{nameof(BackgroudTaskManager)} shutting down.. cannot add a task");
        }

        async Task RunManagedTask(CancellationToken linkedToken)
        {
            Task? task = null;
            try
            {
                task = func(linkedToken);
                _logger.LogTrace($"{nameof(BackgroudTaskManager)} task#{task.Id}...");
                await task;
                _logger.LogTrace($"{nameof(BackgroudTaskManager)} task#{task.Id} -> {task.Status}");
            }
            catch (Exception e)
            {
                _logger.LogError($"{nameof(BackgroudTaskManager)} task#{task?.Id} -> {task?.Status}: {e.Message}");
            }
        }
    }

    #region IDisposable

    private bool disposedValue;

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                // Completing the subject first lets the monitor finish once running tasks end.
                // Cancelling then signals those tasks to stop.
                _subjectManagedTasks.OnCompleted();
                _cancellationTokenSource.Cancel();

                // A timeout is only logged, and disposal continues either way.
                if (_managedTaskCompletionMonotorTask.Wait(gracefulShutdownTimeout))
                    _logger.LogDebug($"{nameof(BackgroudTaskManager)} shutdown: OK");
                else
                    _logger.LogDebug($"{nameof(BackgroudTaskManager)} shutdown: Timeout {gracefulShutdownTimeout}");

                _cancellationTokenSource.Dispose();
                _subjectManagedTasks.Dispose();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
