/*
 * Builds the Windows Update summary state. It first checks that the wuauserv service exists and is
 * not disabled and that the auto-update policy is on. Any failed check gives Alarm, and the method
 * returns early. Otherwise it counts important and critical updates from the available-updates
 * file and then adds the OS-upgrade policy, any search error from the status file and a pending
 * reboot. ChangeState merges each finding into one result: it appends the description lines and
 * never lowers an Alarm. Only the polling produces results, because the constructor does not call
 * Refresh.
 */
using System;
using System.Collections.Generic;
using CYRORIO.Root;
using AlertCommon;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Plugins.Shared.Runtime;
using CYRORIO.Plugins.CommonDefines;
using Microsoft.Win32;
using System.IO;
using CYRORIO.Plugins.Extensions.ServicesExp;
using System.ServiceProcess;

namespace CYRORIO.Plugins.Shared.Summary.Collectors
{
    public class UpdateCollector : SummaryStateCollector
    {
        /// <summary>
        /// Replaced on each full run of GetSummaryStateInfo. It keeps its old contents when a run
        /// returns early at Alarm.
        /// </summary>
        public List<UpdateInfo> UpdateInfoList { get; set; } = new();
        /// <summary>
        /// Serializes reads of the available-updates file in LoadAvailable.
        /// </summary>
        object _Locker = new();

        public UpdateCollector(TimeSpan dueTime, TimeSpan period, Common common) : base(dueTime, period, common, "UPDATE")
        {
            PollingStart();
        }

