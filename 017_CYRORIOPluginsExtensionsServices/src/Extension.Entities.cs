/*
 * Lists and controls Windows services. GetInfo_ reads every service through the WMI Win32_Service
 * query, appends delayed-start and trigger-start notes to each start mode, and returns the list
 * sorted by name. Start, Stop, Restart, Pause and Continue each open a ServiceController by name,
 * act only if the current status allows it, and close the controller. ConfigStartType launches the
 * sc tool elevated to change a service's start type and does not wait for it to finish. Logging
 * and cancellation come from the Common base passed to the constructor.
 */
using System.ServiceProcess;
using System.Diagnostics;
using System.Management;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using WMIHelper;

namespace CYRORIO.Plugins.Extensions.ServicesExp;

public class ServicesExplorer : Common
{
    /// <summary>
    /// Used only by Restart, as the longest wait for the service to reach Stopped, e.g. 60 gives
    /// TimeSpan(0, 0, 60).
    /// </summary>
    public int OperationTimeOutSeconds { get; set; } = 60;

    public ServicesExplorer(Common common) : base(common)
    {
    }

    /// <summary>
    ///     Returns list of services info by using WMI
    /// </summary>
    public List<ServiceInfo> GetInfo_()
    {
        var res = new List<ServiceInfo>();
        try
        {
            using var ishq = new ManagementObjectSearcher("Select * from Win32_Service");
            using var mos = ishq.Get();

            if (mos == null) return res;
            // An exception for one service is logged in the inner catch and that service is
            // skipped, so the rest are still listed.
            foreach (var o in mos)
                try
                {
                    // Cancellation returns here, before the Sort below, so the caller gets the
                    // services read so far in enumeration order.
                    if (CancellationToken.IsCancellationRequested || o == null) return res;
                    using var mo = o;

                    var ss = new ServiceInfo
                    {
                        Name = mo.GetPropertyStr("Name"),
                        DisplayName = mo.GetPropertyStr("DisplayName"),
                        ExitCode = mo.GetPropertyInt32("ExitCode"),
                        ProcessId = mo.GetPropertyInt32("ProcessId"),
                        StartMode = mo.GetPropertyStr("StartMode"),
                        State = mo.GetPropertyStr("State"),
                        Status = mo.GetPropertyStr("Status")
                    };

                    var delayetAutoStart = "";
                    var isDelayedAutoStart = false;
                    var isTriggerStart = false;

                    // WMI reports "Auto", which becomes "Automatic" so that the suffix below
                    // reads, e.g., "Automatic (Delayed Start)".
                    if (ss.StartMode.ToLower() == "auto") ss.StartMode = "Automatic";

                    
                    try
                    {
                        // A failed read or cast leaves the flag false and only logs, so the
                        // service is still listed.
                        isDelayedAutoStart = (bool)mo.GetProperty("DelayedAutoStart");
                    }
                    catch
                    {
                        Information("Delayed Auto Start property not found for " + ss.DisplayName, true);
                    }

                    try
                    {
                isTriggerStart = CheckTriggerInfo(ss.Name);
                    }
                    catch
                    {
                        Information("CheckTriggerInfo call error for " + ss.DisplayName, true);
                    }



                    if (isDelayedAutoStart && !isTriggerStart)
                        delayetAutoStart = " (Delayed Start)";

                    if (!isDelayedAutoStart && isTriggerStart)
                        delayetAutoStart = " (Trigger Start)";

                    // With both flags set, the delayed note is shown unless the mode is "Manual",
                    // where only " (Trigger Start)" is added.
                    if (isDelayedAutoStart && isTriggerStart && ss.StartMode != "Manual")
                        delayetAutoStart = " (Delayed Start, Trigger Start)";

                    if (isDelayedAutoStart && isTriggerStart && ss.StartMode == "Manual")
                        delayetAutoStart = " (Trigger Start)";

                    ss.StartMode += delayetAutoStart;

                    res.Add(ss);
                }
                catch (Exception e)
                {
                    Error(e);
                }


            // Ordinal comparison is case-sensitive, so "Zeta" sorts before "alpha".
            res.Sort((c1, c2) => string.Compare(c1.Name, c2.Name, StringComparison.Ordinal));
        }
        catch (Exception e)
        {
            Error(e);
        }

        return res;
    }

