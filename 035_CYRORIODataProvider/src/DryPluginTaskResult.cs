namespace CYRORIO.DataProvider
{
    using CYRORIO.Plugin.Base.Models;
    using CYRORIO.Utils;

    using System;
    using System.Diagnostics;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Keeps one last-hash per instance, so one instance must serve one result stream.
    /// </summary>
    public class DryPluginTaskResult
    {
        private string? _lastResultDataHash;
        private readonly JsonSerializerOptions _serializerOptions;

        /// <summary>
        /// Timer to dry the presentation of the same data results.
        /// The purpose of every three hours to records them in full
        /// to isolated issues with undetectable synchronisation operations.
        /// </summary>
        private readonly Stopwatch _stopwatch;

        public DryPluginTaskResult()
        {
            this._serializerOptions = new JsonSerializerOptions {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            };
            this._stopwatch = new Stopwatch();
        }

        /// <summary>
        /// Serializes <see cref="PluginTaskResult"/> with a data DRY. 
        /// </summary>
        /// <param name="value"><see cref="PluginTaskResult"/> instance.</param>
        /// <returns>Json string that represents specified <see cref="PluginTaskResult"/>.</returns>
        public string CreatePluginTaskResultString(PluginTaskResult value)
        {
            var data = DRYEnvelop.Create(value.Data);
            // A repeat of the previous data is sent with Data null and only the hash, except once
            // the timer reaches three hours, when the full data is sent and the timer restarted.
            if (data.DRY.Hash == this._lastResultDataHash) {
                if (this._stopwatch.Elapsed >= TimeSpan.FromHours(3)) {
                    this._stopwatch.Restart();
                } else {
                    data.DRY.Data = null;
                }
            } else {
                this._lastResultDataHash = data.DRY.Hash;
                // The timer starts on the first distinct result and is not reset by later changes,
                // so the three hours run from that first start or the last full resend of a
                // repeat.
                if (!this._stopwatch.IsRunning) {
                    this._stopwatch.Start();
                }
            }
            // WhenWritingNull drops the nulled Data field altogether in short form.
            return JsonSerializer.Serialize(new PluginTaskResult(data) {
                Actual = value.Actual,
                AuditText = value.AuditText,
                Guid = value.Guid,
                StorageGuid = value.StorageGuid,
                Time = value.Time
            }, this._serializerOptions);

        }
    }
}
