namespace CYRORIO.Plugin.Base.Models
{
    /// <summary>
    /// Common root of every report, so each one can be matched back to the request that started the
    /// task.
    /// </summary>
    public abstract class ReportMessageBase
    {
        public ReportMessageBase(Guid taskGuid)
        {
            // TaskGuid is stored as given, so an empty guid is kept as is.
            TaskGuid = taskGuid;
        }

        /// <summary>
        /// Refers to same guid that has been used to send the initial request
        /// </summary>
        public Guid TaskGuid { get; set; }
    }
}
