/*
 * Provides a base for plugin tasks: Run clears the previous result, awaits the overridable
 * Processing and stores what it returns, which callers then read through the locked result
 * getters. A stored result marked Actual also records its creation time, which
 * LastActiveTimeExpires compares with the current UTC time. Command and schedule settings come
 * from attributes on the concrete class, looked up once per class and attribute type and kept in a
 * cache shared by all instances.
 */
using Newtonsoft.Json;
using CYRORIO.Plugin.Base.Attributes;
using CYRORIO.Plugin.Base.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;

namespace CYRORIO.Plugin.Base.Models
{
    public abstract class PluginTaskBase : IPluginTask
    {
        /// <summary>
        /// Guards taskGuid for SetTaskGuid and GetTaskGuid; until it is replaced, each instance
        /// keeps the Guid created at construction.
        /// </summary>
        private readonly object taskGuidLock = new object();
        /// <summary>
        /// Both mode flags are volatile and read without a lock, so a getter sees the latest write
        /// from any thread.
        /// </summary>
        private volatile bool asyncMode;
        private volatile bool scheduleMode;
        private Guid taskGuid = Guid.NewGuid();
        private readonly object resultLock = new object();
        private PluginTaskResult result = null;
        private DateTime? lastActiveTime = null;

        public abstract PluginData PluginData { get; }

        protected void Reset() // Call for use void Processing()
        {
            asyncMode = false;
            result = null;
        }

        /// <summary>
        /// Returns false until some Actual result has been registered; after that, it returns true
        /// once more than timeInSeconds have passed since that result's Time. For example, a result
        /// registered 90 s ago gives true for 60 and false for 120. Both times are UTC, since
        /// result times come from DateTime.UtcNow.
        /// </summary>
        protected bool LastActiveTimeExpires(int timeInSeconds)
        {
            if (lastActiveTime.HasValue)
            {
                TimeSpan? passedTime = DateTime.UtcNow - lastActiveTime;
                TimeSpan timeoutTime = TimeSpan.FromSeconds(timeInSeconds);
                return (passedTime == null) ? false : (passedTime.Value > timeoutTime);
            }
            else
            {
                return false;
            }
        }

        public virtual Guid GetTaskGuid()
        {
            lock (taskGuidLock)
            {
                return taskGuid;
            }
        }

        public virtual bool GetAsyncMode()
        {
            return asyncMode;
        }

        public virtual bool GetScheduleMode()
        {
            return scheduleMode;
        }

        public virtual object GetResultAsObject()
        {
            lock (resultLock)
            {
                return result;
            }
        }

        public virtual bool GetResultActual()
        {
            lock (resultLock)
            {
                return result?.Actual ?? false;
            }
        }

        public async Task Run(string[] args = null, CancellationToken cancellationToken = default)
        {
            // Clears the previous result and the async flag first, so a caller polling
            // GetResultAsObject during Processing sees null rather than a stale result.
            Reset();

            // The local shadows the field and is stored only through RegisterResult after
            // Processing completes; if Processing throws, nothing is registered and the result
            // stays null.
            PluginTaskResult result = await Processing(args, cancellationToken);

            RegisterResult(result);
        }

        public virtual async Task<PluginTaskResult> Processing(string[] args = null, CancellationToken cancellationToken = default)
        {
            // The default returns empty data, but Actual is true by default, so Run still updates
            // lastActiveTime.
            return new PluginTaskResult(null);
        }

        public virtual async Task ReportDataWritten(Guid resultGuid, DateTime resultTime, Guid? storageGuid, string data, CancellationToken cancellationToken = default)
        {

        }

        public bool IsCommandTask()
        {
            return GetAttribute<CommandTaskAttribute>(this) != null;
        }

        public string GetCommandTaskName()
        {
            return GetAttribute<CommandTaskAttribute>(this)?.CommandName;
        }

        public bool IsScheduleTask()
        {
            return GetAttribute<ScheduleTaskAttribute>(this) != null;
        }

        /// <summary>
        /// The schedule getters fall back to 0 or false when the class carries no
        /// ScheduleTaskAttribute.
        /// </summary>
        public int GetScheduleTaskDelayTimeInSeconds()
        {
            return GetAttribute<ScheduleTaskAttribute>(this)?.DelayTimeInSeconds ?? 0;
        }

        public int GetScheduleTaskDeadLineInSeconds()
        {
            return GetAttribute<ScheduleTaskAttribute>(this)?.DeadLineInSeconds ?? 0;
        }

        public bool GetScheduleTaskAddStatData()
        {
            return GetAttribute<ScheduleTaskAttribute>(this)?.AddStatData ?? false;
        }

        public bool GetScheduleTaskUseFastQueue()
        {
            return GetAttribute<ScheduleTaskAttribute>(this)?.UseFastQueue ?? false;
        }

        public bool GetScheduleTaskAlwaysForcedSend()
        {
            return GetAttribute<ScheduleTaskAttribute>(this)?.AlwaysForcedSend ?? false;
        }

        public void SetTaskGuid(Guid value)
        {
            lock (taskGuidLock)
            {
                taskGuid = value;
            }
        }

        public void SetScheduleMode(bool value)
        {
            scheduleMode = value;
        }

        #region Inherit
        protected void SetAsyncMode(bool value)
        {
            asyncMode = value;
        }

        protected void RegisterResult(PluginTaskResult result)
        {
            lock (resultLock)
            {
                this.result = result;

                // A null result or one with Actual false replaces the stored result but leaves
                // lastActiveTime at its previous value.
                if (result?.Actual == true)
                {
                    lastActiveTime = result.Time;
                }
            }
        }
        #endregion

        #region Attributes
        /// <summary>
        /// Absent attributes are cached as null, so reflection runs at most once per key.
        /// </summary>
        private static readonly Dictionary<string, Attribute> attributeCache = new Dictionary<string, Attribute>();

        private static TAttribute GetAttribute<TAttribute>(IPluginTask task) where TAttribute : Attribute
        {
            // The key is built from the assembly-qualified class name and attribute name, so all
            // instances of one class share one entry.
            string key = task.GetType().AssemblyQualifiedName + "_" + typeof(TAttribute).Name;

            // Dictionary is not thread-safe, so the lookup and the insert both happen under this
            // lock.
            lock (attributeCache) // If we have already initiated the parameters - we use the recorded data.
            {
                if (attributeCache.ContainsKey(key))
                {
                    return (TAttribute)attributeCache[key];
                }
                else
                {
                    // inherit is false, so an attribute declared only on a base class is not
                    // found; when several match, the first is taken.
                    TAttribute value = task.GetType().GetCustomAttributes(typeof(TAttribute), false).OfType<TAttribute>().FirstOrDefault();

                    attributeCache[key] = value;

                    return value;
                }
            }
        }
        #endregion
    }
}
