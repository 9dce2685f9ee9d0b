using System;
using CYRORIO.Alert.Models.Base;

namespace CYRORIO.Stat.Models.Entities.Alerts
{
    /// <summary>
    /// Base of alert information
    /// </summary>
    public abstract class AlertInfoBase : IAlertBase, IComparable<IAlertBase>
    {
        /// <summary>
        /// Unique Identifier of the alert
        /// </summary>
        [Nest.PropertyName("AlertId")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string AlertId { get; set; }

        /// <summary>
        /// Type of the alert e.g. CPU, RAM, ...
        /// </summary>
        [Nest.PropertyName("Type")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Type { get; set; }

        /// <summary>
        /// Current state of the alert e.g Close, None, ...
        /// </summary>
        [Nest.PropertyName("State")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string State { get; set; }

        /// <summary>
        /// Title of the alert
        /// </summary>
        [Nest.PropertyName("Title")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Title { get; set; }

        /// <summary>
        /// Details of the alert
        /// </summary>
        [Nest.PropertyName("Message")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Message { get; set; }

        /// <summary>
        /// Other details in JSON format
        /// </summary>
        [Nest.PropertyName("Data")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Data { get; set; }

        /// <summary>
        /// Date and time in UTC time when the alert occurred
        /// </summary>
        [Nest.Date(Name = "BeginUtcTime", Format = "strict_date_optional_time")]
        public DateTime BeginUtcTime { get; set; }

        /// <summary>
        /// Protected so only subclasses such as AlertInfo and LiveAlertInfo can be created.
        /// </summary>
        protected AlertInfoBase()
        {
        }

        /// <summary>
        /// Used as a change check, not an ordering: the result is 0 when all seven shared fields
        /// match or other is null, otherwise -1. Subclasses extend it with their own fields.
        /// </summary>
        public virtual int CompareTo(IAlertBase other)
        {
            if (other == null)
                return 0;

            // BeginUtcTime must match exactly, ticks and Kind included, so the same instant stored
            // with a different precision counts as different.
            if (AlertId != other.AlertId
                || Type != other.Type
                || State != other.State
                || Title != other.Title
                || Message != other.Message
                || Data != other.Data
                || BeginUtcTime != other.BeginUtcTime)
                return -1;

            return 0;
        }

        /// <summary>
        /// Copies properties form the given <see cref="IAlertBase"/>
        /// </summary>
        public virtual void CopyFrom(IAlertBase alert)
        {
            // Overwrites all seven shared fields, nulls included. A null alert throws
            // NullReferenceException.
            AlertId = alert.AlertId;
            Type = alert.Type;
            State = alert.State;
            Title = alert.Title;
            Message = alert.Message;
            Data = alert.Data;
            BeginUtcTime = alert.BeginUtcTime;
        }

        /// <summary>
        /// Copies properties to the given <see cref="IAlertBase"/>
        /// </summary>
        public virtual void CopyTo(IAlertBase alert)
        {
            // The mirror of CopyFrom; both must list the same fields or a round trip loses data.
            alert.AlertId = AlertId;
            alert.Type = Type;
            alert.State = State;
            alert.Title = Title;
            alert.Message = Message;
            alert.Data = Data;
            alert.BeginUtcTime = BeginUtcTime;
        }
    }
}
