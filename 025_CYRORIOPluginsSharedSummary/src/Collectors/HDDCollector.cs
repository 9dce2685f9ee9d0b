/*
 * Reports disk usage as a summary state. A first pass sets a provisional Value from the first
 * fixed drive that DriveInfo can read. A second pass collects volumes from HddDataReadHelper,
 * keeps those that pass the settings filters, computes each one's usage and reports the highest
 * with its state. The volume with the highest usage is also stored in a static field shared by all
 * instances and guarded by a lock, so other code can read it through GetLastDriveInfo.
 */
using AlertCommon;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.Shared.Hdd;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;

using System;
using System.Collections.Generic;
using System.IO;

namespace CYRORIO.Plugins.Shared.Summary.Collectors
{
    public class HDDCollector : SummaryStateCollector
    {
        /// <summary>
        /// Static, so every HDDCollector instance writes to and reads the same value; it is
        /// accessed only under _LastDriveInfoLocker.
        /// </summary>
        private static DiskLetter _LastDriveInfo;
        private static object _LastDriveInfoLocker = new();
        public HDDCollector(TimeSpan dueTime, TimeSpan period, Common common) : base(dueTime, period, common, "HDD")
        {
            Refresh();
            PollingStart();
        }
        public override void Refresh()
        {
            PutResult(new SummaryStateInfoExt()
            {
                SummaryStateInfo = GetSummaryStateInfo(),
            });
        }

        public static DiskLetter GetLastDriveInfo()
        {
            lock (_LastDriveInfoLocker)
            {
                return _LastDriveInfo;
            }
        }
        public static void SetLastDriveInfo(DiskLetter info)
        {
            lock (_LastDriveInfoLocker)
            {
                _LastDriveInfo = info;
            }
        }

        /// <summary>
        /// Usage of the volume last chosen as the maximum in GetSummaryStateInfo.
        /// </summary>
        public double LastDriveUsagePercent { get; private set; }
        public SummaryStateInfo GetSummaryStateInfo()
        {
            var result = new SummaryStateInfo()
            {
                Title = "HDD usage percentage:",
                State = SummaryState.Pending,
                Description = "Pending",
                ExtData = new[] { new KeyValueData() { Key = "AlertPercent", Value = $"{SettingsAlerts.Settings.LowDiskSpace.AlertPercent}" }
                }
            };
            try
            {
                // Only the first fixed drive that reads without error is used, because of the
                // break. If that drive throws, the error is logged and the loop tries the next
                // fixed drive.
                foreach (var driveInfo in DriveInfo.GetDrives())
                {
                    if (driveInfo.DriveType == DriveType.Fixed)
                    {
                        try
                        {
                            result.State = SummaryState.OK;
                            result.Description = "Ok";

                            // For example, a 500 GB drive with 125 GB free gives 75.
                            var totalUsagePercent = Math.Round((driveInfo.TotalSize - driveInfo.AvailableFreeSpace) * 100.0 / driveInfo.TotalSize, 2);
                            result.Value = totalUsagePercent.ToString();
                            break;
                        }
                        catch (Exception ex)
                        {
                            Error(ex);
                        }
                    }
                }

                // The fields set by the first pass are overwritten at the end of the method, so
                // its Value survives only if a step after this one throws.
                var hDDDataReadHelper = new HddDataReadHelper(this);
                var hDDInfoList = hDDDataReadHelper.GetHddInfo(true);

                var drives = new List<DiskLetter>();
                foreach (var hDDInfo in hDDInfoList)
                {
                    foreach (var drive in hDDInfo.DriveLetters)
                    {
                        // A volume is kept only if its label, letter, device and boot status all
                        // pass the filters. Contains drops duplicates by DiskLetter equality.
                        if (SettingsAlerts.FilterVolumeLabel(drive.VolumeLabel) &&
                            SettingsAlerts.FilterVolumeLabel(drive.LetterName) &&
                            hDDDataReadHelper.FilterRemovableDisk(hDDInfo.Basic.DeviceId) &&
                            SettingsAlerts.FilterBootVolume(drive.LetterName) &&
                            !drives.Contains(drive))
                        {
                            drives.Add(drive);
                        }
                    }
                }

                // The maximum starts at 0 and the test is <=, so a volume at 0% is still chosen
                // and, on a tie, the later volume wins. With no volumes left, the result is Value
                // "0" with State Pending.
                var maxUsagePercent = 0.0;
                var maxUsageResultState = SummaryState.Pending;
                var maxUsageResultDescription = "Pending";

                foreach (var drive in drives)
                {
                    try
                    {
                        var totalUsagePercent = Math.Round((drive.TotalSpace - drive.AvailableFreeSpace) * 100.0 / drive.TotalSpace, 2);

                        var resultState = SummaryState.OK;
                        var resultDescription = "Ok";
                        // Alarm is tested first, so a volume above AlertPercent never gets
                        // Warning.
                        if (totalUsagePercent > SettingsAlerts.Settings.LowDiskSpace.AlertPercent)
                        {
                            resultState = SummaryState.Alarm;
                            resultDescription = "Alarm";
                        }
                        else if (totalUsagePercent > SettingsAlerts.Settings.LowDiskSpace.WarningPercent)
                        {
                            resultState = SummaryState.Warning;
                            resultDescription = "Warning";
                        }

                        if (maxUsagePercent <= totalUsagePercent)
                        {
                            maxUsagePercent = totalUsagePercent;
                            // These values are updated each time the maximum grows, so they end up
                            // describing the volume with the highest usage.
                            LastDriveUsagePercent = totalUsagePercent;
                            SetLastDriveInfo(drive);

                            maxUsageResultState = resultState;
                            maxUsageResultDescription = resultDescription;
                        }
                    }
                    catch (Exception ex)
                    {
                        Error(ex);
                    }
                }

                result.Value = maxUsagePercent.ToString();
                result.State = maxUsageResultState;
                result.Description = maxUsageResultDescription;
            }
            catch (Exception ex)
            {
                result.State = SummaryState.Alarm;
                result.Description = ex.Message;
                Error(ex);
            }

            return result;
        }
    }
}
