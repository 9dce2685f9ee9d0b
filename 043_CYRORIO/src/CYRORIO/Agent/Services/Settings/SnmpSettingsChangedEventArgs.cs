/*
 * Hands a fresh SNMP settings response to handlers of a settings-changed event.
 */
using System;

namespace CYRORIO.Agent.Services.Settings
{
    using CYRORIO.Agent.Models;

    public class SnmpSettingsChangedEventArgs : EventArgs
    {
        public SnmpSettingsChangedEventArgs(SnmpSettingsResponseData data)
        {
            Data = data;
        }

        /// <summary>
        /// Set once by the constructor; handlers can only read it.
        /// </summary>
        public SnmpSettingsResponseData Data { get; private set; }

        public Guid? GroupTaskGuidForceMode { get; private set; }
    }
}
