/*
 * Builds a health summary of a macOS host and keeps refreshing it in the background. Each
 * GetResult call first creates the alert, collector and reader objects once. It then runs one
 * refresh, which asks every collector for its section and passes the values to the matching alert.
 * Finally it starts a polling thread that repeats that refresh every PollingDelayMs. Refreshes and
 * performance snapshots share one lock, so they never run at the same time. Post-actions and
 * clearing of alerts' new status happen only on full requests, while polling always passes
 * onlyRefresh as true, and when polling ends CloseAll closes the collectors and saves the alerts.
 */
using CYRORIO.macOS.Common;
using CYRORIO.macOS.Common.OSDataReaders;
using CYRORIO.macOS.Plugins.Shared.Alerts;
using CYRORIO.macOS.Plugins.Shared.Collectors;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.Extensions.PostAction;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CYRORIO.macOS.Common.Models;
using CYRORIO.macOS.Tools;

namespace CYRORIO.macOS.Plugins.Shared
{
    public class ResultCollector : CYRORIO.Root.Common
    {
        public TopReader TopReader { get; set; }

        public CPURAMTotalReader CPURAMTotalReader { get; set; }

        public AllAlerts Alerts { get; set; }

        public AllCollectors Collectors { get; set; }

        /// <summary>
        /// Set only after every alert, collector and reader below has been created and loaded;
        /// until then those properties are null and any refresh would throw.
        /// </summary>
        public bool IsInitialization { get; private set; } = false;

        /// <summary>
        /// Guards against starting a second polling thread; CloseAll sets it back to false, which
        /// ends the polling loop at its next check and lets a later call start a new thread.
        /// </summary>
        public bool IsPollingOn { get; private set; } = false;

        PerformanceDescriptorList _PerformanceDescriptorList = null;
        /// <summary>
        /// True only while GetPerformanceInfo is building a list; its finally block clears it even
        /// when a read throws.
        /// </summary>
        bool _PerformanceDescriptorListBusy = false;


        /// <summary>
        /// 1000 * 90 = 90,000 ms, so polling waits 90 seconds between refreshes, counted from the
        /// end of one refresh to the start of the next.
        /// </summary>
        public long PollingDelayMs { get; set; } = 1000 * 90;

        public int RefreshCountLimit { get; set; } = 10;

        private Object _CheckAndPollingLocker = new Object();

        /// <summary>
        /// Shared by _Refresh and GetPerformanceInfo so a summary refresh and a performance
        /// snapshot never use the readers at the same time.
        /// </summary>
        private Object _RefreshLocker = new Object();

        public ResultCollector(CYRORIO.Root.Common common) : base(common)
        {
        }

        public void CheckAndInitialization()
        {
            if (!IsInitialization)
            {
                // Only the first successful call pays this 5,000 ms wait; later calls skip the
                // whole block.
                Sleep(5000);
                Alerts = new AllAlerts(this);
                Collectors = new AllCollectors(this);
                TopReader = new TopReader(this);
                CPURAMTotalReader = new CPURAMTotalReader(this);
                // Alerts are loaded before the first refresh so their saved state is in place when
                // values are first fed to them.
                Alerts.Load();
                CPURAMTotalReader.Refresh();
                // Set last, so if any constructor or Load throws, the flag stays false and the
                // next call rebuilds everything.
                IsInitialization = true;
            }
        }

        public void CheckAndPolling()
        {
            // The lock makes check-and-start atomic, so two concurrent requests cannot both see
            // polling off and start two threads.
            lock (_CheckAndPollingLocker)
            {
                if (!IsPollingOn)
                {
                    try
                    {
                        Thread pollingThread = new Thread(() =>
                        {
                            try
                            {
                                Stopwatch sw = new Stopwatch();
                                sw.Start();
                                // Refreshes first and then waits, so the thread's first refresh
                                // follows right after the one GetResult just ran.
                                while (!CancellationToken.IsCancellationRequested && IsPollingOn)
                                {
                                    _Refresh(true);
                                    sw.Restart();
                                    // Waiting in 100 ms steps lets cancellation be noticed within
                                    // about 100 ms instead of after the full delay; IsPollingOn
                                    // turning false is only seen once the wait ends.
                                    while (sw.ElapsedMilliseconds < PollingDelayMs && !CancellationToken.IsCancellationRequested)
                                    {
                                        Sleep(100);
                                    }
                                }
                                sw.Stop();
                            }
                            catch (Exception e)
                            {
                                Error(e);
                            }
                            finally
                            {
                                // Whether the loop ends by cancellation, by polling being turned
                                // off or by an exception, collectors are closed, alerts are saved
                                // and IsPollingOn is reset.
                                CloseAll();
                            }
                        });
                        // Set before Start, so the new thread sees it. If thread creation throws,
                        // polling is turned off again and the next call retries.
                        IsPollingOn = true;
                        pollingThread.Start();

                    }
                    catch (Exception e)
                    {
                        // Undoes the flag so the next GetResult tries to start polling again.
                        IsPollingOn = false;
                        Error(e);
                    }
                }
            }
        }

