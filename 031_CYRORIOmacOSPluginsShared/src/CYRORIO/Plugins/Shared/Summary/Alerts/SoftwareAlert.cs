/*
 * Detects software installed or removed between runs by keeping the last seen application list in
 * a JSON file in the alerts directory. ProcessingAndGetResult loads the stored list and saves the
 * new one. It then filters both lists by name and compares them in two passes, collecting
 * Installed and Deleted entries. The result is a SummaryAlertInfo only when at least one change
 * survives the exclusions, and null otherwise. Loading must happen before saving because both use
 * the same file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYRORIO.Alert.Models;
using CYRORIO.Alert.Models.Data;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;

using IO=System.IO;

namespace CYRORIO.Plugins.Shared.Summary.Alerts
{
    public class SoftwareAlert : Common
    {
        /// <summary>
        /// Single file used both as the source of the previous list and as the destination for the
        /// current one.
        /// </summary>
        public string PreviousAppListPath { get; } = IO.Path.Combine(CommonPaths.AlertsDir, "SoftwareAlertList.json");

        /// <summary>
        /// Replaced only by a successful non-empty load; a failed load leaves whatever this
        /// instance held before, initially an empty list.
        /// </summary>
        public List<SoftwareInfo> PreviousAppList { get; private set; } = new List<SoftwareInfo>();
        public List<SoftwareInfo> CurrentAppList { get; private set; } = new List<SoftwareInfo>();

        public SoftwareAlert(Common parent) : base(parent)
        {

        }

        /// <summary>
        /// Returns false without changing PreviousAppList when the file is missing, deserializes to
        /// null or empty, or reading throws (logged through Error).
        /// </summary>
        public bool LoadPreviousAppList()
        {
            try
            {
                if (IO.File.Exists(PreviousAppListPath) == false)
                {
                    Information($"[SOFTWARE ALERT PROCESSING] LoadPreviousAppList Error: File not found {PreviousAppListPath}");
                    return false;
                }

                string json = IO.File.ReadAllText(PreviousAppListPath);
                var list = Deserialize<List<SoftwareInfo>>(json);
                // The null check runs first, so a null result goes straight to the empty-list
                // message.
                if (list != null && list?.Count > 0)
                {
                    PreviousAppList = list;
                    Information($"[SOFTWARE ALERT PROCESSING] LoadPreviousAppList SUCCESS loaded with Count = {PreviousAppList.Count}");
                    return true;
                }
                Information($"[SOFTWARE ALERT PROCESSING] LoadPreviousAppList ERROR: List is NULL or Empty == {list?.Count}");
                return false;
            }
            catch (Exception ex)
            {
                Error("[SOFTWARE ALERT PROCESSING] LoadPreviousAppList ", ex);
            }

            return false;
        }

        /// <summary>
        /// An empty list is never written, so the stored list from earlier runs is kept rather than
        /// replaced by nothing; otherwise the whole file is overwritten.
        /// </summary>
        public bool SaveCurrentApplList()
        {
            try
            {
                if (CurrentAppList == null || CurrentAppList?.Count < 1)
                {
                    Information($"[SOFTWARE ALERT PROCESSING] SaveCurrentApplLis ERROR:  List is NULL or Empty == {CurrentAppList?.Count}");
                    return false;
                }

                var json = Serialize(CurrentAppList);
                IO.File.WriteAllText(PreviousAppListPath, json);
                Information($"[SOFTWARE ALERT PROCESSING] SaveCurrentApplList SUCCESS saved with Count = {CurrentAppList?.Count}");
                return true;
            }
            catch (Exception ex)
            {
                Error("[SOFTWARE ALERT PROCESSING]SaveCurrentApplList ", ex);
            }

            return false;
        }
        /// <summary>
        /// Returns null for empty input, on the first run, when there are no changes, when an
        /// excluded name appears, or when a step throws before the result is built.
        /// </summary>
        public SummaryAlertInfo ProcessingAndGetResult(SoftwareInfo[] currentAppList)
        {
            SummaryAlertInfo result = null;
            Information("[SOFTWARE ALERT PROCESSING] START...");

            // Empty input returns before any file access, so the stored list is left as it was.
            if (currentAppList == null || (currentAppList != null && currentAppList.Length < 1))
            {
                Information($"[SOFTWARE ALERT PROCESSING] ProcessingAndGetResult INTERRUPTED: currentAppList is NULL or Empty == {currentAppList?.Length}");
                return result;
            }

            CurrentAppList = currentAppList.ToList();
            // Saving first would overwrite the file with the current list and no changes would
            // ever be found. With no usable stored list, the current list is saved as the baseline
            // and this run reports nothing.
            if (LoadPreviousAppList() == false)
            {
                SaveCurrentApplList();
                Information($"[SOFTWARE ALERT PROCESSING] ProcessingAndGetResult INTERRUPTED");
                return result;
            }

            // Saved before the comparison, so the baseline moves forward even if a later step
            // throws or the alert is suppressed.
            SaveCurrentApplList();

            // The unfiltered lists stay in place as fallbacks when FilterByName throws.
            var _CurrentAppList = CurrentAppList;
            var _PreviousAppList = PreviousAppList;

            try
            {
                Information("[SOFTWARE ALERT PROCESSING] Filter current software list");
                _CurrentAppList = SettingsAlerts.FilterByName(CurrentAppList.ToArray());
            }
            catch (Exception ex)
            {
                Error("[SOFTWARE ALERT PROCESSING] Filter current software list ERROR ", ex);
            }
            try
            {
                Information("[SOFTWARE ALERT PROCESSING] Filter previous software list");
                _PreviousAppList = SettingsAlerts.FilterByName(PreviousAppList.ToArray());
            }
            catch (Exception ex)
            {
                Error("[SOFTWARE ALERT PROCESSING] Filter previous software list ERROR ", ex);
            }

            var alertSoftwareChanges = new AlertSoftwareChanges();
            alertSoftwareChanges.Detail = new AlertSoftwareChanges.DetailData();
            alertSoftwareChanges.Detail.SoftwareChangesInfos = new List<AlertSoftwareChanges.DetailData.SoftwareChangesInfo>();
            try
            {
                Information("[SOFTWARE ALERT PROCESSING] Find Installed software");
                // A current entry counts as installed when no previous entry has the same Name and
                // Version. Upgrading App from 1.0 to 1.1 yields Installed App 1.1 here and Deleted
                // App 1.0 in the next pass.
                foreach (var installedApp in _CurrentAppList)
                {
                    bool finded = true;
                    foreach (var previousApp in _PreviousAppList)
                    {
                        if (installedApp.Name == previousApp.Name && installedApp.Version == previousApp.Version)
                        {
                            finded = false;
                            break;
                        }
                    }
                    if (finded)
                    {
                        string description = string.Empty;
                        // A null or empty Vendor leaves the description empty instead of writing
                        // "Obtained from" with nothing after it.
                        if (string.IsNullOrEmpty(installedApp.Vendor) == false)
                        {
                            description = $"Obtained from {installedApp.Vendor}";
                        }
                        alertSoftwareChanges.Detail.SoftwareChangesInfos.Add(new AlertSoftwareChanges.DetailData.SoftwareChangesInfo() { Action = "Installed", Name = installedApp.Name, Version = installedApp.Version, Description = description });
                    }
                }
            }
            catch (Exception ex)
            {
                Error("[SOFTWARE ALERT PROCESSING] Find Installed software ERROR ", ex);
            }
            try
            {
                Information("[SOFTWARE ALERT PROCESSING] Find Deletetd software");
                foreach (var previousApp in _PreviousAppList)
                {
                    // An empty filtered current list stops this pass at once, so no Deleted
                    // entries are reported for that run.
                    if (_CurrentAppList.Count == 0 || currentAppList.Length == 0)
                    {
                        break;
                    }

                    bool isAlert = true;
                    foreach (var currentApp in _CurrentAppList)
                    {
                        // A previous entry counts as deleted unless some current entry matches it
                        // on Name, Version and Vendor.
                        if (currentApp.Name == previousApp.Name && currentApp.Version == previousApp.Version && currentApp.Vendor == previousApp.Vendor)
                        {
                            isAlert = false;
                            break;
                        }
                    }

                    if (isAlert)
                    {
                        string description = string.Empty;
                        if (string.IsNullOrEmpty(previousApp.Vendor) == false)
                        {
                            description = $"Obtained from {previousApp.Vendor}";
                        }

                        alertSoftwareChanges.Detail.SoftwareChangesInfos.Add(new AlertSoftwareChanges.DetailData.SoftwareChangesInfo()
                        {
                            Action = "Deleted",
                            Name = previousApp.Name,
                            Version = previousApp.Version,
                            Description = description
                        });
                    }

                }
            }
            catch (Exception ex)
            {
                Error("[SOFTWARE ALERT PROCESSING] Find Deletetd software ERROR ", ex);
            }

            try
            {
                Information($"[SOFTWARE ALERT PROCESSING] Create alert details. Details count == {alertSoftwareChanges.Detail.SoftwareChangesInfos.Count}");
                // Any change involving CYRORIOAgent or Microsoft.NETCore.App suppresses the whole
                // alert, including unrelated changes found in the same run.
                if (alertSoftwareChanges.Detail.SoftwareChangesInfos.Any(info => info.Name == "CYRORIOAgent"))
                {
                    Information("Excluded alert with CYRORIOAgent");
                    return result;
                }
                if (alertSoftwareChanges.Detail.SoftwareChangesInfos.Any(info => info.Name == "Microsoft.NETCore.App"))
                {
                    Information("Excluded alert with Microsoft.NETCore.App");
                    return result;
                }


                // A fresh GUID is generated on every run, so each detected change set becomes a
                // separate alert stamped with the current time.
                if (alertSoftwareChanges.Detail.SoftwareChangesInfos.Count > 0)
                {
                    alertSoftwareChanges.BeginUtcTime = DateTime.UtcNow;
                    alertSoftwareChanges.Type = AlertType.SoftwareChanges.ToString();
                    alertSoftwareChanges.AlertId = Guid.NewGuid().ToString();
                    alertSoftwareChanges.State = AlertState.Warning;
                    alertSoftwareChanges.Title = "Software changes";
                    alertSoftwareChanges.Message = "Software installed or removed";
                    alertSoftwareChanges.UpdateData();

                    result = new SummaryAlertInfo();
                    // Marked as new because each run that reaches this point has a fresh AlertId.
                    result.IsNewAlert = true;
                    result.CopyFrom(alertSoftwareChanges);
                }
                Information("[SOFTWARE ALERT PROCESSING] ...DONE");
            }
            catch (Exception ex)
            {
                Error("[SOFTWARE ALERT PROCESSING] ...ERROR ", ex);
            }


            return result;
        }
    }
}
