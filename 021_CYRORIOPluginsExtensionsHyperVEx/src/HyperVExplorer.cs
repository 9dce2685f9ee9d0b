/*
 * Controls the local Hyper-V management service and its virtual machines through the
 * ServiceProcess and WMI APIs. Service methods find the service by name, start or stop it, and
 * wait up to a shared timeout. VM lookups first check that the service is running, then query
 * Msvm_ComputerSystem in the virtualization v2 namespace, matching a VM by its Name and, failing
 * that, by its ElementName. Summary reads go from the VM to its settings data and then through the
 * management service's GetSummaryInformation call, and the resulting objects are copied as strings
 * into HyperVDataInfo records. State changes call RequestStateChange on the VM and check its
 * return code; read methods log failures through Error and return what they collected, while state
 * changes log and then throw.
 */
using CYRORIO.Plugin.Commands.Exceptions;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;

using System.Management;
using System.ServiceProcess;

namespace CYRORIO.Plugins.Extensions.HyperVExp;

/// <summary>
/// Wraps Hyper-V service control and WMI VM queries against the namespace in WMIPath; VM lookups
/// first call CheckHyperVService, so they need the service named in HyperVServiceName to be
/// running.
/// </summary>
public class HyperVExplorer : Common
{   
    /// <summary>
    /// Compared case-insensitively against ServiceName in VMMService, so "VMMS" would match as
    /// well.
    /// </summary>
    public string HyperVServiceName { get; private set; } = "vmms";
    /// <summary>
    /// Path to the local machine (host ".") and the root\virtualization\v2 namespace; GetVMNames
    /// uses it as a scope string and the other methods use it as a ManagementScope path.
    /// </summary>
    public string WMIPath { get; private set; } = "\\\\.\\root\\virtualization\\v2";
    /// <summary>
    /// Static, so one value is shared by all instances; 30000 ms gives each Start or Stop a
    /// 30-second wait.
    /// </summary>
    public static long UpdateServiceTimeoutMs { get; private set; } = 30000;
    public HyperVExplorer(Common root) : base(root) { }

