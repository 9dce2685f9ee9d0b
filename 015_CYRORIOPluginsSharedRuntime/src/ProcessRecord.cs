using CYRORIO.Stat.Models.Entities;
using System.Diagnostics;

namespace CYRORIO.Plugins.Shared.Runtime
{
    /// <summary>
    /// Holds two processor time readings of one process so a delta can be taken between them.
    /// </summary>
    public class ProcessRecord
    {
        /// <summary>
        /// C# with Process
        /// </summary>
        public Process? Process { get; set; }

        /// <summary>
        /// First time PC is collected
        /// </summary>
        public long TotalProcessorTimeFirst { get; set; }

        /// <summary>
        /// Second time PC is collected.
        /// </summary>
        public long TotalProcessorTimeSecond { get; set; }

        /// <summary>
        /// Process info collected from the API
        /// </summary>
        public ProcessRuntimeInfo? ProcessRuntimeInfo { get; set; }
    }
}
