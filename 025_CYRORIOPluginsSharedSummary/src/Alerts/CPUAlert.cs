/*
 * Tracks high CPU usage with hysteresis and reports the processes using the CPU. A caller fills
 * ProcessesListWithTotal with per-process readings and passes each usage value to IsAlert. A
 * reading above the threshold takes a snapshot of that list and keeps the value. Build later turns
 * the snapshot into an AlertHighCpuUsage record with the top processes and an 'other' total. The
 * LoadEvent and SaveEvent handlers keep ProcessesListWithTotal in a JSON file under the alerts
 * directory, and a successful load deletes that file.
 */
using AlertCommon;
using CommonDefines;
using CYRORIO.Alert.Models;
using CYRORIO.Alert.Models.Data;
using CYRORIO.Plugins.CommonDefines;
using static CYRORIO.Plugins.CommonDefines.SettingsAlerts;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugins.Shared.Summary.Alerts;

public class CPUAlert : Alert<double>
{
    /// <summary>
    /// Holds the most recent reading above the threshold. Readings in the hold-on phase do not
    /// change it, so Build reports this value.
    /// </summary>
    private double _LastAlertValue;
    /// <summary>
    /// Counts the readings that may still count as an alert after usage falls to or below the
    /// threshold. It is reset to AlertStateDisableCnt on each trigger.
    /// </summary>
    private int _LastAlertState;
    private const int AlertStateDisableCnt = 3;
    public List<ProcessRuntimeInfo> ProcessesListWithTotal { get; set; }
        = new List<ProcessRuntimeInfo>();
    /// <summary>
    /// Copy of the list taken at the last trigger. It holds the same ProcessRuntimeInfo objects,
    /// not clones.
    /// </summary>
    public List<ProcessRuntimeInfo> LastAlertProcessesListWithTotal { get; set; } =
        new List<ProcessRuntimeInfo>();
 
