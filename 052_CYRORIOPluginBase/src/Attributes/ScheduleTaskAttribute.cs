namespace CYRORIO.Plugin.Base.Attributes
{
    /// <summary>
    /// Defines the schedule task attributes that will configure the plugin task to run with some kind of schedule after the host starts
    /// Use this attribute to configure your plugin task to create a custom scheduled mechanism
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ScheduleTaskAttribute : Attribute
    {
        /// <summary>
        /// Create a schedule task that will ran with a custom schedule
        /// </summary>
        /// <param name="delayTimeInSeconds">How many seconds this task will wait after to start to execute the actions</param>
        /// <param name="deadLineInSeconds">How many seconds this task will wait for the execution before considering it a failure</param>
        /// <param name="addStatData">Whether the wrapper service should always send the device stats to the cloud</param>
        /// <param name="useFastQueue">Whether this task will be stored as fast task queue, only use this with the to be completed task on start to not block the overall queue</param>
        /// <param name="alwaysForcedSend">Forcess the return message of this task to always be sent no matter its state at the moment, this is usefull on information that are frequently changed like network and OS</param>
        public ScheduleTaskAttribute(int delayTimeInSeconds, int deadLineInSeconds, bool addStatData = false, bool useFastQueue = false, bool alwaysForcedSend = false)
        {
            // The values are stored without checks; every preset passes a deadline ten times the
            // delay, for example 60 seconds gives 600, 600 gives 6000 and 3600 gives 36000.
            DelayTimeInSeconds = delayTimeInSeconds;
            DeadLineInSeconds = deadLineInSeconds;
            AddStatData = addStatData;
            // The three flags default to false, so a task only gets stats, the fast queue or
            // forced sending when it asks for them.
            UseFastQueue = useFastQueue;
            AlwaysForcedSend = alwaysForcedSend;
        }

        /// <summary>
        /// How many seconds this task will wait after to start to execute the actions
        /// </summary>
        public int DelayTimeInSeconds { get; private set; }

        /// <summary>
        /// How many seconds this task will wait for the execution before considering it a failure
        /// </summary>
        public int DeadLineInSeconds { get; private set; }

        /// <summary>
        /// Whether the wrapper service should always send the device stats to the cloud
        /// </summary>
        public bool AddStatData { get; private set; }

        /// <summary>
        /// Whether this task will be stored as fast task queue, only use this with the to be completed task on start to not block the overall queue
        /// </summary>
        public bool UseFastQueue { get; private set; }

        /// <summary>
        /// Forcess the return message of this task to always be sent no matter its state at the moment, this is usefull on information that are frequently changed like network and OS
        /// </summary>
        public bool AlwaysForcedSend { get; private set; }
    }
}
