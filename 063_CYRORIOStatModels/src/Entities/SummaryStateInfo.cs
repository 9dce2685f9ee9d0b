/*
 * Defines the parts of the summary. SummaryStateInfo holds one area's title, state, value,
 * description and optional key/value extras, and SummaryState supplies the string constants that
 * State is compared with. ComputerState uses plain string equality, so State must hold exactly one
 * of these constants to be recognized.
 */
using Nest;
using System;

namespace CYRORIO.Stat.Models.Entities {
    public class KeyValueData{
        private string key = default;
        private string value = default;

        [PropertyName("Key"), Keyword(Normalizer = "lowercase")]
        public string Key { get => key; set => key = value; }

        /// <summary>
        /// The setter writes this.value because the implicit setter parameter named value hides the
        /// field. The getter has no such parameter, so value there is the field.
        /// </summary>
        [PropertyName("Value"), Keyword(Normalizer = "lowercase")]
        public string Value { get => value; set => this.value = value; }
    }
    public class SummaryStateInfo {
        private string title = default;
        private string state = default;
        private string value = default;
        private string description = default;
        private KeyValueData[] extData = default;

        [PropertyName("Title"), Keyword(Normalizer = "lowercase")]
        public string Title { get => title; set => title = value; }

        [PropertyName("State"), Keyword(Normalizer = "lowercase")]
        public string State { get => state; set => state = value; }

        /// <summary>
        /// Same shadowing as KeyValueData.Value: the setter needs this.value to reach the field.
        /// </summary>
        [PropertyName("Value"), Keyword(Normalizer = "lowercase")]
        public string Value { get => value; set => this.value = value; }

        [PropertyName("Description"), Keyword(Normalizer = "lowercase")]
        public string Description { get => description; set => description = value; }

        [Nested]
        [PropertyName("ExtData")]
        public KeyValueData[] ExtData { get => extData; set => extData = value; }

        /// <summary>
        /// Starting at Pending means any area that is never updated keeps ComputerState at Pending.
        /// </summary>
        public SummaryStateInfo() {
            State = SummaryState.Pending;
        }

    }
    public static class SummaryState {
#pragma warning disable CS0618 // Type or member is obsolete
        public static string NotAvailable = $"{StatUtils.SS}{nameof(SummaryState)}{StatUtils.SA}{nameof(NotAvailable)}";
        public static string Alarm = $"{StatUtils.SS}{nameof(SummaryState)}{StatUtils.SA}{nameof(Alarm)}";
        public static string Warning = $"{StatUtils.SS}{nameof(SummaryState)}{StatUtils.SA}{nameof(Warning)}";
        public static string OK = $"{StatUtils.SS}{nameof(SummaryState)}{StatUtils.SA}{nameof(OK)}";
        public static string Pending = $"{StatUtils.SS}{nameof(SummaryState)}{StatUtils.SA}{nameof(Pending)}";
#pragma warning restore CS0618 // Type or member is obsolete
    }
}
