/*
 * Carries the details of a started plugin task to event handlers: a task id, the plugin's data, an
 * async flag and optional string parameters. All values are set at construction and their setters
 * are private, so handlers can only read them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CYRORIO.Plugin.Base.Models;

namespace CYRORIO.Plugin.Manager.EventArgs
{
    public class PluginTaskStartedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Readonly, unlike the other fields, so the task id cannot change even inside this class.
        /// </summary>
        private readonly Guid _taskGuid;
        private PluginData _pluginData;
        private bool _asyncMode;
        private IReadOnlyDictionary<string, string> _parameters;
        private CancellationToken _cancellationToken;

        public PluginTaskStartedEventArgs(Guid taskGuid, PluginData pluginData, bool asyncMode, IReadOnlyDictionary<string, string> parameters = null)
        {
            this._taskGuid = taskGuid;
            this.PluginData = pluginData;
            this.AsyncMode = asyncMode;
            // May be null when the caller omits parameters; GetParameter allows for that.
            this.Parameters = parameters;
        }

        public Guid TaskGuid => this._taskGuid;

        public PluginData PluginData {
            get => this._pluginData;
            private set => this._pluginData = value;
        }

        public bool AsyncMode {
            get => this._asyncMode;
            private set => this._asyncMode = value;
        }

        public IReadOnlyDictionary<string, string> Parameters {
            get => this._parameters;
            private set => this._parameters = value;
        }

        public CancellationToken CancellationToken {
            get => this._cancellationToken;
            private set => this._cancellationToken = value;
        }

        /// <summary>
        /// Returns null when there is no parameter dictionary or the key is absent; with parameters
        /// null, GetParameter("x") gives null.
        /// </summary>
        public string GetParameter(string key)
        {
            if (this.Parameters == null || !this.Parameters.ContainsKey(key))
                return null;
            return this.Parameters[key];
        }
    }
}
