/*
 * Hands a settings response and an optional group task GUID to handlers of a settings-changed
 * event; the constructor fixes both values.
 */
using System;
using CYRORIO.Agent.Models;

namespace CYRORIO.Agent.Services.Settings
{
    public class SettingsChangedEventArgs : EventArgs
    {
        public SettingsChangedEventArgs(SettingsResponseData data, Guid? groupTaskGuidForceMode)
        {
            Data = data;
            GroupTaskGuidForceMode = groupTaskGuidForceMode;
        }

        public SettingsResponseData Data { get; private set; }

        public Guid? GroupTaskGuidForceMode { get; private set; }
    }
}
