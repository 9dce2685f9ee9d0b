using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;

namespace AlertCommon;

/// <summary>Identity and stage of one alert; kept in the alerts folder between runs.</summary>
public class AlertDescriptor
{
    public string Name { get; set; }
    public string AlertId { get; set; }
    public DateTime BeginUtcTime { get; set; }
    public DateTime? EndUtcTime { get; set; }
    public AlertStage Stage { get; set; } = AlertStage.NotAlert;
    public bool IsNew { get; set; }
}

/// <summary>
/// An alert over readings of T. A reading the subclass calls alarming moves the alert to
/// WaitDuration; once readings stay alarming for MinDuration it is raised (Progress, new id, marked
/// new). The first reading that is not alarming closes it (Closed, end time set); the closed alert
/// is reported once more by a full pass and then goes back to NotAlert.
/// </summary>
public abstract class Alert<T> : Common
{
    public T Threshold { get; set; }
    public TimeSpan MinDuration { get; set; }
    public AlertDescriptor Descriptor { get; set; } = new AlertDescriptor();
    public Action LoadEvent { get; set; }
    public Action SaveEvent { get; set; }

    protected Alert(T threshold, TimeSpan minDuration, Common common) : base(common)
    {
        Threshold = threshold;
        MinDuration = minDuration;
    }

    public abstract bool IsAlert(T value);

    public abstract void Build(SummaryAlertInfo result);

    public void Processing(T value)
    {
        var now = DateTime.UtcNow;
        if (IsAlert(value))
        {
            if (Descriptor.Stage is AlertStage.NotAlert or AlertStage.Closed)
            {
                Descriptor.Stage = AlertStage.WaitDuration;
                Descriptor.BeginUtcTime = now;
                Descriptor.EndUtcTime = null;
            }
            if (Descriptor.Stage == AlertStage.WaitDuration && now - Descriptor.BeginUtcTime >= MinDuration)
            {
                Descriptor.Stage = AlertStage.Progress;
                Descriptor.AlertId = Guid.NewGuid().ToString();
                Descriptor.IsNew = true;
            }
        }
        else if (Descriptor.Stage == AlertStage.Progress)
        {
            Descriptor.Stage = AlertStage.Closed;
            Descriptor.EndUtcTime = now;
        }
        else if (Descriptor.Stage == AlertStage.WaitDuration)
        {
            Descriptor.Stage = AlertStage.NotAlert;
        }
    }

    /// <summary>The raised or just closed alert, else null.</summary>
    public SummaryAlertInfo GetResult(bool onlyRefresh)
    {
        if (Descriptor.Stage is not (AlertStage.Progress or AlertStage.Closed)) return null;
        var result = new SummaryAlertInfo { IsNewAlert = Descriptor.IsNew };
        Build(result);
        if (Descriptor.Stage == AlertStage.Closed && !onlyRefresh) Descriptor.Stage = AlertStage.NotAlert;
        return result;
    }

    public void DisableIsNewStatus() => Descriptor.IsNew = false;

    public void DisableIsNewState() => DisableIsNewStatus();

    private string FileName => Path.Combine(CommonPaths.AlertsDir, $"{Descriptor.Name}Alert.json");

    public void Load()
    {
        try
        {
            if (File.Exists(FileName))
            {
                var name = Descriptor.Name;
                Descriptor = Deserialize<AlertDescriptor>(File.ReadAllText(FileName)) ?? new AlertDescriptor();
                Descriptor.Name = name;
            }
        }
        catch (Exception ex)
        {
            Error(ex);
        }
        LoadEvent?.Invoke();
    }

    public void Save()
    {
        try
        {
            Directory.CreateDirectory(CommonPaths.AlertsDir);
            File.WriteAllText(FileName, Serialize(Descriptor));
        }
        catch (Exception ex)
        {
            Error(ex);
        }
        SaveEvent?.Invoke();
    }
}
