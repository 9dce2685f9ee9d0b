using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CYRORIO.Utils.Schedule.Enums;
using Quartz;
using Quartz.Impl;

namespace CYRORIO.Utils.Schedule
{
    /// <summary>
    /// Runs each schedule as a Quartz job whose trigger follows the schedule's start, cron
    /// expression, end and misfire handling; the job calls back through SchedulerJob.
    /// </summary>
    public class Scheduler
    {
        private readonly string _store;
        private IScheduler _scheduler;

        /// <param name="store">Name of the job store; jobs are kept in memory under it.</param>
        public Scheduler(string store)
        {
            _store = store;
        }

        public async Task InitAsync(string path)
        {
            var properties = new NameValueCollection
            {
                ["quartz.scheduler.instanceName"] = $"{_store}:{Path.GetFileName(path)}:{Guid.NewGuid():N}",
                ["quartz.jobStore.type"] = "Quartz.Simpl.RAMJobStore, Quartz",
            };
            _scheduler = await new StdSchedulerFactory(properties).GetScheduler();
        }

        public Task StartAsync() => _scheduler.Start();

        public Task Stop() => _scheduler.Shutdown(false);

        public Task<bool> ExistsJobAsync(string jobKey) => _scheduler.CheckExists(new JobKey(jobKey));

        public async Task RemoveJobAsync(string jobKey)
        {
            try
            {
                await _scheduler.DeleteJob(new JobKey(jobKey));
            }
            catch (SchedulerException) when (!_scheduler.CheckExists(new JobKey(jobKey)).Result)
            {
                // A job whose last run just ended removes itself while it is being deleted.
            }
            SchedulerJob.UnregisterJob(jobKey);
        }

        public async Task AddJobAsync(string jobKey, ScheduleBase schedule, Action<string, ScheduleBase> callback)
        {
            SchedulerJob.RegisterJob(jobKey, () => callback(jobKey, schedule));
            var job = JobBuilder.Create<SchedulerJob>().WithIdentity(jobKey).UsingJobData("jobId", jobKey).Build();
            await _scheduler.ScheduleJob(job, new[] { BuildTrigger(jobKey, schedule) }, true);
        }

        /// <summary>Next time the job's trigger fires, or null when it fires no more.</summary>
        public async Task<DateTimeOffset?> GetNextRunAsync(string jobKey)
        {
            var triggers = await _scheduler.GetTriggersOfJob(new JobKey(jobKey));
            return triggers.Select(t => t.GetNextFireTimeUtc()).Where(t => t.HasValue).Min()?.ToLocalTime();
        }

        private static ITrigger BuildTrigger(string jobKey, ScheduleBase schedule)
        {
            var builder = TriggerBuilder.Create().WithIdentity(jobKey);
            if (schedule is ScheduleCronBase cron)
            {
                // A start already past fires once at once only with FireAndProceed; otherwise the
                // times missed before now are skipped.
                var dateStart = cron.DateStart.Date;
                builder.StartAt(schedule.MisfireHandling != ScheduleMisfireHandling.FireAndProceed && dateStart < DateTime.Now ? DateTime.Now : dateStart);
                if (cron.DateEnd != null)
                {
                    // The end date itself still runs (see ScheduleCronBase.IsExpired).
                    builder.EndAt(cron.DateEnd.Value.Date.AddDays(1));
                }
                return builder.WithCronSchedule(cron.GetCronExpression(), c => _ = schedule.MisfireHandling switch
                {
                    ScheduleMisfireHandling.IgnoreMisfires => c.WithMisfireHandlingInstructionIgnoreMisfires(),
                    ScheduleMisfireHandling.WaitTilNextTask => c.WithMisfireHandlingInstructionDoNothing(),
                    _ => c.WithMisfireHandlingInstructionFireAndProceed(),
                }).Build();
            }

            var start = schedule.GetDateTimeStart() ?? DateTime.Now;
            return builder.StartAt(start).WithSimpleSchedule(s => _ = schedule.MisfireHandling switch
            {
                ScheduleMisfireHandling.IgnoreMisfires => s.WithMisfireHandlingInstructionIgnoreMisfires(),
                ScheduleMisfireHandling.WaitTilNextTask => s.WithMisfireHandlingInstructionNextWithRemainingCount(),
                _ => s.WithMisfireHandlingInstructionFireNow(),
            }).Build();
        }
    }
}

namespace CYRORIO.Utils.Schedule.Models.Base
{
    public class BaseRequestData
    {
    }
}

namespace CYRORIO.Utils.Schedule.Constants
{
    // Imported by 043 with nothing used from it; a namespace exists for other assemblies only with a type in it.
    internal static class NamespaceMarker
    {
    }
}