        public void CloseAll()
        {
            try
            {
                Information("Close all data collectors and Alerts. Polling stop", false);
                // Cleared first so the polling loop stops even if closing the collectors throws;
                // if called before initialization, Collectors is null and the exception is only
                // logged.
                IsPollingOn = false;
                Collectors.Close();
                Alerts.Save();
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        /// <summary>
        /// Builds a result with alerts (and post-actions unless onlyRefresh), then makes sure
        /// background polling is running.
        /// </summary>
        public SummaryInfo GetResult(bool onlyRefresh)
        {
            // Initialization must come first because _Refresh dereferences CPURAMTotalReader,
            // Collectors and Alerts without null checks.
            CheckAndInitialization();
            SummaryInfo result = _Refresh(onlyRefresh);
            CheckAndPolling();
            return result;
        }

        public SummaryInfo _Refresh(bool onlyRefresh)
        {
            lock (_RefreshLocker)
            {
                Information($"[RESULT COLLECTOR] Refresh. Build Alerts For GetInfo request = {onlyRefresh}", false);
                SummaryInfo result = new SummaryInfo();
                List<SummaryAlertInfo> alerts = new List<SummaryAlertInfo>();
                // Six sections start as blank objects so they are never null in the result, even
                // when their collector throws.
                FillEmpty(result);
                // Refreshed before CPU and RAM run, because both copy its process list into their
                // alerts.
                CPURAMTotalReader.Refresh();
                // Each section catches its own exceptions, so one failing collector leaves the
                // rest of the summary intact.
                CPU(result, alerts, onlyRefresh);
                RAM(result, alerts, onlyRefresh);
                HDD(result, alerts, onlyRefresh);
                Temperature(result, alerts, onlyRefresh);
                Time(result, alerts, onlyRefresh);
                Update(result, alerts, onlyRefresh);
                EventLog(result, alerts, onlyRefresh);
                Software(result, alerts, onlyRefresh);
                SMART(result, alerts, onlyRefresh);
                Services(result, alerts, onlyRefresh);
                // Done after every section has been fed to its alert, so only the returned text
                // changes: for example "12,5" becomes "12.5".
                if (result.CPU?.Value != null) result.CPU.Value = result.CPU.Value.Replace(',', '.');
                if (result.RAM?.Value != null) result.RAM.Value = result.RAM.Value.Replace(',', '.');
                if (result.HDD?.Value != null) result.HDD.Value = result.HDD.Value.Replace(',', '.');
                // Post-actions and clearing of the new status run only for full requests, and only
                // after post-actions have received the collected alerts.
                if (!onlyRefresh)
                {
                    PostAction.Processing(this, SettingsAlerts.PostActions, alerts);
                    Alerts.DisableIsNewStatus();
                }
                result.Alerts = alerts.ToArray();
                Information($"[RESULT COLLECTOR] Refresh done. Build Alerts For GetInfo request = {onlyRefresh}", false);
                return result;
            }
        }

        public void CPU(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                result.CPU = Collectors.CPUCollector.GetSummaryStateInfo();
                if (result.CPU != null && result.CPU.Value != null)
                {
                    Alerts.CPUAlert.Processes = CPURAMTotalReader.Processes;
                    // The To helper converts the text value to a double and logs the offending
                    // string through the callback when conversion fails.
                    Alerts.CPUAlert.Processing(new To((string errorValue) => { Error($"[CONVERT ERROR] CPU Value == \"{errorValue}\""); }).Double(result.CPU.Value));
                    SummaryAlertInfo alert = Alerts.CPUAlert.GetResult(onlyRefresh);
                    // A null result means the alert has nothing to report, so nothing is added.
                    if (alert != null) alerts.Add(alert);
                }
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        public void RAM(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                result.RAM = Collectors.RAMCollector.GetSummaryStateInfo();
                if (result.RAM != null && result.RAM.Value != null)
                {
                    // RAM alerts get the same process list as CPU, taken from the reader refreshed
                    // at the start of _Refresh.
                    Alerts.RAMAlert.Processes = CPURAMTotalReader.Processes;
                    Alerts.RAMAlert.Processing(new To((string errorValue) => { Error($"[CONVERT ERROR] RAM Value == \"{errorValue}\""); }).Double(result.RAM.Value));
                    SummaryAlertInfo alert = Alerts.RAMAlert.GetResult(onlyRefresh);
                    if (alert != null) alerts.Add(alert);
                }
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        public void HDD(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                result.HDD = Collectors.HDDCollector.GetSummaryStateInfo();
                if (result.HDD != null && result.HDD.Value != null)
                {
                    // Besides the percentage, the alert receives the total and free space the HDD
                    // collector reports for its current volume.
                    Alerts.HDDAlert.Processing(new To((string errorValue) => { Error($"[CONVERT ERROR] HDD Value == \"{errorValue}\""); }).Double(result.HDD.Value), Collectors.HDDCollector.CurrentLetterTotalSpace, Collectors.HDDCollector.CurrentLetterFreeSpace);
                }
                // Unlike CPU and RAM, the result is requested even when no value was read, so the
                // alert can still report its existing state.
                SummaryAlertInfo alert = Alerts.HDDAlert.GetResult(onlyRefresh);
                if (alert != null) alerts.Add(alert);
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        public void SMART(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                result.SMART = Collectors.HDDCollector.SMART();

                // Alarm or Warning is passed as false and any other state as true; if SMART()
                // returns null, reading State throws and the exception is logged.
                if (result.SMART.State == SummaryState.Alarm || result.SMART.State == SummaryState.Warning)
                {
                    Alerts.SMARTAlert.Processing(false);
                }
                else
                {
                    Alerts.SMARTAlert.Processing(true);
                }
                SummaryAlertInfo alert = Alerts.SMARTAlert.GetResult(onlyRefresh);
                if (alert != null)
                {
                    alerts.Add(alert);
                    // Any SMART alert forces both State and Value to Alarm, overriding what the
                    // collector reported.
                    result.SMART.State = SummaryState.Alarm;
                    result.SMART.Value = SummaryState.Alarm;
                }
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        public void Temperature(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                result.Temperature = Collectors.TemperatureCollector.GetSummaryStateInfo();
                // LastLevel is passed on every refresh, independent of the state shown in the
                // summary.
                Alerts.TemperatureAlert.Processing(Collectors.TemperatureCollector.LastLevel);
                SummaryAlertInfo alert = Alerts.TemperatureAlert.GetResult(onlyRefresh);
                if (alert != null)
                {
                    alerts.Add(alert);
                    // An alert upgrades the displayed state to Alarm; if the collector returned
                    // null here, this throws and is logged after the alert was already added.
                    result.Temperature.State = SummaryState.Alarm;
                }
            }
            catch (Exception e)
            {
                Error(e);
            }
        }


        public void Services(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                // Maps each service to name, display name and state, the form the service alert
                // compares.
                var servicesArray = Collectors.ServicesCollector.GetServices().Select(s => new CYRORIO.Plugins.AlertCommon.Alerts.ServiceStateInfoExtended() { Name = s.Name, FullName = s.DisplayName, Action = s.State }).ToArray();

                // Polling only reads the service list; alert processing happens only for full
                // requests.
                if (!onlyRefresh)
                {
                    SummaryAlertInfo alert = Alerts.ServiceAlert.ProcessingAndGetResult(servicesArray, null, onlyRefresh);
                    if (alert != null) alerts.Add(alert);
                }
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        public void Time(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                result.SystemTime = Collectors.TimeCollector.GetSummaryStateInfo();
                // A time state of NotAvailable means there is no offset worth checking, so the
                // alert is skipped.
                if (result.SystemTime != null && result.SystemTime.State != SummaryState.NotAvailable)
                {
                    Alerts.TimeAlert.Processing(Collectors.TimeCollector.LastTimeOffset);
                    SummaryAlertInfo alert = Alerts.TimeAlert.GetResult(onlyRefresh);
                    if (alert != null)
                    {
                        alerts.Add(alert);
                        result.SystemTime.State = SummaryState.Alarm;
                    }
                }
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        public void Update(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                // Update and EventLog only fill their sections; no alert is evaluated for them
                // here.
                result.Update = Collectors.UpdateCollector.GetSummaryStateInfo();
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        public void EventLog(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                result.EventLog = Collectors.EventLogCollector.GetSummaryStateInfo();
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        public void Software(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                // Reading installed software is skipped entirely on polling refreshes.
                if (!onlyRefresh)
                {
                    Information("[SOFTWARE ALERT] START...", false);
                    SoftwareInfo[] s = Collectors.SoftwareCollector.GetInfo();
                    Information($"[SOFTWARE ALERT] APP COUNT = {s?.Length}", false);
                    // A null or empty application list produces no software alert.
                    if (s != null && s.Length > 0)
                    {
                        // The inner try logs alert failures with their own tag, separate from
                        // failures while reading the list.
                        try
                        {
                            SummaryAlertInfo alert = Alerts?.SoftwareAlert?.ProcessingAndGetResult(s);
                            if (alert != null) alerts.Add(alert);
                        }
                        catch (Exception e)
                        {
                            Error("[SOFTWARE ALERT] PROCESSING AND GET RESULT ", e);
                        }
                    }
                    Information("[SOFTWARE ALERT] ...DONE", false);
                }
            }
            catch (Exception e)
            {
                Error(e);
                Information("[SOFTWARE ALERT] ...ERROR", false);
            }
        }

        public PerformanceDescriptorList GetPerformanceInfo()
        {
            lock (_RefreshLocker)
            {
                if (_PerformanceDescriptorListBusy==true) {
                    while (_PerformanceDescriptorListBusy == true) {
                        Sleep(10);
                    }
                    return _PerformanceDescriptorList;
                }
                _PerformanceDescriptorListBusy = true;
                PerformanceDescriptorList result = new PerformanceDescriptorList();
                try
                {
                    // Disk and network rates come from TopReader, while CPU and memory come from
                    // the freshly refreshed total reader.
                    TopDescriptor topInfo = TopReader.Read();
                    CPURAMTotalReader.Refresh();                    
                    result.Counters.Add(new PerfromanceDescriptor() { Name = "ProcessorTime", Description = "CPU Usage (%)", Instance = "_Total", Value = CPURAMTotalReader.CPUUsagePercent });
                    // Byte counts are divided by 1024 to match the KB unit in the description,
                    // e.g. 8,589,934,592 bytes becomes 8,388,608 KB.
                    result.Counters.Add(new PerfromanceDescriptor() { Name = "UsedRAM", Description = "Used RAM (KB)", Instance = "Common", Value = CPURAMTotalReader.MemoryUsageBytes / 1024 });
                    result.Counters.Add(new PerfromanceDescriptor() { Name = "TotalRAM", Description = "Total RAM (KB)", Instance = "Common", Value = CPURAMTotalReader.TotalMemoryBytes / 1024 });
                    result.Counters.Add(new PerfromanceDescriptor() { Name = "HDDRead", Description = "HDD Read operations (bytes/sec)", Instance = "Common", Value = topInfo.PhysicalDiskDiskReadBytesPerSec });
                    result.Counters.Add(new PerfromanceDescriptor() { Name = "HDDWrite", Description = "HDD Write operations (bytes/sec)", Instance = "Common", Value = topInfo.PhysicalDiskDiskWriteBytesPerSec });
                    result.Counters.Add(new PerfromanceDescriptor() { Name = "NetworkReceived", Description = "Network received data (Mbit/sec)", Instance = "Common", Value = topInfo.TotalMBitReceivedPerSec });
                    result.Counters.Add(new PerfromanceDescriptor() { Name = "NetworkSent", Description = "Network sent data (Mbit/sec)", Instance = "Common", Value = topInfo.TotalMBitSentPerSec });
                }
                catch (Exception e)
                {
                    Error(e);
                }
                finally
                {
                    // The list is cached even after an exception, so it may hold only the counters
                    // added before the failure.
                    _PerformanceDescriptorList = result;
                    _PerformanceDescriptorListBusy = false;
                }

                return result;
            }
        }

        /// <summary>
        /// Only these six sections are blanked; CPU, RAM and HDD are assigned directly by their own
        /// steps.
        /// </summary>
        public void FillEmpty(SummaryInfo summary)
        {
            summary.Antivirus = new SummaryStateInfo() { Title = string.Empty, State = string.Empty, Description = string.Empty, Value = string.Empty };
            summary.Temperature = new SummaryStateInfo() { Title = string.Empty, State = string.Empty, Description = string.Empty, Value = string.Empty };
            summary.SystemTime = new SummaryStateInfo() { Title = string.Empty, State = string.Empty, Description = string.Empty, Value = string.Empty };
            summary.Update = new SummaryStateInfo() { Title = string.Empty, State = string.Empty, Description = string.Empty, Value = string.Empty };
            summary.SMART = new SummaryStateInfo() { Title = string.Empty, State = string.Empty, Description = string.Empty, Value = string.Empty };
            summary.EventLog = new SummaryStateInfo() { Title = string.Empty, State = string.Empty, Description = string.Empty, Value = string.Empty };
        }
    }
}
