/*
 * Enumerates the states a task can be reported as being in.
 */
namespace CYRORIO.Control.Models.Enums
{
    public enum TaskState
    {
        /// <summary>
        /// Listed first, so it equals zero and is the default value.
        /// </summary>
        None,
        Starting,
        Processing,
        Failure,
        Success,
        Aborted,
        Timeout,
        NotStarted,
    }
}
