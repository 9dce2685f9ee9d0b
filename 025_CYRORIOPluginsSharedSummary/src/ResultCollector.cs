/*
 * Assembles a SummaryInfo for the machine from the collectors and runs each alert over the fresh
 * readings. The base Collector is given ten- and sixty-second TimeSpans and the name RESULT.
 * GetResult walks a fixed list of section methods under one lock. Each section copies a collector
 * reading into the result, feeds the alert that watches it, and adds any SummaryAlertInfo it
 * produces to a shared list. When onlyRefresh is false, post actions then run over that list and
 * the alerts' new flags are cleared.
 */
using CYRORIO.Plugins.AlertCommon.Alerts;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.Extensions.PostAction;
using CYRORIO.Plugins.Shared.Summary.Collectors;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;


namespace CYRORIO.Plugins.Shared.Summary
{
    public class ResultCollector : global::AlertCommon.Collector
    {
        /// <summary>
        /// The order matters. Alerts and Collectors must exist before Refresh, because every
        /// section reads them. Alerts.Load runs first so that saved alert state is restored before
        /// the first readings are processed. PollingStart comes last, after one full result has
        /// been built.
        /// </summary>
        public ResultCollector(Common common) : base(new TimeSpan(0, 0, 10), new TimeSpan(0, 0, 60), common, "RESULT")
        {
            Alerts = new AllAlerts(this);
            Collectors = new AllCollectors(this);
            Sleep(1000);
            Alerts.Load();
            
            Refresh();

            PollingStart();
        }

        public AllAlerts Alerts { get; set; }
        public AllCollectors Collectors { get; set; }

        private readonly object _ResultLocker = new object();

        /// <summary>
        /// Builds a full result with onlyRefresh true and no antivirus activity. No post actions
        /// run, the new flags stay set, and the returned SummaryInfo is discarded.
        /// </summary>
        public override void Refresh()
        {
            GetResult(false, true);
        }