    private static bool CheckTriggerInfo(string serviceName)
    {
        //inside the service key search sub folder "TriggerInfo"
        //HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\MSDTC\TriggerInfo
        using var regKey =
            Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine,
                Microsoft.Win32.RegistryView.Default);
        // Opened read-only. A service counts as trigger-started only if its TriggerInfo subkey
        // exists, and its contents are not read.
        using var subKey = regKey.OpenSubKey(@"System\CurrentControlSet\Services\" + serviceName + @"\TriggerInfo",
            false);
        return subKey != null;
    }


    /// <summary>
    ///     Start service. If status is starting or start pending return
    /// </summary>
    /// <param name="serviceName"></param>
    public void Start(string serviceName)
    {
        var sc = new ServiceController(serviceName);
        // Single & evaluates both sides, so the service is started unless it is Running or
        // StartPending.
        if (sc.Status != ServiceControllerStatus.Running & sc.Status != ServiceControllerStatus.StartPending)
            sc.Start();


        sc.Close();
    }

    /// <summary>
    ///     Stop service if it's not stopped
    /// </summary>
    public void Stop(string serviceName)
    {
        var sc = new ServiceController(serviceName);
        // & binds tighter than |, so this reads Running | (Paused & not StopPending), and the
        // service is stopped when Running or Paused.
        if (sc.Status == ServiceControllerStatus.Running | sc.Status == ServiceControllerStatus.Paused &
            sc.Status != ServiceControllerStatus.StopPending)
            sc.Stop();


        sc.Close();
    }

    /// <summary>
    ///     Restart service. If service is not running, just start it.
    /// </summary>
    /// <param name="serviceName"></param>
    public void Restart(string serviceName)
    {
        var sc = new ServiceController(serviceName);
        if (sc.Status == ServiceControllerStatus.Running)
        {
            sc.Stop();
            // WaitForStatus throws a System.ServiceProcess TimeoutException if Stopped is not
            // reached within OperationTimeOutSeconds.
            sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, OperationTimeOutSeconds));
        }

        // Also reached when the service was not Running, so a stopped service is simply started.
        sc.Start();

        sc.Close();
    }

    public void Pause(string serviceName)
    {
        var sc = new ServiceController(serviceName);
        // Once the status is Running, the other three tests are all true, so Pause is called only
        // for a running service.
        if (sc.Status == ServiceControllerStatus.Running & sc.Status != ServiceControllerStatus.Paused &
            sc.Status != ServiceControllerStatus.PausePending & sc.Status != ServiceControllerStatus.Stopped)
            sc.Pause();


        sc.Close();
    }

    public void Continue(string serviceName)
    {
        var sc = new ServiceController(serviceName);

        if (sc.Status == ServiceControllerStatus.Paused)
            sc.Continue();


        sc.Close();
    }


    public void ConfigStartType(string serviceName, string startType = "auto")
    {
        var Info = new ProcessStartInfo();

        Info.FileName = "sc";
        // sc expects a space after "start=". Both values are quoted, e.g. my "svc" becomes "my
        // svc".
        Info.Arguments = "config " + QuoteArgument(serviceName) + " start= " + QuoteArgument(startType);
        Info.UseShellExecute = true;
        // "runas" with UseShellExecute asks Windows for elevation. Any failure to launch, such as
        // a declined prompt, is swallowed by the empty catch.
        Info.Verb = "runas";
        Info.WindowStyle = ProcessWindowStyle.Hidden;

        try
        {
            // The process is not waited on, so the start type may not yet be changed when this
            // method returns.
            Process.Start(Info);
        }
        catch
        {
        }
    }

    private static string QuoteArgument(string value)
    {
        // Strips quotes and backslashes so the value stays one quoted argument, and null becomes
        // "".
        return "\"" + (value ?? "").Replace("\"", "").Replace("\\", "") + "\"";
    }
}
