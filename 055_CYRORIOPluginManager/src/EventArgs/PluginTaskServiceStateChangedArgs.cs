/*
 * Event data for a task service state transition, holding the state before and after the change as
 * two values fixed at construction.
 */
using CYRORIO.Plugin.Manager.Enums;
using System;

namespace CYRORIO.Plugin.Manager.EventArgs;

public class PluginTaskServiceStateChangedArgs : System.EventArgs
{
    #region Constructor
    public PluginTaskServiceStateChangedArgs(PluginTaskServiceState oldState, PluginTaskServiceState newState)
    {
        OldState = oldState;
        NewState = newState;
    }
    #endregion

    #region Properties

    public PluginTaskServiceState OldState { get; private set; }

    public PluginTaskServiceState NewState { get; private set; }

    #endregion
}
