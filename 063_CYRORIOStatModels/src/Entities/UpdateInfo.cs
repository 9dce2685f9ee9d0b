using System;
using System.Collections.Generic;
using CYRORIO.Stat.Models.Attributes;

namespace CYRORIO.Stat.Models.Entities
{
    /// <summary>
    /// Contains update metadata
    /// </summary>
    [StatType("update", true, false)]
    public class UpdateInfo
    {
        /// <summary>
        /// Article Unique Identifier
        /// </summary>
        [Nest.PropertyName("KB")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string KB { get; set; }

        /// <summary>
        /// Update display name
        /// </summary>
        [Nest.PropertyName("Title")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Title { get; set; }

        /// <summary>
        /// Who installed the update
        /// </summary>
        [Nest.PropertyName("InstalledBy")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string InstalledBy { get; set; }

        /// <summary>
        /// When was the update installed
        /// </summary>
        [Nest.PropertyName("InstalledOn")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string InstalledOn { get; set; }

        /// <summary>
        /// Update size in bytes
        /// </summary>
        [Nest.PropertyName("Size")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Size { get; set; }

        /// <summary>
        /// Status can be:
        /// Installing, Installed, Not Approved, Not Downloaded, Downloaded, Failed, Needs a reboot
        /// </summary>
        [Nest.PropertyName("Status")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Status { get; set; }

        /// <summary>
        /// Information about the update
        /// </summary>
        [Nest.PropertyName("Description")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Description { get; set; }

        /// <summary>
        /// If this update is a beta version
        /// </summary>
        [Nest.PropertyName("IsBeta")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string IsBeta { get; set; }

        /// <summary>
        /// Whether the update is downloaded on this device
        /// </summary>
        [Nest.PropertyName("IsDownloaded")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string IsDownloaded { get; set; }

        /// <summary>
        /// Whether the update is hidden or not
        /// </summary>
        [Nest.PropertyName("IsHidden")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string IsHidden { get; set; }

        /// <summary>
        /// Whether the update is installed or not
        /// </summary>
        [Nest.PropertyName("IsInstalled")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string IsInstalled { get; set; }

        /// <summary>
        /// Whether the update is mandatory or not
        /// </summary>
        [Nest.PropertyName("IsMandatory")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string IsMandatory { get; set; }

        /// <summary>
        /// Whether the update can be uninstalled or not
        /// </summary>
        [Nest.PropertyName("IsUninstallable")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string IsUninstallable { get; set; }

        /// <summary>
        /// The type of update: software, driver
        /// </summary>
        [Nest.PropertyName("Type")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Type { get; set; }

        /// <summary>
        /// Priority: Normal, High, Low, Extra
        /// </summary>
        [Nest.PropertyName("DownloadPriority")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string DownloadPriority { get; set; }

        /// <summary>
        /// Whether the update requires a reboot or not
        /// </summary>
        [Nest.PropertyName("RebootRequired")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string RebootRequired { get; set; }

        /// <summary>
        /// Whether the update exists on the machine
        /// </summary>
        [Nest.PropertyName("IsPresent")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string IsPresent { get; set; }

        /// <summary>
        /// Whether the update will be selected automatically
        /// </summary>
        [Nest.PropertyName("AutoSelection")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string AutoSelection { get; set; }

        /// <summary>
        /// Whether the update will download automatically
        /// </summary>
        [Nest.PropertyName("AutoDownload")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string AutoDownload { get; set; }

        /// <summary>
        /// Update unique identifier
        /// </summary>
        [Nest.PropertyName("UpdateID")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string UpdateID { get; set; }

        /// <summary>
        /// Categories of this update
        /// </summary>
        [Nest.PropertyName("Categories")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public List<string> Categories { get; set; } = new List<string>();

        /// <summary>
        /// The severity of this update if available.
        /// </summary>
        [Nest.PropertyName("Severity")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Severity { get; set; }

        /// <summary>
        /// Gets date and time in GMT of most recent change made to an update's deployment
        /// </summary>
        [Nest.Date(Name = "LastDeploymentChangeTimeUTC", Format = "strict_date_optional_time")]
        public DateTime LastDeploymentChangeTimeUTC { get; set; }
    }
}
