/*
 * Declares what a script runner exposes: timeout and prompt settings, three callbacks and three On
 * methods sharing one signature, setup and cleanup calls, a Run entry point, and an enum of output
 * kinds.
 */
using System;
using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.Plugins.Extensions.ScriptLauncher
{
    public interface IScriptLauncher
    {
        TimeSpan TimeOut { get; set; }
        string Promt { get; set; }
        Action<object, object, Command> NewResultCallback { get; set; }
        Action<object, object, Command> JobEndCallback { get; set; }
        Action<object, object, Command> JobErrorCallback { get; set; }
        void OnNewResult(object data, object rawData, Command command);

        void OnJobEnd(object data, object rawData, Command command);
        void OnJobError(object data, object rawData, Command command);
        void Initialization();
        void CloseOldProcesses();
        void Run(string script, Command command);
        bool DisableExitCode { get; set; }
    }

    /// <summary>
    /// Values have no explicit numbers, so they run from 0 for StdOut to 9 for Disconnected in
    /// declaration order.
    /// </summary>
    public enum ScriptOutDataType
    {
        StdOut,
        StdErr,
        End,
        Busy,
        Warning,
        InputWait,
        Undefined,
        TimeOutSettings,
        CommonSettings,
        Disconnected,
    }
}
