/*
 * Describes one installed software package for indexing, tagged with StatType "software". All text
 * fields are whole-value keywords with the lowercase normalizer. CanUninstall is stored as a
 * numeric byte. DataDeleted is the flag the class exposes by implementing ISupportDataDeleted.
 */
using Nest;
using CYRORIO.Stat.Models.Attributes;
using CYRORIO.Stat.Models.Interfaces;

namespace CYRORIO.Stat.Models.Entities {
    [StatType("software")]
    public class SoftwareInfo : ISupportDataDeleted {
        private string identifyingNumber = default;
        private string name = default;
        private string description = default;
        private string vendor = default;
        private string version = default;
        /// <summary>
        /// canUninstall has no initializer, so it starts at the enum's zero value.
        /// </summary>
        private CanUninstall canUninstall;
        private string user = default;
        private string packageID = default;
        private string availableVersion = default;
        private string packageSource = default;
        private bool dataDeleted = default;

        [PropertyName("IdentifyingNumber"), Keyword(Normalizer = "lowercase")]
        public string IdentifyingNumber {
            get => identifyingNumber;
            set => identifyingNumber = value;
        }

        [PropertyName("Name"), Keyword(Normalizer = "lowercase")]
        public string Name {
            get => name;
            set => name = value;
        }

        [PropertyName("Description"), Keyword(Normalizer = "lowercase")]
        public string Description {
            get => description;
            set => description = value;
        }

        [PropertyName("Vendor"), Keyword(Normalizer = "lowercase")]
        public string Vendor {
            get => vendor;
            set => vendor = value;
        }

        [PropertyName("Version"), Keyword(Normalizer = "lowercase")]
        public string Version {
            get => version;
            set => version = value;
        }

        /// <summary>
        /// The byte mapping holds -128 to 127, so any CanUninstall value written as a number must
        /// stay in that range or indexing the document fails.
        /// </summary>
        [Number(NumberType.Byte, Name = "CanUninstall")]
        public CanUninstall CanUninstall {
            get => canUninstall;
            set => canUninstall = value;
        }

        [PropertyName("User"), Keyword(Normalizer = "lowercase")]
        public string User {
            get => user;
            set => user = value;
        }

        [PropertyName("PackageID"), Keyword(Normalizer = "lowercase")]
        public string PackageID {
            get => packageID;
            set => packageID = value;
        }

        /// <summary>
        /// AvailableVersion and Version are compared as keywords, so "10.0" sorts before "9.0" as
        /// text and not as a number.
        /// </summary>
        [PropertyName("AvailableVersion"), Keyword(Normalizer = "lowercase")]
        public string AvailableVersion {
            get => availableVersion;
            set => availableVersion = value;
        }

        [PropertyName("PackageSource"), Keyword(Normalizer = "lowercase")]
        public string PackageSource {
            get => packageSource;
            set => packageSource = value;
        }

        /// <summary>
        /// NullValue = false makes an explicit JSON null in this field index as false. Values
        /// written from this class are never null, because the property is a non-nullable bool.
        /// </summary>
        [Boolean(Name = "DataDeleted", NullValue = false)]
        public bool DataDeleted { get => dataDeleted; set => dataDeleted = value; }
    }
}
