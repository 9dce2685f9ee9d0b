namespace CYRORIO.Plugin.Base.Attributes
{
    /// <summary>
    /// Defines the schedule task attributes that will configure the plugin task to run with some kind of schedule after the host starts, this specific attribute has a schedule of 1 minute
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ScheduleEveryMinuteTaskAttribute : ScheduleTaskAttribute
    {
        /// <summary>
        /// Creates a schedule task that will ran every minute after host starts
        /// </summary>
        /// <param name="addStatData">Whether the wrapper service should always send the device stats to the cloud</param>
        /// <param name="useFastQueue">Whether this task will be stored as fast task queue, only use this with the to be completed task on start to not block the overall queue</param>
        /// <param name="alwaysForcedSend">Forcess the return message of this task to always be sent no matter its state at the moment, this is usefull on information that are frequently changed like network and OS</param>
        public ScheduleEveryMinuteTaskAttribute(bool addStatData = false, bool useFastQueue = false, bool alwaysForcedSend = false)
            : base(60, 600, addStatData, useFastQueue, alwaysForcedSend)
        {

        }
    }
}