    /// <summary>
    /// HyperVサービスを取得
    /// </summary>
    public ServiceController VMMService()
    {
        // Enumerates every service on the local machine and keeps the first one whose service name
        // matches; display names are not checked.
        var x = ServiceController.GetServices().Where(x => x.ServiceName.Equals(HyperVServiceName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        // A missing service raises HyperVServiceNotFoundException instead of returning null, so
        // callers can use the result directly.
        return x is null ? throw new HyperVServiceNotFoundException("") : x;
    }

    /// <summary>
    /// HyperVサービスの状態チェック
    /// </summary>
    /// <exception cref="HyperVServiceNotRunningException"></exception>
    public void CheckHyperVService()
    {
        // Each call fetches a new controller, so the status is read now; any status other than
        // Running, including StartPending, counts as not running.
        if (VMMService().Status != ServiceControllerStatus.Running)
        {
            throw new HyperVServiceNotRunningException("");
        }
    }

    /// <summary>
    /// HyperVサービスの起動
    /// </summary>
    public string RunHyperVService()
    {
        var sv = VMMService();

        // Start is issued only when the service is not already Running; a running service returns
        // "Running" without any wait.
        if (sv.Status != ServiceControllerStatus.Running)
        {
            sv.Start();
            // WaitForStatus blocks for up to UpdateServiceTimeoutMs and throws
            // System.ServiceProcess.TimeoutException if Running is not reached, so no status name
            // is returned in that case.
            sv.WaitForStatus(ServiceControllerStatus.Running
                                , TimeSpan.FromMilliseconds(UpdateServiceTimeoutMs));

        }
        // Returns the enum member's name, for example "Running" for
        // ServiceControllerStatus.Running.
        return Enum.GetName(typeof(ServiceControllerStatus), sv.Status);
    }

    /// <summary>
    /// HyperVサービスの停止
    /// </summary>
    public string StopHyperVService()
    {
        var sv = VMMService();

        // Any status other than Stopped, including StopPending or Paused, triggers Stop.
        if (sv.Status != ServiceControllerStatus.Stopped)
        {
            sv.Stop();
            // Uses the same shared timeout as the start path and throws the same timeout exception
            // if Stopped is not reached.
            sv.WaitForStatus(ServiceControllerStatus.Stopped
                                , TimeSpan.FromMilliseconds(UpdateServiceTimeoutMs));

        }
        return Enum.GetName(typeof(ServiceControllerStatus), sv.Status);
    }

    /// <summary>
    /// VM名の一覧
    /// </summary>
    public string[] GetVMNames()
    {
        List<string> lstVmName = new();

        try
        {
            // Runs inside the try, so a missing or stopped service is passed to Error and an empty
            // array is returned instead of an exception.
            CheckHyperVService();

            // The string overload takes WMIPath as the scope path; the searcher and the collection
            // are disposed when the try block is left.
            using var objSearch = new ManagementObjectSearcher(WMIPath, "SELECT * FROM Msvm_ComputerSystem");
            using ManagementObjectCollection vsObjects = objSearch.Get();

            foreach (ManagementObject vs in vsObjects)
            {
                // The host's Name is the computer name, while each virtual machine's Name is a
                // GUID, so only instances whose Name parses as a GUID are listed.
                if (Guid.TryParse(vs["Name"]?.ToString(), out _))
                {
                    // ElementName is the name that is shown, so two VMs that share it appear twice
                    // in the list.
                    lstVmName.Add(vs["ElementName"].ToString()!);
                }
            }
        }
        catch (Exception ex)
        {
            Error(ex);
        }

        // If a failure happens part-way through the loop, the names collected before it are still
        // returned.
        return lstVmName.ToArray();

    }

    /// <summary>
    /// 指定したVM名状態取得
    /// </summary>
    public HyperVDataInfo[] GetState(string vmName)
    {
        // A single name is wrapped into an array; the result is empty if the VM is not found or
        // any step fails.
        return GetSummaryInformation(new string[] { vmName });
    }

    /// <summary>
    /// VMの概要情報取得
    /// </summary>
    /// <param name="vmNames">取得するVM名の配列</param>
    public HyperVDataInfo[] GetSummaryInformation(string[] vmNames)
    {
        List<HyperVDataInfo> lstvm = new();

        try
        {
            // The scope is not connected yet; GetServiceObject connects it, and the VM lookups
            // below reuse it.
            var scope = new ManagementScope(WMIPath, null);
            // The management service instance whose GetSummaryInformation method is called below;
            // it is fetched before any VM lookup.
            using var vmMgmtService = GetServiceObject(scope, "Msvm_VirtualSystemManagementService");
            using var inParams = vmMgmtService.GetMethodParameters("GetSummaryInformation");
            List<ManagementObject> lstMo = new();

            // Each name is turned into its settings data; names that match no VM are dropped
            // without notice, so the result can be shorter than vmNames and does not line up with
            // it by index.
            foreach (var vmName in vmNames)
            {
                // This lookup also calls CheckHyperVService, so a stopped service throws here and
                // ends in the catch below.
                var vm = GetVirtualSystemSetting(vmName, scope);
                if (vm is not null) lstMo.Add(vm);
            }

            // Codes from HyperVSummaryInformationParameters tell WMI which summary fields to fill
            // in.
            uint[] requestForAll = CreateRequestForAll();

            inParams["SettingData"] = lstMo.ToArray();
            inParams["RequestedInformation"] = requestForAll;

            using var outParams = vmMgmtService.InvokeMethod("GetSummaryInformation", inParams, null);

            // The cast yields null if the output lacks this value or it has another type; in that
            // case an empty array is returned.
            ManagementBaseObject[]? sums = outParams["SummaryInformation"] as ManagementBaseObject[];
            if (sums is not null)
            {
                foreach (var sm in sums)
                {
                    // Summaries without a Name value are skipped; MBORead gives null both for a
                    // missing property and for one whose value is null.
                    if (!string.IsNullOrEmpty(MBORead(sm, "Name")))
                    {
                        // Each property is read through MBORead, which returns the value's
                        // ToString() text, so numbers arrive as strings such as "2".
                        HyperVDataInfo hvd = new()
                        {
                            Name = MBORead(sm, "Name"),
                            ElementName = MBORead(sm, "ElementName"),
                            CreationTime = MBORead(sm, "CreationTime"),
                            Notes = MBORead(sm, "Notes"),
                            NumberOfProcessors = MBORead(sm, "NumberOfProcessors"),
                            AllocatedGPU = MBORead(sm, "AllocatedGPU"),
                        };

                        // Array-valued properties go through OMBORead so the raw array is kept;
                        // ToString() would give only the array's type name.
                        string[]? vsns = (string[]?)OMBORead(sm, "VirtualSwitchNames");
                        if (vsns is not null)
                        {
                            foreach (var vsn in vsns)
                            {
                                // Each name gets two trailing spaces, so ["A","B"] becomes "A  B
                                // "; the property starts as null, and null plus a string gives
                                // that string.
                                hvd.VirtualSwitchNames += vsn + "  ";
                            }
                        }

                        hvd.Version = MBORead(sm, "Version");
                        hvd.Shielded = MBORead(sm, "Shielded");
                        // The raw code is stored here and replaced by its description near the end
                        // of the loop body.
                        hvd.EnabledState = MBORead(sm, "EnabledState");
                        hvd.ProcessorLoad = MBORead(sm, "ProcessorLoad");
                        hvd.ProcessorLoadHistory = MBORead(sm, "ProcessorLoadHistory");
                        hvd.MemoryUsage = MBORead(sm, "MemoryUsage");
                        hvd.Heartbeat = MBORead(sm, "Heartbeat");
                        hvd.Uptime = MBORead(sm, "Uptime");
                        hvd.GuestOperatingSystem = MBORead(sm, "GuestOperatingSystem");
                        hvd.Snapshots = MBORead(sm, "Snapshots");
                        hvd.AsynchronousTasks = MBORead(sm, "AsynchronousTasks");
                        hvd.HealthState = MBORead(sm, "HealthState");

                        // Only the first two elements are examined: element 0 gives the main
                        // status and element 1 an operation in progress.
                        ushort[]? opss = (ushort[]?)OMBORead(sm, "OperationalStatus");
                        if (opss is not null)
                        {
                            if (opss.Length > 0)
                            {
                                // Codes not listed here leave OperationalStatus unset.
                                switch (opss[0])
                                {
                                    case 2:
                                        hvd.OperationalStatus = "OK. The virtual machine is functional and operating normally.";
                                        break;
                                    case 3:
                                        hvd.OperationalStatus = "Degraded. The virtual machine is only partially functional.\r\n    This indicates that the storage that contains the configuration is not accessible.A virtual machine in this state can only be turned off or deleted.";
                                        break;
                                    case 5:
                                        hvd.OperationalStatus = "Predictive Failure. The virtual machine is functional but may fail in the future.\r\n    This indicates that the storage that contains the virtual machine's virtual hard disk is low on free space. \r\n    The virtual machine will be paused if more disk space is not made available.";
                                        break;

                                    case 10:
                                        hvd.OperationalStatus = "Stopped. This value is not supported. If the virtual machine is stopped, \r\n    the EnabledState property will have a value of 3 (Disabled).";
                                        break;

                                    case 11:
                                        hvd.OperationalStatus = "In Service.The virtual machine is processing a request.";
                                        break;

                                    case 15:
                                        hvd.OperationalStatus = "Dormant. This value is not supported.\r\n    If the virtual machine is suspended or paused, the EnabledState property will have a value of 32769 (Suspended) or 32768 (Paused).";
                                        break;

                                    default:
                                        break;
                                }
                            }

                            if (opss.Length > 1)
                            {
                                // The text is appended after a newline; if element 0 matched no
                                // case, the result starts with that newline.
                                switch (opss[1])
                                {
                                    case 32768:
                                        hvd.OperationalStatus += Environment.NewLine + "Creating Snapshot. A snapshot is in the process of being created for the virtual machine.";
                                        break;
                                    case 32769:
                                        hvd.OperationalStatus += Environment.NewLine + "Applying Snapshot. A snapshot is in the process of being applied to the virtual machine.";
                                        break;
                                    case 32770:
                                        hvd.OperationalStatus += Environment.NewLine + "Deleting Snapshot.A snapshot is in the process of being deleted from the virtual machine.";
                                        break;
                                    case 32771:
                                        hvd.OperationalStatus += Environment.NewLine + "Waiting to Start. The virtual machine will be started after the automatic startup delay has elapsed.";
                                        break;
                                    case 32772:
                                        hvd.OperationalStatus += Environment.NewLine + "Merging Disks.|Virtual hard disks from previously deleted snapshots are being merged.";
                                        break;
                                    case 32773:
                                        hvd.OperationalStatus += Environment.NewLine + "Exporting Virtual Machine. The virtual machine is being exported.";
                                        break;
                                    case 32774:
                                        hvd.OperationalStatus += Environment.NewLine + "Migrating Virtual Machine.The virtual machine is being migrated live from one physical computer to another.";
                                        break;

                                    default:
                                        break;
                                }
                            }
                        }

                        // Read with the indexer, then joined the same way as the switch names, two
                        // spaces after each entry; a null value leaves StatusDescriptions unset.
                        string[]? stss = (string[]?)sm["StatusDescriptions"];
                        if (stss is not null)
                        {
                            foreach (var sts in stss)
                            {
                                hvd.StatusDescriptions += sts + "  ";
                            }
                        }

                        hvd.MemoryAvailable = MBORead(sm, "MemoryAvailable");
                        hvd.AvailableMemoryBuffer = MBORead(sm, "AvailableMemoryBuffer");
                        hvd.ReplicationMode = MBORead(sm, "ReplicationMode");
                        hvd.ReplicationState = MBORead(sm, "ReplicationState");
                        hvd.ReplicationHealthTestReplicaSystem = MBORead(sm, "ReplicationHealthTestReplicaSystem");
                        hvd.ApplicationHealth = MBORead(sm, "ApplicationHealth");
                        hvd.SwapFilesInUse = MBORead(sm, "SwapFilesInUse");
                        hvd.IntegrationServicesVersionState = MBORead(sm, "IntegrationServicesVersionState");
                        hvd.MemorySpansPhysicalNumaNodes = MBORead(sm, "MemorySpansPhysicalNumaNodes");
                        hvd.OtherEnabledState = MBORead(sm, "OtherEnabledState");

                        // Turns the numeric text into a sentence, for example "3" into "VM is
                        // turned off"; an unknown or null code keeps the raw text with a failure
                        // note added.
                        hvd.EnabledState = VMEnableStateDescriptions.Decryption(hvd.EnabledState);

                        lstvm.Add(hvd);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure, such as a stopped service or a failed WMI call, is passed to Error, and
            // the records added before it are still returned.
            Error(ex);
        }

        return lstvm.ToArray();
    }

    /// <summary>
    /// Scans all properties and returns the ToString() text of the first one whose name matches
    /// exactly (case-sensitive); a property with a null value is passed over, so a missing property
    /// and a null value both give null.
    /// </summary>
    public string MBORead(ManagementBaseObject? mbo, string propertyName)
    {
        var props = mbo?.Properties;
        foreach (PropertyData prop in props!)
        {
            if (prop is not null)
            {
                if (!string.IsNullOrEmpty(prop.Name) && prop.Value is not null)
                {
                    if (prop.Name == propertyName) return prop.Value.ToString()!;
                }
            }
        }

        return null;
    }
    /// <summary>
    /// Does the same scan as MBORead but returns the value object unchanged, so callers can cast
    /// array properties to string[] or ushort[].
    /// </summary>
    public object OMBORead(ManagementBaseObject? mbo, string propertyName)
    {
        var props = mbo?.Properties;
        foreach (PropertyData prop in props!)
        {
            if (prop is not null)
            {
                if (!string.IsNullOrEmpty(prop.Name) && prop.Value is not null)
                {
                    if (prop.Name == propertyName) return prop.Value;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Each of these six wrappers passes one HyperVRequestedState value to RequestStateChange and
    /// accepts either a VM's Name or its ElementName.
    /// </summary>
    public void Enabled(string vmName)
    {
        RequestStateChange(HyperVRequestedState.Enabled, vmName);
    }

    public void Disabled(string vmName)
    {
        RequestStateChange(HyperVRequestedState.Disabled, vmName);
    }

    public void Reboot(string vmName)
    {
        RequestStateChange(HyperVRequestedState.Reboot, vmName);
    }

    public void Reset(string vmName)
    {
        RequestStateChange(HyperVRequestedState.Reset, vmName);
    }

    public void Paused(string vmName)
    {
        RequestStateChange(HyperVRequestedState.Paused, vmName);
    }

    public void Suspended(string vmName)
    {
        RequestStateChange(HyperVRequestedState.Suspended, vmName);
    }

    //仮想マシンプロパティ取得
    private ManagementObject? GetVirtualSystemSetting(string vmNameOrVmElementName, ManagementScope scope)
    {
        // Throws when the service is not running; the callers that wrap this in a try pass that
        // failure to Error.
        CheckHyperVService();

        // Name is tried first, so an input that equals one VM's Name and another VM's ElementName
        // resolves to the VM with that Name.
        var vm = GetTargetComputerByVmName(vmNameOrVmElementName, scope);
        if (vm is null)
        {
            vm = GetTargetComputerByVmElementName(vmNameOrVmElementName, scope);
        }

        if (vm is null) return null;

        // Follows Msvm_SettingsDefineState associations from the VM, in the ManagedElement role,
        // to Msvm_VirtualSystemSettingData objects in the SettingData role.
        ManagementObjectCollection af = vm.GetRelated("Msvm_VirtualSystemSettingData"
                    , "Msvm_SettingsDefineState"
                    , null
                    , null
                    , "SettingData"
                    , "ManagedElement"
                    , false
                    , null);
        ManagementObject? vsdm = null;
        // Keeps only the first associated settings object; the result is null when there is none
        // or when it is not a ManagementObject.
        foreach (ManagementBaseObject item in af)
        {
            vsdm = item as ManagementObject;
            break;
        }

        return vsdm;
    }

    /// <summary>
    /// ElementName
    /// </summary>
    private ManagementObject? GetTargetComputerByVmElementName(string vmElementName, ManagementScope scope)
    {
        // Quotes and backslashes in the name are escaped so the value stays inside the WQL string
        // literal.
        string query = string.Format("select * from Msvm_ComputerSystem Where ElementName = '{0}'", EscapeWql(vmElementName));
        using var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(query));
        using var moc = searcher.Get();
        ManagementObject? computer = null;
        // Takes the first match only; if several VMs share this name, WMI's enumeration order
        // decides which one is returned.
        foreach (ManagementBaseObject item in moc)
        {
            computer = item as ManagementObject;
            break;
        }

        return computer;
    }

    /// <summary>
    /// VM名
    /// </summary>
    private ManagementObject? GetTargetComputerByVmName(string vmName, ManagementScope scope)
    {

        // Uses the same query shape as the ElementName lookup, filtered on Name instead.
        string query = string.Format("select * from Msvm_ComputerSystem Where Name = '{0}'", EscapeWql(vmName));
        using var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(query));
        using var moc = searcher.Get();
        ManagementObject? computer = null;
        foreach (ManagementBaseObject item in moc)
        {
            computer = item as ManagementObject;
            break;
        }

        return computer;
    }

    private static string? EscapeWql(string? value)
    {
        // Backslashes are doubled before quotes are escaped, because in the other order the
        // backslash added for a quote would be doubled too. For example, O'Brien\x becomes
        // O\'Brien\\x, and null stays null.
        return value?.Replace("\\", "\\\\").Replace("'", "\\'");
    }

    private ManagementObject GetServiceObject(ManagementScope scope, string serviceName)
    {
        ManagementObject? wmiService = null;
        // Connects the shared scope before the class is opened, so the later lookups through the
        // same scope are already connected.
        scope.Connect();
        ManagementPath wmiPath = new(serviceName);
        using (ManagementClass wmiServiceClass = new(scope, wmiPath, null))
        {
            using ManagementObjectCollection wmiServiceInstances = wmiServiceClass.GetInstances();
            // Loops through every instance and keeps the last one; if there are none, null is
            // returned.
            foreach (ManagementObject item in wmiServiceInstances)
            {
                wmiService = item;
            }
            return wmiService;
        }
    }

    //情報取得　配列取得
    private uint[] CreateRequestForAll()
    {
        // Lists every member of HyperVSummaryInformationParameters, 34 codes in all, so each
        // summary field that has a code is requested.
        return new List<uint>()
            {
                (uint)HyperVSummaryInformationParameters.Name,
                (uint)HyperVSummaryInformationParameters.ElementName,
                (uint)HyperVSummaryInformationParameters.CreationTime,
                (uint)HyperVSummaryInformationParameters.Notes,
                (uint)HyperVSummaryInformationParameters.NumberOfProcessors,
                (uint)HyperVSummaryInformationParameters.SmallThumbnailImage80x60,
                (uint)HyperVSummaryInformationParameters.MediumThumbnailImage160x120,
                (uint)HyperVSummaryInformationParameters.LargeThumbnailImage320x240,
                (uint)HyperVSummaryInformationParameters.AllocatedGPU,
                (uint)HyperVSummaryInformationParameters.VirtualSwitchNames,
                (uint)HyperVSummaryInformationParameters.Version,
                (uint)HyperVSummaryInformationParameters.Shielded,

                (uint)HyperVSummaryInformationParameters.EnabledState,
                (uint)HyperVSummaryInformationParameters.ProcessorLoad,
                (uint)HyperVSummaryInformationParameters.ProcessorLoadHistory,
                (uint)HyperVSummaryInformationParameters.MemoryUsage,
                (uint)HyperVSummaryInformationParameters.Heartbeat,
                (uint)HyperVSummaryInformationParameters.Uptime,
                (uint)HyperVSummaryInformationParameters.GuestOperatingSystem,
                (uint)HyperVSummaryInformationParameters.Snapshots,

                (uint)HyperVSummaryInformationParameters.AsynchronousTasks,
                (uint)HyperVSummaryInformationParameters.HealthState,
                (uint)HyperVSummaryInformationParameters.OperationalStatus,
                (uint)HyperVSummaryInformationParameters.StatusDescriptions,
                (uint)HyperVSummaryInformationParameters.MemoryAvailable,
                (uint)HyperVSummaryInformationParameters.AvailableMemoryBuffer,
                (uint)HyperVSummaryInformationParameters.ReplicationMode,
                (uint)HyperVSummaryInformationParameters.ReplicationState,

                (uint)HyperVSummaryInformationParameters.ReplicationHealthTestReplicaSystem,
                (uint)HyperVSummaryInformationParameters.ApplicationHealth,
                (uint)HyperVSummaryInformationParameters.SwapFilesInUse,
                (uint)HyperVSummaryInformationParameters.IntegrationServicesVersionState,
                (uint)HyperVSummaryInformationParameters.MemorySpansPhysicalNumaNodes,
                (uint)HyperVSummaryInformationParameters.OtherEnabledState
            }.ToArray();
    }

    /// <summary>
    /// Unlike the read methods, this method throws on failure instead of returning an empty result.
    /// </summary>
    private void RequestStateChange(HyperVRequestedState action, string vmElementNameOrVmName)
    {
        // Called outside the try, so a missing or stopped service surfaces as its own exception
        // rather than as HyperVNotFoundException.
        CheckHyperVService();

        try
        {
            var scope = new ManagementScope(WMIPath, null);
            // Looks the VM up by Name first, then by ElementName, as GetVirtualSystemSetting does.
            var vm = GetTargetComputerByVmName(vmElementNameOrVmName, scope);
            if (vm is null)
            {
                vm = GetTargetComputerByVmElementName(vmElementNameOrVmName, scope);
            }

            if (vm is null)
            {
                throw new HyperVNotFoundException(vmElementNameOrVmName ?? "");
            }

            var inParams = vm.GetMethodParameters("RequestStateChange");
            // The enum value is passed in as the RequestedState argument; a return code other than
            // completed or job started is treated as a failure, but any job that is started is not
            // examined, so a request that is accepted but later fails still looks successful.
            inParams["RequestedState"] = action;
            using var outParams = vm.InvokeMethod("RequestStateChange", inParams, null);
            // ReturnValue is converted to uint so it can be compared with the HyperVRequestState
            // constants.
            var ret = Convert.ToUInt32(outParams["ReturnValue"]);
            if (ret != HyperVRequestState.Completed && ret != HyperVRequestState.Started)
            {
                throw new InvalidOperationException("RequestStateChange returned " + ret);
            }
        }
        catch (Exception ex)
        {
            Error(ex);
            // Every failure in the try block, including a rejected return code or a WMI error, is
            // passed to Error and then thrown again as HyperVNotFoundException carrying the name,
            // so the first exception is seen only through Error.
            throw new HyperVNotFoundException(vmElementNameOrVmName ?? "");
        }
    }
}

/// <summary>
/// Maps EnabledState codes to text for the summary output.
/// </summary>
public static class VMEnableStateDescriptions
{

    /// <summary>
    /// Parses the text as an int and looks it up; any parse or lookup failure is caught and the
    /// input is returned with a note added. For example, "32768" gives "32768 initial value is
    /// presented. decryption failed ".
    /// </summary>
    public static string Decryption(string value)
    {
        string retValue = value;
        try
        {
            retValue = Descriptions[int.Parse(value)];
        }
        catch
        {
            retValue += " initial value is presented. decryption failed ";
        }

        return retValue;
    }

    /// <summary>
    /// Public and settable, so entries can be replaced or added at run time; the keys cover 0
    /// through 10.
    /// </summary>
    public static Dictionary<int, string> Descriptions { get; set; } = new Dictionary<int, string>
    {
        { 0, "VM is described in the OtherEnabledState property" },
        { 1, "VM is described in the OtherEnabledState property" },
        { 2, "VM is running" },
        { 3, "VM is turned off" },
        { 4, "VM is in the process of changing to a Disabled state" },
        { 5, "VM does not support to be enabled or disabled" },
        { 6, "VM might be completing commands and that it drops any new requests" },
        { 7, "VM is in a saved state" },
        { 8, "VM might be completing commands, but that it queues any new requests" },
        { 9, "VM is enabled but is in a restricted mode" },
        { 10, "VM is starting" },
    };
}

/// <summary>
/// Return codes of WMI method calls; RequestStateChange treats Completed (0) and Started (4096) as
/// success.
/// </summary>
public static class HyperVRequestState
{
    public const uint Completed = 0;
    public const uint Started = 4096;
    public const uint Failed = 32768;
    public const uint AccessDenied = 32769;
    public const uint NotSupported = 32770;
    public const uint Unknown = 32771;
    public const uint Timeout = 32772;
    public const uint InvalidParameter = 32773;
    public const uint SystemInUse = 32774;
    public const uint InvalidState = 32775;
    public const uint IncorrectDataType = 32776;
    public const uint SystemNotAvailable = 32777;
    public const uint OutofMemory = 32778;
}

public enum HyperVRequestedState
{
    /// <summary>
    /// Values are RequestStateChange codes; Paused and Suspended use the v2 Quiesce (9) and
    /// Offline (6) codes, matching VMEnabledState.
    /// </summary>
    Enabled = 2,
    Disabled = 3,
    Reboot = 10,
    Reset = 11,
    Paused = 9,
    Suspended = 6
}

/// <summary>
/// Holds the same ten names and values, 2 through 11, as JobState.
/// </summary>
public static class HyperVReturnCode
{
    public const ushort New = 2;
    public const ushort Starting = 3;
    public const ushort Running = 4;
    public const ushort Suspended = 5;
    public const ushort ShuttingDown = 6;
    public const ushort Completed = 7;
    public const ushort Terminated = 8;
    public const ushort Killed = 9;
    public const ushort Exception = 10;
    public const ushort Service = 11;
}

/// <summary>
/// Field codes for the RequestedInformation argument of GetSummaryInformation; CreateRequestForAll
/// sends all of them cast to uint.
/// </summary>
public enum HyperVSummaryInformationParameters : uint
{
    Name = 0,
    ElementName = 1,
    CreationTime = 2,
    Notes = 3,
    NumberOfProcessors = 4,

    SmallThumbnailImage80x60 = 5,
    MediumThumbnailImage160x120 = 6,
    LargeThumbnailImage320x240 = 7,

    AllocatedGPU = 8,
    VirtualSwitchNames = 9,
    Version = 10,
    Shielded = 11,

    EnabledState = 100,
    ProcessorLoad = 101,
    ProcessorLoadHistory = 102,
    MemoryUsage = 103,
    Heartbeat = 104,
    Uptime = 105,
    GuestOperatingSystem = 106,
    Snapshots = 107,

    AsynchronousTasks = 108,
    HealthState = 109,
    OperationalStatus = 110,
    StatusDescriptions = 111,
    MemoryAvailable = 112,
    AvailableMemoryBuffer = 113,
    ReplicationMode = 114,
    ReplicationState = 115,

    ReplicationHealthTestReplicaSystem = 116,
    ApplicationHealth = 117,
    SwapFilesInUse = 120,
    IntegrationServicesVersionState = 121,
    MemorySpansPhysicalNumaNodes = 123,
    OtherEnabledState = 132
}

/// <summary>
/// Has the same members and values as HyperVReturnCode.
/// </summary>
public static class JobState
{
    public const ushort New = 2;
    public const ushort Starting = 3;
    public const ushort Running = 4;
    public const ushort Suspended = 5;
    public const ushort ShuttingDown = 6;
    public const ushort Completed = 7;
    public const ushort Terminated = 8;
    public const ushort Killed = 9;
    public const ushort Exception = 10;
    public const ushort Service = 11;
}

/// <summary>
/// Values 0 through 10 match the keys of VMEnableStateDescriptions.Descriptions; 2, 3 and 10 match
/// Enabled, Disabled and Reboot in HyperVRequestedState.
/// </summary>
public enum VMEnabledState
{
    Unknown = 0,

    Other = 1,

    Enabled = 2,

    Disabled = 3,

    ShuttingDown = 4,

    NotApplicable = 5,

    EnabledbutOffline = 6,

    InTest = 7,

    Deferred = 8,

    Quiesce = 9,

    Starting = 10,
}
