/*
 * Defines the common alert model: an identifier, type, state, title, message, a JSON string in
 * Data, and a begin time, with defaults for type and state. It holds camel-case JSON settings that
 * the detail subclasses use to serialize their typed detail into Data. It offers two ways to build
 * a derived alert from an existing one: a JSON round trip, or a property copy through CopyTo
 * followed by reflection that fills a Detail property from the copied Data string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace CYRORIO.Alert.Models.Base
{
    /// <summary>
    /// Base class (most common) for alerts<see cref="IAlertBase"/>
    /// </summary>
    public class AlertBase : IAlertBase
    {
        /// <summary>
        /// A new alert reports the name of AlertType.None as its type and AlertState.Warning as its
        /// state until they are set.
        /// </summary>
        private string _type = AlertType.None.ToString();
        private string _state = AlertState.Warning;

        public AlertBase()
        {

        }

        /// <summary>
        /// Camel-case naming means a detail property such as MinDuration is written to Data as
        /// minDuration.
        /// </summary>
        public static readonly JsonSerializerSettings JsonSerializeOptions = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        public string AlertId { get; set; }
        public string Type { get => _type; set => _type = value; }
        public string State { get => _state; set => _state = value; }
        public string Title { get; set; }
        public string Message { get; set; }
        public virtual string Data { get; set; }
        public DateTime BeginUtcTime { get; set; }

        /// <summary>
        /// Copy all the IAlertBase property values int he newAlert.
        /// </summary>
        public virtual void CopyTo(IAlertBase alert)
        {
            alert.AlertId = AlertId;
            alert.Type = Type;
            alert.State = State;
            alert.Title = Title;
            alert.Message = Message;
            alert.Data = Data;
            alert.BeginUtcTime = BeginUtcTime;
        }

        /// <summary>
        /// Copy to a new instance of alert.
        /// </summary>
        public static TAlert CreateFromBase<TAlert>(AlertBase alert) where TAlert : AlertBase, new()
        {
            // The new TAlert is built from the serialized JSON of the source, so it shares no
            // object references with it. Only values whose JSON names match members of TAlert are
            // carried over.
            return JsonConvert.DeserializeObject<TAlert>(JsonConvert.SerializeObject(alert, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.All }));
        }

        /// <summary>
        /// Copy to a new instance of alert.
        /// </summary>
        public static TAlert CreateFromBase<TAlert, TDetail>(AlertBase alert) where TAlert : AlertBase, new()
        {
            var newAlert = new TAlert();
            alert.CopyTo(newAlert);
            // TAlert must have a public, settable property named exactly "Detail" that accepts
            // TDetail. Otherwise GetProperty returns null and this line throws.
            typeof(TAlert).GetProperty("Detail").SetValue(newAlert, JsonConvert.DeserializeObject<TDetail>(newAlert.Data));
            return newAlert;
        }
    }
}
