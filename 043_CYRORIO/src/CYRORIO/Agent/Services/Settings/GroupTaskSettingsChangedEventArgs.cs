/*
 * Hands group task settings data and an optional group task GUID to handlers of a settings-changed
 * event; both are fixed once the constructor runs.
 */
using System;

namespace CYRORIO.Agent.Services.Settings
{
    using CYRORIO.Agent.Models;

    public class GroupTaskSettingsChangedEventArgs : EventArgs
    {
        public GroupTaskSettingsChangedEventArgs(GroupTaskSettingsResponseData data, Guid? groupTaskGuidForceMode)
        {
            Data = data;
            GroupTaskGuidForceMode = groupTaskGuidForceMode;
        }

        public GroupTaskSettingsResponseData Data { get; private set; }

        /// <summary>
        /// Null when the raiser passed no GUID.
        /// </summary>
        public Guid? GroupTaskGuidForceMode { get; private set; }
    }
}
