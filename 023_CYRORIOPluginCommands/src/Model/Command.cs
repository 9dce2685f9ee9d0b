/*
 * The command envelope handed to plugins: an ID, an optional async ID and named string parameters,
 * plus runtime-only members marked JsonIgnore that are neither written nor read as JSON. Builder
 * methods return the same instance so calls chain, and the registration methods write into the
 * static lists of Permissions. ToString writes camelCase JSON and Extract reads it back
 * case-insensitively, so the serialized members round-trip.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Text.Unicode;
using System.Text.Json.Serialization;
using CYRORIO.Plugin.Base.Wrappers;

namespace CYRORIO.Plugin.Commands.Model
{
    /// <summary>
    /// The SelfProcessing members are aliases with the same numeric values as the Immediate ones,
    /// so no switch or comparison can tell them apart.
    /// </summary>
    public enum LaunchType
    {
        Undefined,
        Sync,
        SyncImmediate,
        Async,
        AsyncImmediate,
        RELAY,
        Local,
        SyncSelfProcessing = SyncImmediate,
        AsyncSelfProcessing = AsyncImmediate
    }

    [Serializable]
    public partial class Command
    {
        /// <summary>
        /// Extract holds this lock while deserializing, so only one Command is parsed at a time in
        /// the process.
        /// </summary>
        static public object _ToCommandLocker = new object();

        public string Id { get; set; }
        public string AsyncID { get; set; }
        public List<Parameter> Parameters { get; set; }
        [JsonIgnore]
        public DateTime IncomingTime { get; internal set; }
        [JsonIgnore]
        public Guid TaskID { get; set; }
        [JsonIgnore]
        public LaunchType LaunchType { get; set; }
        [JsonIgnore]
        public string InnerID { get; }
        [JsonIgnore]
        public string UnitedID
        {
            get
            {
                string type = "UNDEFINED";

                switch (LaunchType)
                {
                    case LaunchType.Sync: type = "SYNC"; break;
                    case LaunchType.SyncImmediate: type = "SYNC IMMEDIATE"; break;
                    case LaunchType.Async: type = "ASYNC"; break;
                    case LaunchType.AsyncImmediate: type = "ASYNC IMMEDIATE"; break;
                }

                return $"[ __ {InnerID} {type} {Id}]";
            }
        }
        [JsonIgnore]
        public PrivateData PrivateData { get; set; }
        [JsonIgnore]
        public bool MeaningfulResponse { get; set; }
        [JsonIgnore]
        public PluginTaskContextWrapper ExternalContext { get; set; }
        [JsonIgnore]
        public CancellationToken CancellationToken { get; set; }
        [JsonIgnore]
        public string AuditText
        {
            get
            {
                string txt = null;
                try
                {
                    if (Permissions.AuditIdList.Contains(Id))
                        txt = Id + " command called. Parameters: " + AuditParametersString;
                }
                catch
                {
                }
                return txt;
            }
        }
        [JsonIgnore]
        public string AuditParametersString
        {
            get
            {
                string parameters = null;
                foreach (var item in Parameters)
                    if (!string.IsNullOrEmpty(item.Value))
                    {
                        string s = item.Value;
                        // A value longer than 128 characters is cut to 125 plus "...", so a
                        // 200-character value becomes exactly 128. Truncation happens before
                        // masking.
                        if (s.Length > 128) s = s.Substring(0, 125) + "...";
                        parameters += $"[{item.Name}:{ExcludeSecureData(s)}]";
                    }

                return parameters ?? string.Empty;
            }
        }

        /// <summary>
        /// Replaces each character between quotes with '*' and keeps the quote marks, so pass 'abc'
        /// becomes pass '***'. Single and double quote states toggle independently, and an unclosed
        /// quote masks everything after it.
        /// </summary>
        private string ExcludeSecureData(string inStr)
        {
            if (string.IsNullOrEmpty(inStr)) return string.Empty;

            var outStr = string.Empty;
            bool inSingleQuotes = false;
            bool inDoubleQuotes = false;
            for (int i = 0; i < inStr.Length; i++)
            {
                if (inStr[i] == '\'')
                {
                    if (inSingleQuotes) inSingleQuotes = false; else inSingleQuotes = true;
                    outStr += inStr[i].ToString();
                }
                else if (inStr[i] == '"')
                {
                    if (inDoubleQuotes) inDoubleQuotes = false; else inDoubleQuotes = true;
                    outStr += inStr[i].ToString();
                }
                else if (inSingleQuotes | inDoubleQuotes)
                {
                    outStr += "*";
                }
                else
                {
                    outStr += inStr[i].ToString();
                }
            }
            return outStr;
        }

        /// <summary>
        /// Adds Id to Permissions.PassiveIdList so that Check treats the command as passive. AddId
        /// must be called first or this throws, and calling it again adds no duplicate.
        /// </summary>
        public Command RegAsPassive()
        {
            if (string.IsNullOrEmpty(Id)) throw new Exception("An ID must be specified first");
            if (!Permissions.PassiveIdList.Contains(Id))
                Permissions.PassiveIdList.Add(Id);
            return this;
        }

        public Command RegAsAudit()
        {
            if (string.IsNullOrEmpty(Id)) throw new Exception("An ID must be specified first");
            if (!Permissions.AuditIdList.Contains(Id))
                Permissions.AuditIdList.Add(Id);
            return this;
        }

        /// <summary>
        /// Trims and upper-cases both names before comparing, so " timeout " finds "Timeout". When
        /// names repeat, the first match wins; no match throws ParameterNotFoundException.
        /// </summary>
        public Parameter Find(string parameterName)
        {
            foreach (var item in Parameters)
                if (parameterName.ToUpper().Trim() == item.Name.ToUpper().Trim())
                    return item;
            throw new ParameterNotFoundException("Parameter name: " + parameterName);
        }

        public Parameter FindWithoutException(string parameterName)
        {
            try
            {
                foreach (var item in Parameters)
                    if (parameterName.ToUpper().Trim() == item.Name.ToUpper().Trim())
                        return item;
            }
            catch
            {
            }
            return null;
        }

        public Command AddId(string commandId)
        {
            Id = commandId; return this;
        }

        public Command Add(string parameterName, string value)
        {
            Parameters.Add(Parameter.Create(parameterName, value));
            return this;
        }

        public Command Add(Parameter parameter)
        {
            Parameters.Add(parameter);
            return this;
        }


        /// <summary>
        /// Serializes the members that are not JsonIgnore-marked, using camelCase names. A call to
        /// ToString() with no argument binds here with writeIndented set to false.
        /// </summary>
        public string ToString(bool writeIndented = false)
        {
            JsonSerializerOptions options = new JsonSerializerOptions();
            options.WriteIndented = writeIndented;
            options.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
            options.Encoder = System.Text.Encodings.Web.JavaScriptEncoder.Create(UnicodeRanges.All); // suppress escaping events for cyrylic in .net core 3

            string jsonString = JsonSerializer.Serialize(this, options);
            return jsonString;
        }

        /// <summary>
        /// Case-insensitive property matching is what lets ToString's camelCase names bind back. A
        /// parse failure and a literal null result both become IncorrectParameterFormatException.
        /// </summary>
        public static Command Extract(string json)
        {
            lock (_ToCommandLocker)
            {
                Command cmd;
                try
                {
                    cmd = JsonSerializer.Deserialize<Command>(
                        json,
                        new JsonSerializerOptions { PropertyNameCaseInsensitive = true }
                    );
                }
                catch (Exception ex)
                {
                    throw new IncorrectParameterFormatException("Command deserialization error", ex);
                }

                if (cmd == null) throw new IncorrectParameterFormatException("Command deserialization result is null");

                return cmd;
            }
        }

        /// <summary>
        /// parameters[0], when non-empty, is command JSON, and parameters[1] is the permissions
        /// string. With no arguments, the result is a passive "ScheduledCall" or "GetInfo" command
        /// chosen by scheduleMode, and its JSON is returned as incomingParameterCommand.
        /// </summary>
        public static void Extract(bool scheduleMode,
            string[] parameters,
            out string incomingParameterCommand,
            out string incomingParameterPermissions,
            out Command command)
        {
            command = new Command(scheduleMode ? "ScheduledCall" : "GetInfo").RegAsPassive();
            incomingParameterCommand = command.ToString();
            incomingParameterPermissions = null;

            if (parameters != null && parameters?.Length > 0)
            {
                if (parameters.Length > 0 && !string.IsNullOrEmpty(parameters[0]))
                    incomingParameterCommand = parameters[0];

                if (parameters.Length > 1)
                    incomingParameterPermissions = parameters[1];

                command = Command.Extract(incomingParameterCommand);
            }
        }

    }
}