        /// <summary>
        /// base.Close runs before the collectors close and the alerts save. One try wraps all three
        /// steps, so if closing the collectors throws, Alerts.Save is skipped and the current alert
        /// state is not written.
        /// </summary>
        public void CloseAll()
        {
            try
            {
                Information("Close all data collectors and Alerts. Polling stop");
                base.Close();
                Collectors.Close();
                Alerts.Save();
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        /// <summary>
        /// Get result
        /// </summary>
        public SummaryInfo GetResult(bool addAVAInfo, bool onlyRefresh)
        {
            // The lock serializes callers, for example Refresh and external requests. This matters
            // because the sections change shared alert state such as the process lists and
            // Processing inputs.
            lock (_ResultLocker)
            {
                var result = new SummaryInfo();
                var alerts = new List<SummaryAlertInfo>();

                // Each section catches its own exceptions. A failing section leaves its part of
                // the result unset while the others still run. This order also fixes the order of
                // the alerts in the returned array.
                CPU(result, alerts, onlyRefresh);
                RAM(result, alerts, onlyRefresh);
                HDD(result, alerts, onlyRefresh);
                Hardware(result, alerts, onlyRefresh);
                Software(result, alerts, onlyRefresh);
                Temperature(result, alerts, onlyRefresh);
                SMART(result, alerts, onlyRefresh);
                EventLog(result, alerts, onlyRefresh);
                Antivirus(result, alerts, onlyRefresh, addAVAInfo);
                Update(result, alerts, onlyRefresh);
                Time(result, alerts, onlyRefresh);
                Services(result, alerts, onlyRefresh);

                // Values formatted with a comma decimal separator are normalized to a dot, so
                // "12,5" becomes "12.5". A null Value stays null.
                if (result.CPU != null)
                {
                    result.CPU.Value = result.CPU.Value?.Replace(',', '.');
                }

                if (result.RAM != null)
                {
                    result.RAM.Value = result.RAM.Value?.Replace(',', '.');
                }

                if (result.HDD != null)
                {
                    result.HDD.Value = result.HDD.Value?.Replace(',', '.');
                }

                // Post actions and the clearing of new flags run only on a full alert pass. They
                // see every alert gathered above, including antivirus activity when it was
                // requested.
                if (!onlyRefresh)
                {
                    PostAction.Processing(this, SettingsAlerts.PostActions, alerts);
                    Alerts.DisableIsNewStatus();
                }

                result.Alerts = alerts.ToArray();

                return result;
            }
        }

        /// <summary>
        /// On a refresh pass, hardware data is neither collected nor checked. Otherwise the
        /// filtered list goes to HardwareAlert as an array, and a non-null result is added. This
        /// section never sets a field on result.
        /// </summary>
        public void Hardware(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                if (!onlyRefresh)
                {
                    var info = SettingsAlerts.Filter(Collectors.HardwareCollector.GetHardwareInfo());
                    var softwareAlert = Alerts.HardwareAlert.ProcessingAndGetResult(info.ToArray());
                    if (softwareAlert != null)
                    {
                        alerts.Add(softwareAlert);
                    }
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        public void Software(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                // Software information is collected on every pass, refresh included, using the
                // base collector's logger and cancellation token. Only alert processing is skipped
                // on a refresh pass.
                var info = Collectors.SoftwareCollector.GetSoftwareInfo(ExternalLogger, CancellationToken);
                if (!onlyRefresh)
                {
                    var softwareAlert = Alerts.SoftwareAlert.ProcessingAndGetResult(info);
                    if (softwareAlert != null)
                    {
                        alerts.Add(softwareAlert);
                    }
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        public void Services(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                // Each service is projected into ServiceStateInfoExtended. Name is kept,
                // DisplayName becomes FullName, and State becomes Action.
                var services = Collectors.ServicesCollector.GetServices().Select(s => new ServiceStateInfoExtended{Name = s.Name, FullName = s.DisplayName, Action = s.State}).ToArray();
                if (!onlyRefresh)
                {
                    // Environment.TickCount64 counts milliseconds since system start, so
                    // subtracting it from UtcNow gives the approximate UTC boot time. The
                    // onlyRefresh passed here is always false inside this branch.
                    var serviceAlert = Alerts.ServiceAlert.ProcessingAndGetResult(services, DateTime.UtcNow - TimeSpan.FromMilliseconds(Environment.TickCount64), onlyRefresh);
                    if (serviceAlert != null) alerts.Add(serviceAlert);
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        public void Temperature(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                // A NotAvailable entry carrying the threshold is set first. The summary therefore
                // still shows this section when the reader returns Double.MinValue or throws.
                result.Temperature = new SummaryStateInfo()
                {
                    Title = "CPU Temperature",
                    State = SummaryState.NotAvailable,
                    ExtData = [new KeyValueData { Key = nameof(SettingsAlerts.Settings.HighTemperature.AlertHighTemperature), Value = $"{SettingsAlerts.Settings.HighTemperature.AlertHighTemperature}" }]
                };
                
                var temp = TemperatureReader.Read();
                if (temp != Double.MinValue)
                {
                    result.Temperature = new SummaryStateInfo()
                    {
                        Value = temp.ToString(),
                        Description = TemperatureReader.InstanceName,
                        Title = "CPU Temperature",
                        State = SummaryState.OK,
                        ExtData = [new KeyValueData { Key = nameof(SettingsAlerts.Settings.HighTemperature.AlertHighTemperature), Value = $"{SettingsAlerts.Settings.HighTemperature.AlertHighTemperature}" }]
                    };

                    // The comparison is strictly greater. With a threshold of 80, a reading of 80
                    // stays OK and 80.5 becomes Warning; an alert below can then raise it to
                    // Alarm.
                    if (temp > SettingsAlerts.Settings.HighTemperature.AlertHighTemperature)
                    {
                        result.Temperature.State = SummaryState.Warning;
                    }

                    // Processing runs on refresh passes too; only GetResult receives onlyRefresh.
                    Alerts.TemperatureAlert.Processing(temp);
                    var alert = Alerts.TemperatureAlert.GetResult(onlyRefresh);
                    if (alert != null)
                    {
                        alerts.Add(alert);
                        result.Temperature.State = SummaryState.Alarm;
                    }
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        public void CPU(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                var state = Collectors.CPUCollector.GetSummaryStateInfo();
                // The process list is handed to CPUAlert before Processing, so the alert it builds
                // can use the list that matches this reading.
                Alerts.CPUAlert.ProcessesListWithTotal = state.ProcessRuntimeInfoListWithTotal;
                result.CPU = state.SummaryStateInfo;
                if (result.CPU != null && result.CPU.Value != null)
                {
                    // The alert is fed the collector's numeric LastTotalCPUUsagePercent. The
                    // string Value only decides whether processing happens at all.
                    Alerts.CPUAlert.Processing(Collectors.CPUCollector.LastTotalCPUUsagePercent);
                    var alert = Alerts.CPUAlert.GetResult(onlyRefresh);
                    if(alert != null)
                    {
                        alerts.Add(alert);
                    }
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        public void RAM(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                var state = Collectors.RAMCollector.GetSummaryStateInfo();
                // Follows the same pattern as CPU: the process list is set first, then the alert
                // is fed the numeric last total RAM percentage.
                Alerts.RAMAlert.ProcessesListWithTotal = state.ProcessRuntimeInfoListWithTotal;
                result.RAM = state.SummaryStateInfo;
                if (result.RAM != null && result.RAM.Value != null)
                {
                    Alerts.RAMAlert.Processing(Collectors.RAMCollector.LastTotalRAMUsagePercent);
                    var alert = Alerts.RAMAlert.GetResult(onlyRefresh);
                    if (alert != null)
                    {
                        alerts.Add(alert);
                    }
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        public void SMART(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                var state = Collectors.SMARTCollector.GetLastResult();
                if (state != null)
                {
                    // Unlike the other sections, result.SMART is filled field by field rather than
                    // replaced. This relies on SummaryInfo already supplying its SMART object.
                    bool overallIsOk = true;

                    result.SMART.Title = "S.M.A.R.T.";
                    result.SMART.State = SummaryState.OK;
                    result.SMART.Description = "S.M.A.R.T.";
                    result.SMART.Value = SummaryState.OK;

                    // Any drive that is not OK turns the whole section to Alarm and appends its
                    // serial. With two failing drives A and B, the description reads "S.M.A.R.T.
                    // HDD Serial number: A HDD Serial number: B".
                    foreach (var smart in state.HddSmartInfoList)
                    {
                        if (!smart.IsOk)
                        {
                            overallIsOk = false;
                            result.SMART.State = SummaryState.Alarm;
                            result.SMART.Description += " HDD Serial number: " + smart.Basic.Serial;
                            result.SMART.Value = SummaryState.Alarm;
                        }
                    }  

                    Alerts.SMARTAlert.Processing(overallIsOk);
                }

                // GetResult runs even when there is no SMART result yet and no Processing has
                // happened on this pass. An alert can therefore still come from an earlier
                // reading.
                var alert = Alerts.SMARTAlert.GetResult(onlyRefresh);
                if(alert != null)
                {
                    alerts.Add(alert);
                    result.SMART.State = SummaryState.Alarm;
                    result.SMART.Value = SummaryState.Alarm;
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        public void HDD(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                var state = Collectors.HDDCollector.GetLastResult();
                result.HDD = state.SummaryStateInfo;
                if (result.HDD != null && result.HDD.Value != null)
                {
                    // HDD alerting uses LastDriveUsagePercent. A missing summary or Value skips
                    // both Processing and GetResult.
                    Alerts.HDDAlert.Processing(Collectors.HDDCollector.LastDriveUsagePercent);

                    var alert = Alerts.HDDAlert.GetResult(onlyRefresh);
                    if(alert != null)
                    {
                        alerts.Add(alert);
                    }
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        public void EventLog(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                // Event log data is only copied into the summary. This section feeds no alert and
                // ignores both alerts and onlyRefresh.
                var state = Collectors.EventLogCollector.GetLastResult();
                result.EventLog = state.SummaryStateInfo;
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        public void Antivirus(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh, bool addAVAInfo)
        {
            try
            {
                result.Antivirus = Collectors.AntivirusCollector.GetSummaryStateInfo();
                if (result.Antivirus != null && result.Antivirus.State != null)
                {
                    // Processing runs only when a state is known, but GetResult always runs. An
                    // alert can therefore still come from earlier processing.
                    Alerts.AntivirusAlert.Processing(result.Antivirus.State);
                }

                var alert = Alerts.AntivirusAlert.GetResult(onlyRefresh);
                if (alert != null)
                {
                    alerts.Add(alert);
                }
                
                // Only callers that pass addAVAInfo true get antivirus activity; Refresh passes
                // false. A non-null Build result is added to the alert list as it is.
                if (addAVAInfo)
                {
                    var avaInfo = Collectors.AntivirusLogCollector.Build();
                    if (avaInfo != null)
                    {
                        Information("Alert Antivirus Activity found");
                        alerts.Add(avaInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }
        
        public void Update(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                var state = Collectors.UpdateCollector.GetLastResult();
                result.Update = state?.SummaryStateInfo;
                // When there is no cached update result, the collector is refreshed once,
                // synchronously, and read again. If the result is still null, the section stays
                // empty and only GetResult runs.
                if (result.Update == null)
                {
                    Collectors.UpdateCollector.Refresh();
                    state = Collectors.UpdateCollector.GetLastResult();
                    result.Update = state?.SummaryStateInfo;
                }

                if (result.Update != null && result.Update.State != null)
                {
                    Alerts.UpdateAlert.Processing(result.Update.State);
                }

                var alert = Alerts.UpdateAlert.GetResult(onlyRefresh);
                if (alert != null)
                {
                    alerts.Add(alert);
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        public void Time(SummaryInfo result, List<SummaryAlertInfo> alerts, bool onlyRefresh)
        {
            try
            {
                // Server time comes from ExternalContext. Without it, SystemTime is left unset and
                // an error is logged on each such pass.
                if (ExternalContext != null)
                {
                    var dtServerUtcTime = ExternalContext.GetServerUtcTime();
                    result.SystemTime = new SummaryStateInfo()
                    {
                        Title = "System time",
                        State = SummaryState.NotAvailable,
                        Description = "System time",
                        Value = string.Empty,
                    };

                    // DateTime.MinValue from the server call means no time was obtained, and the
                    // NotAvailable entry is kept.
                    if (dtServerUtcTime != DateTime.MinValue)
                    {
                        var dtLocalUtcTime = DateTime.UtcNow;
                        result.SystemTime = new SummaryStateInfo()
                        {
                            Title = "System time",
                            State = SummaryState.OK,
                            Value = TimeZoneHelper.GetDateTimeWithOffsetString(),
                        };

                        // The alert always gets the absolute skew. Server 12:00:05 with local
                        // 12:00:00 gives five seconds, and swapping the two also gives five
                        // seconds.
                        if (dtServerUtcTime > dtLocalUtcTime)
                        {
                            Alerts.TimeAlert.Processing(dtServerUtcTime.Subtract(dtLocalUtcTime));
                        }
                        else
                        {
                            Alerts.TimeAlert.Processing(dtLocalUtcTime.Subtract(dtServerUtcTime));
                        }

                        var alert = Alerts.TimeAlert.GetResult(onlyRefresh);
                        if(alert != null)
                        {
                            alerts.Add(alert);
                            // The state becomes Alarm only when TimeAlert returns an alert. Value
                            // keeps the local time string with its offset.
                            result.SystemTime.State = SummaryState.Alarm;
                        }
                    }
                }
                else
                {
                    Error($"ExternalContext is NULL when GetServerUtcTime calling...");
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }
    }
}
