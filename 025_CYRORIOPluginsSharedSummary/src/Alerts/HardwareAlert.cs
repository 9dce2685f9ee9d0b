/*
 * Detects hardware changes by comparing the current Plug and Play device list with the list saved
 * on the previous call. ProcessingAndGetResult loads the saved list from HardwareAlertList.json
 * and filters both lists through SettingsAlerts.Filter. It records installed, removed and
 * status-changed devices by PNPDeviceID. It then writes the previous list to
 * OldHardwareAlertList.json and the current list back to HardwareAlertList.json. A warning alert
 * is returned only when a non-empty previous list existed and at least one change was found;
 * otherwise the result is null.
 */
using CYRORIO.Alert.Models;
using CYRORIO.Alert.Models.Data;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugins.Shared.Summary.Alerts;

public class HardwareAlert : Common
{
    public string FileName { get; } = "HardwareAlertList.json";
    public string FileNameOld { get; } = "OldHardwareAlertList.json";

    /// <summary>
    /// List from the previous call. Load replaces it only when the file exists; otherwise the
    /// in-memory list from the last call is used.
    /// </summary>
    public List<PnpDeviceInfo> OldList { get; set; } = new List<PnpDeviceInfo>();

    public HardwareAlert(Common parent)
        : base(parent) { }

    //=================================================================
    public SummaryAlertInfo ProcessingAndGetResult(PnpDeviceInfo[] currentHardwareList)
    {
        SummaryAlertInfo result = null;
        Load();
        AlertHardwareChanges info = new AlertHardwareChanges();
        info.Detail = new AlertHardwareChanges.DetailData();
        info.Detail.HardwareChangesInfos = new List<AlertHardwareChanges.DetailData.HardwareChangesInfo>();

        // Devices dropped by SettingsAlerts.Filter are never reported as current and are not saved
        // for the next call.
        PnpDeviceInfo[] curHardwareList = SettingsAlerts.Filter(currentHardwareList).ToArray();
        List<PnpDeviceInfo> oldList = SettingsAlerts.Filter(OldList.ToArray());

        //New:
        foreach (PnpDeviceInfo currentInfo in curHardwareList)
        {
            bool installed = true;
            // This loop compares against the unfiltered OldList, while the removed and status
            // loops use the filtered oldList.
            foreach (PnpDeviceInfo oldInfo in OldList)
            {
                if (currentInfo.PNPDeviceID == oldInfo.PNPDeviceID)
                {
                    installed = false;
                    break;
                }
            }
            if (installed)
            {
                info.Detail.HardwareChangesInfos.Add(
                    new AlertHardwareChanges.DetailData.HardwareChangesInfo()
                    {
                        Action = "Installed",
                        Manufacturer = currentInfo.Manufacturer,
                        Name = currentInfo.Name,
                        PnpClass = currentInfo.PNPClass,
                        PnpDeviceID = currentInfo.PNPDeviceID
                    });
            }
        }

        //Removed:
        foreach (PnpDeviceInfo oldInfo in oldList)
        {
            bool removed = true;
            foreach (PnpDeviceInfo currentInfo in curHardwareList)
            {
                if (currentInfo.PNPDeviceID == oldInfo.PNPDeviceID)
                {
                    removed = false;
                    break;
                }
            }
            if (removed)
            {
                info.Detail.HardwareChangesInfos.Add(
                    new AlertHardwareChanges.DetailData.HardwareChangesInfo()
                    {
                        Action = "Removed",
                        Manufacturer = oldInfo.Manufacturer,
                        Name = oldInfo.Name,
                        PnpClass = oldInfo.PNPClass,
                        PnpDeviceID = oldInfo.PNPDeviceID
                    });
            }
        }

        //Check Status
        foreach (PnpDeviceInfo oldInfo in oldList)
        {
            bool problem = false;
            string currentStatus = null;
            foreach (PnpDeviceInfo currentInfo in curHardwareList)
            {
                if (currentInfo.PNPDeviceID == oldInfo.PNPDeviceID)
                {
                    // Reports a status change only when the status differs and the new status does
                    // not contain "OK", ignoring case. A return to OK is not reported. A null
                    // current Status counts as not OK.
                    if ((oldInfo.Status != currentInfo.Status)
                        && (currentInfo.Status?.Contains("OK", StringComparison.InvariantCultureIgnoreCase) != true))
                    {
                        problem = true;
                        currentStatus = currentInfo.Status;
                        break;
                    }
                }
            }
            if (problem)
            {
                // The old status is not put in the text; only the new one is.
                info.Detail.HardwareChangesInfos.Add(
                    new AlertHardwareChanges.DetailData.HardwareChangesInfo()
                    {
                        Action = $"Changed OK -> {currentStatus}",
                        Manufacturer = oldInfo.Manufacturer,
                        Name = oldInfo.Name,
                        PnpClass = oldInfo.PNPClass,
                        PnpDeviceID = oldInfo.PNPDeviceID
                    });
            }
        }

        // An empty filtered previous list, as on a first run with no saved file, makes this a
        // baseline run: the current list is saved but no alert is returned.
        bool isNew = true;
        if (oldList.Count > 0)
        {
            OldList = oldList;
            // Must run before oldList.Clear below, because OldList and oldList are then the same
            // list object.
            SaveOldAsOld();
            isNew = false;
        }

        //Save or Update current list
        oldList.Clear();
        foreach (PnpDeviceInfo oldInfo in curHardwareList)
        {
            oldList.Add(oldInfo);
        }
        OldList = oldList;
        // Writes the filtered current list, which becomes the previous list on the next call.
        Save();

        if (!isNew & (info.Detail.HardwareChangesInfos.Count > 0))
        {
            info.BeginUtcTime = DateTime.UtcNow;
            info.Type = AlertType.HardwareChanges.ToString();
            // A new GUID is made on every call, so each reported change set is a separate alert.
            info.AlertId = Guid.NewGuid().ToString();
            info.State = AlertState.Warning;
            info.Title = $"Hardware changes";
            info.Message = $"Hardware installed or removed";
            info.UpdateData();

            result = new SummaryAlertInfo();
            result.IsNewAlert = true;
            result.CopyFrom(info);

        }

        return result;
    }
    /// <summary>
    /// Reads and then deletes the saved list. A file that deserializes to null leaves an empty
    /// list, and an exception is logged rather than thrown.
    /// </summary>
    public void Load()
    {
        try
        {
            string file = Path.Combine(CommonPaths.AlertsDir, FileName);
            if (File.Exists(file))
            {
                OldList = Deserialize<List<PnpDeviceInfo>>(File.ReadAllText(file));
                File.Delete(file); //Once at start
                if (OldList == null)
                    OldList = new List<PnpDeviceInfo>();
            }
        }
        catch (Exception ex)
        {
            Error(ex);
        }
    }
    /// <summary>
    /// Overwrites HardwareAlertList.json. Errors are logged, not thrown.
    /// </summary>
    public void Save()
    {
        try
        {
            if (OldList != null)
            {
                File.WriteAllText(Path.Combine(CommonPaths.AlertsDir, FileName), Serialize(OldList));
            }
        }
        catch (Exception ex)
        {
            Error(ex);
        }
    }
    /// <summary>
    /// Keeps a copy of the previous list in OldHardwareAlertList.json, overwritten on each call
    /// that had a previous list.
    /// </summary>
    public void SaveOldAsOld()
    {
        try
        {
            if (OldList != null)
            {
                File.WriteAllText(Path.Combine(CommonPaths.AlertsDir, FileNameOld), Serialize(OldList));
            }
        }
        catch (Exception ex)
        {
            Error(ex);
        }
    }
}
