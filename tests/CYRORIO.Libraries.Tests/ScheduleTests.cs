using CYRORIO.Control.Models.Enums;
using CYRORIO.Control.Models.Helpers;
using CYRORIO.Utils.Schedule;
using CYRORIO.Utils.Schedule.Enums;
using Xunit;

namespace CYRORIO.Libraries.Tests;

public class ScheduleTests
{
    private static async Task<Scheduler> StartScheduler()
    {
        var scheduler = new Scheduler("test");
        await scheduler.InitAsync(Path.GetTempPath());
        await scheduler.StartAsync();
        return scheduler;
    }

    [Fact]
    public async Task WeeklyScheduleFromServerDataComputesNextRunAndDescription()
    {
        var schedule = ScheduleHelper.GetSchedule(ScheduleType.WeeklyOneTime,
            """{"DateStart":"2026-01-01T00:00:00","TimeStart":"09:30:00","DaysOfWeek":[1,3],"MisfireHandling":3}""");
        var scheduler = await StartScheduler();
        await scheduler.AddJobAsync("weekly", schedule, (_, _) => { });

        var next = (await scheduler.GetNextRunAsync("weekly")).Value.LocalDateTime;
        Assert.True(next > DateTime.Now && next < DateTime.Now.AddDays(7));
        Assert.Contains(next.DayOfWeek, new[] { DayOfWeek.Monday, DayOfWeek.Wednesday });
        Assert.Equal(new TimeSpan(9, 30, 0), next.TimeOfDay);
        Assert.Equal("From January 01, 2026, from 09:30 AM, at 09:30 AM, only on Monday and Wednesday", schedule.GetDescription());
        await scheduler.Stop();
    }

    [Fact]
    public async Task OneTimeJobRunsItsCallbackAndIsGone()
    {
        var scheduler = await StartScheduler();
        var ran = new TaskCompletionSource<string>();
        await scheduler.AddJobAsync("once", new ScheduleOneTimeData { DateTimeStart = DateTime.Now.AddMilliseconds(100) }, (key, _) => ran.TrySetResult(key));

        Assert.Equal("once", await ran.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Null(await scheduler.GetNextRunAsync("once"));
        await scheduler.RemoveJobAsync("once");
        Assert.False(await scheduler.ExistsJobAsync("once"));
        await scheduler.Stop();
    }

    [Fact]
    public async Task MissedOneTimeStartFiresOnlyWithExecuteNow()
    {
        var scheduler = await StartScheduler();
        var ran = new List<string>();
        foreach (var handling in new[] { ScheduleMisfireHandling.DoNothing, ScheduleMisfireHandling.ExecuteNow })
        {
            var past = new ScheduleOneTimeData { DateTimeStart = DateTime.Now.AddHours(-1), MisfireHandling = handling };
            await scheduler.AddJobAsync(handling.ToString(), past, (key, _) => { lock (ran) ran.Add(key); });
        }

        await Task.Delay(2000);
        Assert.Equal(new[] { "FireAndProceed" }, ran);
        await scheduler.Stop();
    }

    [Fact]
    public async Task EveryCronKindGetsAFutureRunFromQuartz()
    {
        var scheduler = await StartScheduler();
        var kinds = new ScheduleCronBase[]
        {
            new ScheduleDailyOneTimeData { DayInterval = 2, TimeStart = new TimeSpan(6, 15, 0) },
            new ScheduleDailyEveryTimeData { DayInterval = 1, TimeInterval = 30, TimeUnit = ScheduleTimeUnit.Seconds },
            new ScheduleMonthlyOneTimeData { Day = 28, TimeStart = TimeSpan.FromHours(3) },
            new ScheduleMonthlySpecificDayData { DayOfWeek = DayOfWeek.Monday, DayOfMonth = ScheduleDayOfMonth.Second },
            new ScheduleWeeklyEveryTimeData { TimeInterval = 10, TimeUnit = ScheduleTimeUnit.Minutes, DaysOfWeek = new[] { DayOfWeek.Sunday, DayOfWeek.Saturday } },
        };
        foreach (var kind in kinds)
        {
            kind.DateStart = DateTime.Today;
            kind.MisfireHandling = ScheduleMisfireHandling.DoNothing;
            // Quartz works in whole seconds: a run in the current second is a run to come.
            var now = DateTimeOffset.Now;
            await scheduler.AddJobAsync(kind.GetType().Name, kind, (_, _) => { });
            Assert.True((await scheduler.GetNextRunAsync(kind.GetType().Name)) >= now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond)), kind.GetCronExpression());
        }
        await scheduler.Stop();
    }

    [Fact]
    public void CronKindsBuildExpressionsAndDescriptions()
    {
        var start = new DateTime(2026, 3, 2);
        var weekly = new ScheduleWeeklyEveryTimeData { DateStart = start, TimeStart = TimeSpan.FromHours(8), TimeEnd = TimeSpan.FromHours(18), TimeInterval = 2, TimeUnit = ScheduleTimeUnit.Hours, DaysOfWeek = new[] { DayOfWeek.Friday } };
        Assert.Equal("0 0 8-18/2 ? * FRI *", weekly.GetCronExpression());
        Assert.EndsWith("every 2 hours, weekly on Friday, fire misfires", weekly.GetDescription());

        var lastFriday = new ScheduleMonthlySpecificDayData { DateStart = start, TimeStart = new TimeSpan(7, 5, 0), DayOfWeek = DayOfWeek.Friday, DayOfMonth = ScheduleDayOfMonth.Last };
        Assert.Contains("at 07:05 AM, on the last Friday of the month, monthly", lastFriday.GetDescription());
        var second = new ScheduleMonthlyOneTimeData { DateStart = start, TimeStart = TimeSpan.FromHours(23), Day = 15 };
        Assert.Equal(new DateTime(2026, 3, 15, 23, 0, 0), second.GetDateTimeStart());
        Assert.Contains("on day 15 of the month, monthly", second.GetDescription());
        var lastDay = new ScheduleMonthlyOneTimeData { DateStart = new DateTime(2026, 4, 2), TimeStart = TimeSpan.FromHours(1), Day = 31 };
        Assert.Equal(new DateTime(2026, 5, 31, 1, 0, 0), lastDay.GetDateTimeStart());
    }

    [Fact]
    public void InvalidSchedulesAreRejected()
    {
        var noDays = new ScheduleWeeklyOneTimeData { DateStart = DateTime.Today };
        Assert.False(noDays.IsValid());
        Assert.Throws<Exception>(() => noDays.IsValid(true));
        Assert.False(new ScheduleDailyEveryTimeData { DayInterval = 1, TimeInterval = 61, TimeUnit = ScheduleTimeUnit.Minutes }.IsValid());
        Assert.False(new ScheduleDailyEveryTimeData { DayInterval = 1, TimeInterval = 24, TimeUnit = ScheduleTimeUnit.Hours }.IsValid());
    }
}