    public CPUAlert(Common common) 
        : base(Settings.HighCpuUsage.AlertPercent, Settings.HighCpuUsage.Duration, common)
    {
        this.Descriptor.Name = "CPU";
        LoadEvent +=()=>{
            try
            {
                string file = Path.Combine(CommonPaths.AlertsDir, "CPUAlertProcessesList.json");
                if (File.Exists(file))
                {
                    ProcessesListWithTotal = Deserialize<List<ProcessRuntimeInfo>>(File.ReadAllText(file));
                    Information("CPUAlertProcessesList.json loaded Ok");
                    File.Delete(file); //Once at start
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        };
        // Deletes any existing file before writing. A null list leaves the file as it was.
        SaveEvent += () =>
        {
            try
            {
                if (ProcessesListWithTotal != null)
                {
                    string file = Path.Combine(CommonPaths.AlertsDir, "CPUAlertProcessesList.json");
                    if (File.Exists(file))
                        File.Delete(file);
                    File.WriteAllText(file, Serialize(ProcessesListWithTotal));
                    Information("CPUAlertProcessesList.json saved Ok");
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        };
    }

    //=================================================================
    public override bool IsAlert(double value)
    {
        // For example, with a threshold of 90 and an AlertPercentMin of 70, the readings 95, 50,
        // 50, 50 give true (counter 3), true (2), true (1), false (0). A reading of 80 in between
        // would reset the counter to 3 and keep the alert on.
        if (value > Threshold)
        {
            _LastAlertValue = value;
            _LastAlertState = AlertStateDisableCnt;
            // Cleared and refilled rather than reassigned, so the snapshot stays a separate list
            // from ProcessesListWithTotal while sharing its items.
            LastAlertProcessesListWithTotal.Clear();
            foreach (ProcessRuntimeInfo p in ProcessesListWithTotal)
            {
                LastAlertProcessesListWithTotal.Add(p);
            }
            return true;
        }
        else
        {
            //Collect History
            if (_LastAlertState > 0)
            {
                if (value > Settings.HighCpuUsage.AlertPercentMin)
                {
                    _LastAlertState = AlertStateDisableCnt;
                    return true;
                }
                _LastAlertState--;
                if (_LastAlertState > 0)
                {
                    return true;
                }
                _LastAlertState = 0;
                return false;
            }
            return false;
        }
    }

    //=================================================================
    public override void Build(SummaryAlertInfo result)
    {
        AlertHighCpuUsage info = new AlertHighCpuUsage();
        info.AlertId = this.Descriptor.AlertId;
        info.Type = AlertType.HighCpuUsage.ToString();
        info.State = CYRORIO.Alert.Models.AlertState.Problem;
        info.Title = $"CPU Usage > {Settings.HighCpuUsage.AlertPercent}% for {Settings.HighCpuUsage.Duration.TotalMinutes} minutes";
        info.Message = $"CPU Usage > {Settings.HighCpuUsage.AlertPercent} % for    {Settings.HighCpuUsage.Duration.TotalMinutes} minutes";
        info.BeginUtcTime = this.Descriptor.BeginUtcTime;
        info.EndUtcTime = this.Descriptor.EndUtcTime;
        info.Detail = new AlertHighCpuUsage.DetailData();

        AlertHighCpuUsage cpuAlert = info;
        cpuAlert.Detail.CpuThreshold = new AlertHighCpuUsage.DetailData.ThresholdData
        {
            MaxCpuUsagePercent = (int)Threshold,
            MinDuration = MinDuration
        };

        // Truncated to int, so 95.8 is reported as 95.
        cpuAlert.Detail.CpuUsagePercent = (int)_LastAlertValue;

        List<AlertHighCpuUsage.DetailData.ProcessData> cpuProcesses 
            = new List<AlertHighCpuUsage.DetailData.ProcessData>();

        List<ProcessRuntimeInfo> list = new List<ProcessRuntimeInfo>();
        if (LastAlertProcessesListWithTotal != null)
        {
            foreach (ProcessRuntimeInfo p in LastAlertProcessesListWithTotal)
            {
                // Entries with a ProcessId of zero or below are left out of the report.
                if (p.ProcessId > 0)
                    list.Add(p);
            }

            list = list.OrderByDescending(x => x.CPUUsagePercent).ToList();
            List<ProcessRuntimeInfo> temp = new List<ProcessRuntimeInfo>();
            foreach (ProcessRuntimeInfo process in list)
            {
                // Merges entries with the same name into the first one, which has the highest
                // usage after the sort. Every "svchost" entry stays a separate row. Note that the
                // merge adds to CPUUsagePercent on a copy, so the objects that
                // LastAlertProcessesListWithTotal holds keep their values.
                if (temp.Exists(x => x.Name == process.Name) & (process.Name != "svchost"))
                {
                    temp.Find(x => x.Name == process.Name).CPUUsagePercent 
                        += process.CPUUsagePercent;
                }
                else
                    temp.Add(Deserialize<ProcessRuntimeInfo>(Serialize(process)));
            }
            // Sorted again because merging can raise a process above ones that came before it.
            temp = temp.OrderByDescending(x => x.CPUUsagePercent).ToList();

            int ii = 0;
            int otherCount = 0;
            double otherUsage = 0.0;
            foreach (ProcessRuntimeInfo process in temp)
            {
                // The first ProcessesMaxCountForReport rows get their own entries. Every later row
                // adds to the count and usage of the 'other' group, and that usage is truncated to
                // int only after summing.
                if (ii < SettingsReports.ProcessesMaxCountForReport)
                {
                    
                    cpuProcesses.Add(new AlertHighCpuUsage.DetailData.ProcessData
                    {
                        CpuUsagePercent = (int)process.CPUUsagePercent,
                        ProcessName = process.Name
                    });
                }
                else
                {
                    otherUsage += process.CPUUsagePercent;
                    otherCount++;
                }
                ii++;
            }
            cpuAlert.Detail.CpuOtherProcesses = new AlertHighCpuUsage.DetailData.OtherProcessesData
            {
                Count = otherCount,
                UsagePercent = (int)otherUsage
            };
            cpuAlert.Detail.CpuProcesses = cpuProcesses.ToArray();
        }
        else
        {
            // In this branch CpuProcesses and CpuOtherProcesses stay unset on the record.
            Information("CPU Alert WARNIG: Processes list empty");
        }

        cpuAlert.UpdateData();
        result.CopyFrom(cpuAlert);
    }

}
