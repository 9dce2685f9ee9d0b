/*
 * Event data that carries one PluginCommand, set once in the constructor and read-only to handlers
 * afterward.
 */
using CYRORIO.Plugin.Manager.Models;
using System;

namespace CYRORIO.Plugin.Manager.EventArgs;

public class PluginCommandEventArgs : System.EventArgs
{
    #region Constructor
    public PluginCommandEventArgs(PluginCommand command)
    {
        Command = command;
    }
    #endregion

    #region Properties
    public PluginCommand Command { get; private set; }
    #endregion
}
