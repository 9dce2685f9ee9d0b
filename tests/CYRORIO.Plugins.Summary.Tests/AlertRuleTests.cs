using AlertCommon;
using CYRORIO.Plugins.AlertCommon.Alerts;
using CPUAlert = CYRORIO.Plugins.Shared.Summary.Alerts.CPUAlert;
using CYRORIO.Plugins.Shared.Summary.Alerts;
using CYRORIO.Alert.Models.Data;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using Xunit;
using static CYRORIO.Plugins.CommonDefines.SettingsAlerts;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CYRORIO.Plugins.Summary.Tests;

public class AlertRuleTests
{
    private static readonly Common Root = new();

    [Fact]
    public void Cpu_alert_rises_above_the_threshold_holds_above_the_lower_bound_and_closes_on_the_third_low_reading()
    {
        Settings.HighCpuUsage.AlertPercent = 90;
        Settings.HighCpuUsage.Duration = TimeSpan.Zero;
        var alert = new CPUAlert(Root);
        alert.Processing(90);
        Assert.Null(alert.GetResult(false));

        alert.ProcessesListWithTotal = [new() { ProcessId = 1, Name = "app", CPUUsagePercent = 10 }, new() { ProcessId = 2, Name = "app", CPUUsagePercent = 10 }];
        alert.Processing(95);
        var raised = alert.GetResult(false);
        Assert.True(raised.IsNewAlert);
        Assert.Equal("HighCpuUsage", raised.Type);
        Assert.Null(raised.EndUtcTime);
        // Same-named processes are summed afresh on every build.
        int AppUsage(SummaryAlertInfo info) => ((AlertHighCpuUsage)info.CreateAlert()).Detail.CpuProcesses.Single().CpuUsagePercent;
        Assert.Equal(20, AppUsage(raised));
        Assert.Equal(20, AppUsage(alert.GetResult(true)));
        alert.DisableIsNewStatus();

        alert.Processing(86);
        alert.Processing(50);
        alert.Processing(50);
        Assert.False(alert.GetResult(true).IsNewAlert);
        Assert.Equal(AlertStage.Progress, alert.Descriptor.Stage);

        alert.Processing(50);
        var closed = alert.GetResult(false);
        Assert.Equal(raised.AlertId, closed.AlertId);
        Assert.NotNull(closed.EndUtcTime);
        Assert.Null(alert.GetResult(false));
    }

    [Fact]
    public void Alert_waits_for_its_duration_before_it_is_raised()
    {
        Settings.HighCpuUsage.Duration = TimeSpan.FromHours(1);
        var alert = new CPUAlert(Root);
        alert.Processing(99);
        Assert.Equal(AlertStage.WaitDuration, alert.Descriptor.Stage);
        Assert.Null(alert.GetResult(false));
    }

    [Fact]
    public void Disk_alert_is_held_for_one_reading_above_the_lower_bound()
    {
        Settings.LowDiskSpace.AlertPercent = 90;
        Settings.LowDiskSpace.Duration = TimeSpan.Zero;
        var alert = new HDDAlert(Root);
        alert.Processing(95);
        Assert.Equal(AlertStage.Progress, alert.Descriptor.Stage);
        alert.Processing(88);
        Assert.Equal(AlertStage.Progress, alert.Descriptor.Stage);
        alert.Processing(88);
        Assert.Equal(AlertStage.Closed, alert.Descriptor.Stage);
    }

    [Fact]
    public void Software_alert_lists_installed_and_removed_products()
    {
        var alert = new SoftwareAlert(Root);
        SoftwareInfo a = new() { Name = "alpha", Version = "1" }, b = new() { Name = "beta", Version = "2" };
        alert.ProcessingAndGetResult([a]);
        Assert.Contains("Installed", alert.ProcessingAndGetResult([a, b]).Data);
        var removed = alert.ProcessingAndGetResult([b]).Data;
        Assert.Contains("Deleted", removed);
        Assert.Contains("alpha", removed);
    }

    [Fact]
    public void Time_alert_reports_the_drift_in_whole_seconds_and_counts_down_only_once_raised()
    {
        Settings.WrongSystemTime.AlertWrongSystemTimeDifference = TimeSpan.FromMinutes(5);
        Settings.WrongSystemTime.Duration = TimeSpan.Zero;
        var alert = new TimeAlert(Root);
        alert.Processing(TimeSpan.FromMinutes(1));
        Assert.Equal(AlertStage.Start, alert.Descriptor.Stage);

        alert.Processing(new TimeSpan(0, 0, 6, 3, 750));
        Assert.Equal(AlertStage.Finish, alert.Descriptor.Stage);
        Assert.Contains("00:06:03\"", alert.GetResult(false).Data);

        alert.Processing(TimeSpan.Zero);
        alert.Processing(TimeSpan.Zero);
        Assert.Equal(AlertStage.Finish, alert.Descriptor.Stage);
        alert.Processing(TimeSpan.Zero);
        Assert.Equal(AlertStage.Closed, alert.Descriptor.Stage);
    }

    [Fact]
    public void Antivirus_alert_follows_the_alarm_state_only()
    {
        Settings.NoAntivirus.Duration = TimeSpan.Zero;
        var alert = new AntivirusAlert(Root);
        alert.Processing(SummaryState.Warning);
        Assert.Null(alert.GetResult(false));
        alert.Processing(SummaryState.Alarm);
        Assert.Equal("NoAntivirus", alert.GetResult(false).Type);
        alert.Processing(SummaryState.OK);
        Assert.NotNull(alert.GetResult(false).EndUtcTime);
    }

    [Fact]
    public void Service_alert_reports_a_watched_service_that_stopped()
    {
        Settings.ServiceState.Enabled = true;
        Settings.ServiceState.IncludeServices = [new() { ServiceName = "cron", ServiceDisplayName = "", Stop = true }];
        var alert = new ServiceAlert(Root);
        ServiceStateInfoExtended[] Seen(string action) =>
            [new() { Name = "cron", FullName = "Cron", Action = action }, new() { Name = "other", FullName = "Other", Action = "Stopped" }];

        Assert.Null(alert.ProcessingAndGetResult(Seen("Running"), DateTime.UtcNow.AddHours(-1), false));
        var stopped = alert.ProcessingAndGetResult(Seen("Stopped"), DateTime.UtcNow.AddHours(-1), false);
        Assert.Equal("ServiceState", stopped.Type);
        Assert.Contains("cron", stopped.Data);
        Assert.DoesNotContain("other", stopped.Data);
        Assert.Null(alert.ProcessingAndGetResult(Seen("Stopped"), DateTime.UtcNow.AddHours(-1), false));
    }

    [Fact]
    public void Service_state_seen_before_the_last_boot_counts_as_running()
    {
        var old = new List<ServiceStateInfoExtended> { new() { Name = "cron", Action = "Stopped", UtcTime = DateTime.UtcNow.AddHours(-2) } };
        var current = new List<ServiceStateInfoExtended> { new() { Name = "cron", Action = "Stopped" } };
        Assert.Empty(new ServiceStateInfoObserver().Observe(old, current, DateTime.UtcNow.AddHours(-3), false));
        Assert.Single(new ServiceStateInfoObserver().Observe(old, current, DateTime.UtcNow.AddHours(-1), false));
    }
}
