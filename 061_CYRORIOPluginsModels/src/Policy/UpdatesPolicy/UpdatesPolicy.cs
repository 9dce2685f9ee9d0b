/*
 * Declares update category and severity enums and an update policy that adds filters and optional
 * timings to the common header.
 */
using System;
using System.Collections.Generic;

namespace CYRORIO.Plugins.Models.Policy.UpdatesPolicy
{
    /// <summary>
    /// CriticalUpdate is value zero, so an unset Categories field equals it.
    /// </summary>
    public enum Categories
    {
        CriticalUpdate,
        DefinitionUpdate,
        Driver,
        FeaturePack,
        SecurityUpdate,
        ServicePack,
        Tool,
        Update,
        UpdateRollup,
    }
    public enum SeverityLevel
    {
        /// <summary>
        /// Critical is value zero, so an unset SeverityLevel field equals it.
        /// </summary>
        Critical,
        Important,
        Moderate,
        Low,
        Unspecified,
    }
    /// <summary>
    /// Its three lists start empty, while the flag and the time spans start null.
    /// </summary>
    public class UpdatesPolicy : Policy.Common.Header
    {
        public List<Categories> Categories { get; set; } = new List<Categories>();
        public List<SeverityLevel> SeverityLevels { get; set; } = new List<SeverityLevel>();
        
        public List<string> ExcludeUpdates { get; set; } = new List<string>();

        public bool? WindowsLocalUpdates { get; set; }

        public TimeSpan? DeferInstall { get; set; }

        public TimeSpan? RebootTime { get; set; }

        public TimeSpan? NotifyUserBeforeRebootTime { get; set; }

    }
}
