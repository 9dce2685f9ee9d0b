/*
 * Event data describing a finished plugin task: which task and plugin, whether it ran
 * asynchronously, its outcome and optional string parameters, all fixed at construction.
 */
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Manager.Models;
using System;
using System.Collections.Generic;

namespace CYRORIO.Plugin.Manager.EventArgs;

public class PluginTaskCompletedEventArgs : System.EventArgs
{
    #region Constructor
    public PluginTaskCompletedEventArgs(Guid taskGuid, PluginData pluginData, bool asyncMode, object result, bool error, Exception exception, IReadOnlyDictionary<string, string> parameters = null)
    {
        TaskGuid = taskGuid;
        PluginData = pluginData;
        AsyncMode = asyncMode;

        // A null result leaves Result null rather than wrapping it, so handlers must check Result
        // before using it.
        if (result != null)
            Result = new DynamicPluginTaskResult(result);

        Error = error;

        Exception = exception;

        // Parameters stays null when the caller omits the argument.
        Parameters = parameters;
    }
    #endregion

    #region Properties

    public Guid TaskGuid { get; }

    public PluginData PluginData { get; private set; }

    public bool AsyncMode { get; private set; }

    public DynamicPluginTaskResult Result { get; private set; }

    public bool Error { get; private set; }
    public Exception Exception { get; private set; }

    public IReadOnlyDictionary<string, string> Parameters { get; private set; }

    #endregion

    #region Methods

    public string GetParameter(string key)
    {
        // A null dictionary and an unknown key both yield null instead of throwing.
        if (Parameters == null || !Parameters.ContainsKey(key))
            return null;

        return Parameters[key];
    }

    #endregion
}
