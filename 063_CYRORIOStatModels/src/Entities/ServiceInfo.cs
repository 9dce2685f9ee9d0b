/*
 * Records the state of one system service as a flat document tagged with StatType "service". Its
 * five string fields are keywords with the lowercase normalizer, so they match as whole values
 * rather than as analyzed words. ExitCode and ProcessId are mapped as 32-bit integers.
 */
using Nest;
using CYRORIO.Stat.Models.Attributes;

namespace CYRORIO.Stat.Models.Entities {
    [StatType("service")]
    public class ServiceInfo {
        private string name = default;
        private string displayName = default;
        private int exitCode = default;
        private int processId = default;
        private string startMode = default;
        private string state = default;
        private string status = default;

        [PropertyName("Name"), Keyword(Normalizer = "lowercase")]
        public string Name {
            get => name;
            set => name = value;
        }

        [PropertyName("DisplayName"), Keyword(Normalizer = "lowercase")]
        public string DisplayName {
            get => displayName;
            set => displayName = value;
        }

        [Number(NumberType.Integer, Name = "ExitCode")]
        public int ExitCode {
            get => exitCode;
            set => exitCode = value;
        }

        /// <summary>
        /// ProcessId stays at the default 0 when the collector assigns nothing, and the index
        /// cannot tell that apart from a real value of 0.
        /// </summary>
        [Number(NumberType.Integer, Name = "ProcessId")]
        public int ProcessId {
            get => processId;
            set => processId = value;
        }

        [PropertyName("StartMode"), Keyword(Normalizer = "lowercase")]
        public string StartMode {
            get => startMode;
            set => startMode = value;
        }

        [PropertyName("State"), Keyword(Normalizer = "lowercase")]
        public string State {
            get => state;
            set => state = value;
        }

        [PropertyName("Status"), Keyword(Normalizer = "lowercase")]
        public string Status {
            get => status;
            set => status = value;
        }
    }
}
