/*
 * Calls the given action synchronously on the reporting thread for each reported value.
 */
using System;

namespace CYRORIO.DataProvider.Services;

public class ProgressLight<T> : IProgress<T>
{
    private readonly Action<T> _action;

    public ProgressLight(Action<T> action)
    {
        _action = action;
    }

    public void Report(T value)
    {
        _action(value);
    }
}
