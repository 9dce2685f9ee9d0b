/*
 * Runs actions registered under a string id when Quartz fires this job, taking the id from the
 * job's data map, so an action must be registered before its trigger fires.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Quartz;

namespace CYRORIO.Utils.Schedule
{
    public class SchedulerJob : IJob
    {
        /// <summary>
        /// Static, so every job instance Quartz creates shares one registry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Action> _jobs = new ConcurrentDictionary<string, Action>();

        public async Task Execute(IJobExecutionContext context)
        {
            var logger = context.MergedJobDataMap["logger"] as ILogger;
            var jobId = context.MergedJobDataMap["jobId"] as string;

            try
            {
                if (!string.IsNullOrWhiteSpace(jobId))
                {
                    // An unregistered id throws KeyNotFoundException, which the catch below logs.
                    _jobs[jobId]();
                }
            }
            catch (Exception ex)
            {
                // Nothing is logged when no ILogger was stored under "logger".
                logger?.LogError(ex, $"SchedulerJob EXCEPTION: {ex.Message}");
            }
        }


        public static void RegisterJob(string jobId, Action job)
        {
            // Registering an existing id replaces its earlier action.
            _jobs[jobId] = job;
        }

        public static void UnregisterJob(string jobId)
        {
            // Removing an unknown id does nothing.
            _jobs.TryRemove(jobId, out _);
        }
    }
}