        public override void Refresh()
        {
            PutResult(new SummaryStateInfoExt()
            {
                SummaryStateInfo = GetSummaryStateInfo(),
            });
        }
        public bool ServiceIsPresent()
        {
            var helperWrapper = new ServicesHelper();
            return helperWrapper.FindServiceByName("wuauserv");
        }
        /// <summary>
        /// Counts as enabled whenever StartType is not Disabled, including when CurrentService is
        /// null, because null is not equal to Disabled.
        /// </summary>
        public bool ServiceIsEnabled()
        {
            var helperWrapper = new ServicesHelper();
            if (helperWrapper.FindServiceByName("wuauserv"))
            {
                if (helperWrapper.CurrentService?.StartType != ServiceStartMode.Disabled)
                {
                    return true;
                }
            }
            return false;
        }
        public bool AutoUpdateIsOn()
        {
            // The path is relative to HKLM. A missing key or value counts as auto-update on,
            // and only NoAutoUpdate = 1 counts as off.
            var result = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Policies\\Microsoft\\Windows\\WindowsUpdate\\AU");
            if (result != null)
            {
                var AUOptions = result.GetValue("NoAutoUpdate");
                if (AUOptions != null && Convert.ToInt64(AUOptions) == 1)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns false only when DisableOSUpgrade is 1. A non-numeric value makes Convert.ToInt64
        /// throw, which GetSummaryStateInfo catches.
        /// </summary>
        public bool EnableOSUpgrade()
        {
            var result = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Policies\\Microsoft\\WindowsStore");
            if (result != null)
            {
                var AUOptions = result.GetValue("DisableOSUpgrade");
                if (AUOptions != null && Convert.ToInt64(AUOptions) == 1)
                {
                    return false;
                }
            }
            return true;
        }
        public bool IsRebootRequired()
        {
            try
            {
                // The presence of the key alone means a reboot is needed; none of its values are
                // read.
                return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired") != null;
            }
            catch (Exception ex)
            {
                Error(ex);
            }

            return false;
        }
        /// <summary>
        /// Does nothing when checkingValue is false. The first triggered call replaces the
        /// "Pending" description and later calls append with "; ". State takes the new value unless
        /// it is already Alarm, so Alarm is final. For example, OK followed by a reboot check gives
        /// Warning with "All important and critical updates are installed; Reboot required".
        /// </summary>
        void ChangeState(SummaryStateInfo result, bool checkingValue, string state, string descriptionLine)
        {
            if (checkingValue)
            {
                if (result.State != SummaryState.Pending)
                {
                    string delimiter = "; ";
                    if (String.IsNullOrEmpty(result.Description))
                    {
                        delimiter = string.Empty;
                    }
                    result.Description = result.Description + delimiter + descriptionLine;
                }
                else
                {
                    result.Description = descriptionLine ?? "";
                }

                if (result.State != SummaryState.Alarm)
                {
                    result.State = state;
                }
                Information("[UPDATE][STATE][CHANGE] State: " + result.State + " Description: " + result.Description, false);
            }
        }
        public SummaryStateInfo GetSummaryStateInfo()
        {
            var result = new SummaryStateInfo()
            {
                Title = "Update",
                State = SummaryState.Pending,
                Description = "Pending"
            };
            try
            {
                ChangeState(result, !ServiceIsPresent(), SummaryState.Alarm, "Windows update service is not found");
                ChangeState(result, !ServiceIsEnabled(), SummaryState.Alarm, "Windows update service is disabled");
                ChangeState(result, !AutoUpdateIsOn(), SummaryState.Alarm, "Auto-update is turned off");

                // Any prerequisite failure stops here, so Value stays unset and no update data is
                // read.
                if (result.State == SummaryState.Alarm)
                {
                    return result;
                }

                UpdateInfoList.Clear();
                UpdateInfoList.AddRange(LoadAvailable());
                var countCritical = 0;
                var countImportant = 0;
                foreach (var i in UpdateInfoList)
                {
                    // One severity string that contains both words is counted in both totals.
                    if (!String.IsNullOrEmpty(i.Severity))
                    {
                        if (i.Severity.Contains("Important", StringComparison.InvariantCultureIgnoreCase))
                        {
                            countImportant++;
                        }
                        if (i.Severity.Contains("Critical", StringComparison.InvariantCultureIgnoreCase))
                        {
                            countCritical++;
                        }
                    }
                }

                var sum = countImportant + countCritical;
                // When there are no updates Value stays unset. Two important and one critical give
                // Value "3", Warning, and both description lines.
                if (sum == 0)
                {
                    ChangeState(result, true, SummaryState.OK, "All important and critical updates are installed");
                }
                else
                {
                    result.Value = sum.ToString();
                    if (countImportant > 0)
                    {
                        ChangeState(result, true, SummaryState.Warning, "Available important updates");
                    }
                    if (countCritical > 0)
                    {
                        ChangeState(result, true, SummaryState.Warning, "Available critical updates");
                    }
                }

                ChangeState(result, !EnableOSUpgrade(), SummaryState.Warning, "OS upgrade is disabled");

                try
                {
                    var s = LoadStatus();
                    // The comparison with true also covers a null status.
                    if (s?.IsSearchError() == true)
                    {
                        if (!String.IsNullOrEmpty(s?.SearchError))
                        {
                            ChangeState(result, true, SummaryState.Warning, s.SearchError);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // LoadStatus handles its own file errors, so this mainly covers exceptions
                    // from IsSearchError.
                    Information("LoadStatus() call exception: " + ex.Message, false);
                }

                ChangeState(result, IsRebootRequired(), SummaryState.Warning, "Reboot required");
            }
            catch (Exception ex)
            {
                // The result is returned in whatever state it had reached; it is still Pending if
                // the first check threw.
                Error(ex);
            }

            return result;
        }
        /// <summary>
        /// Returns an empty list when the file is missing or reading it fails. A null from
        /// Deserialize is returned as is, and AddRange then throws, which the outer catch handles.
        /// </summary>
        public List<UpdateInfo> LoadAvailable()
        {
            lock (_Locker)
            {
                try
                {
                    if (File.Exists(CommonPaths.UpdatesAvailableFile))
                    {
                        return Deserialize<List<UpdateInfo>>(File.ReadAllText(CommonPaths.UpdatesAvailableFile));
                    }
                }
                catch (Exception ex)
                {
                    Error(ex);
                }
                return new List<UpdateInfo>();
            }
        }
        /// <summary>
        /// Returns null when the status file is missing or cannot be read.
        /// </summary>
        public UpdatesExplorer.UpdateStatus LoadStatus()
        {
            try
            {
                if (File.Exists(CommonPaths.UpdatesStatusFile))
                {
                    return Deserialize<UpdatesExplorer.UpdateStatus>(File.ReadAllText(CommonPaths.UpdatesStatusFile));
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
            return null;
        }
    }
}
