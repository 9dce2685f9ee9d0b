/*
 * Gathers a one-time snapshot of the local Windows machine and returns it as a one-element
 * HostInfo array for the "ScheduledCall" command. The snapshot covers OS and culture, network, CPU
 * and memory, BIOS serial, the logged-on user, temperatures, VM and cloud details, and the update
 * service. GetHostInfo fills the first fields in an object initializer, then passes the object to
 * a fixed series of fill methods. Most of these wrap their own WMI, registry or process queries in
 * try/catch, log through Error and keep defaults on failure, so one failed probe does not stop the
 * others. NACheck turns placeholder firmware strings into "n/a". The last logged-on user is kept
 * in instance fields and in a buffer file between calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using CYRORIO.DataProvider;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.Extensions.Location;
using CYRORIO.Plugins.Extensions.ServicesExp;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using WMIHelper;

namespace CYRORIO.Plugins.Shared.Host
{
    public class Host : DataProvider.DataProvider
    {
        /// <summary>
        /// These three fields hold the last explorer owner and login time seen by this instance.
        /// They change only while an explorer process exists, so they carry values over from one
        /// scheduled call to the next.
        /// </summary>
        private DateTime _LastLoginTime;
        private string _LastUserName;
        private string _LastUserDomainName;

        public Host(Common common, bool localProvider) : base(common, localProvider)
        {
            MakeSynchronousExceptGroup = true;
        }

        public override void Initialization() { }

        public override void Terminate() {}

        public override void RegisterHandlers()
        {
            // The handler ignores the command and response contents and returns the one-element
            // array from GetHostInfo.
            base.RegisterHandler("ScheduledCall", delegate(Plugin.Commands.Model.Command command, Plugin.Commands.Model.Response response)
            {
                return GetHostInfo();
            });
        }


        public HostInfo[] GetHostInfo()
        {
            // GetDotNetFrameworkVersion runs inside this initializer and has no try/catch of its
            // own. A registry exception there escapes GetHostInfo. Failures in the other
            // initializer helpers are logged inside them and give 0 or an empty string.
            HostInfo result = new HostInfo()
            {
                ComputerName = Dns.GetHostName(),
                Version = Environment.OSVersion.Version.ToString(),
                FrameworkVersion = $".NET Core {Environment.Version} \\ {GetDotNetFrameworkVersion()}",
                X64 = this.Is64BitOperatingSystem(),
                CurCultureName = System.Threading.Thread.CurrentThread.CurrentCulture.Name,
                CurCultureEngName = System.Threading.Thread.CurrentThread.CurrentCulture.EnglishName,
                CurUICultureName = System.Threading.Thread.CurrentThread.CurrentUICulture.Name,
                CurUICultureEngName = System.Threading.Thread.CurrentThread.CurrentUICulture.EnglishName,
                UtcOffsetInMinutes = TimeZoneHelper.GetTimeZoneOffsetInMinutes(),
                TimeZone = TimeZoneInfo.Local.ToString(),
                DomainName = IPGlobalProperties.GetIPGlobalProperties().DomainName,
                Network = new Plugins.Shared.Host.HostHelper(this).GetNetworkInfo(),
                PhysicalProcessorsCount = this.PhysicalProcessorsCount(),
                CoresCount = this.CoresCount(),
                LogicalProcessorsCount = this.LogicalProcessorsCount(),
                CPUName = GetCPUName(),
                GPUName = GetGPUName(),
                TotalPhysicalMemory = GetTotalPhysicalMemory(),
                TotalVirtualMemory = GetTotalVirtualMemory(),
                SerialNumber = NACheck(GetSerialNumber())
            };

            // Each fill method writes straight into result. Their order matters for
            // GetCurrentUserInfo, which saves result to the buffer file at that point. The saved
            // copy therefore holds only the fields filled before it.
            GetWakeOnLanInfos(result);
            GetLocation(result);
            GetExtendedSystemIDs(result);
            GetSystemType(result);
            GetCurrentUserInfo(result);
            GetTemperatureInfo(result);

            // Only the OS name, last boot time and uptime are taken from the helper. The OS type
            // and product type come from separate WMI queries below.
            Plugins.Shared.Host.HostOperationSystemInfo osInfo = new Plugins.Shared.Host.HostHelper(this).GetOsInfoDetails();
            result.OsName = osInfo.Osname;
            result.OsType = GetOsType();
            result.ProductType = NACheck(this.GetProductType());
            result.LastBoot = osInfo.LastBoot;
            result.SystemUptime = osInfo.SystemUptime.ToString();
            // HostVMDetector must run first, because WriteInstanceID picks the cloud provider from
            // the VM Enumerator, Model and Manufactured fields it sets.
            new HostVMDetector(this).GetInfo(result);

            new CloudInstanceIDReader().WriteInstanceID(result);

            try
            {
                // If GetHyperVHostInfo returns null, the VM host and machine names become null. If
                // it throws, the two NACheck calls below are skipped as well, because they share
                // the try.
                HyperVHost hyperVHostInfo = HyperVHost.GetHyperVHostInfo();
                result.VM.HostName = hyperVHostInfo?.HostName;
                result.VM.VirtualMachineName = hyperVHostInfo?.VirtualMachineName;

                // NACheck runs only after WriteInstanceID. The provider matching therefore saw the
                // raw manufacturer and model strings, not "n/a".
                result.VM.Manufactured = NACheck(result.VM.Manufactured);
                result.VM.Model = NACheck(result.VM.Model);
            }
            catch (Exception ex)
            {
                this.Error(ex);
            }

            result.UpdatesInfo = GetUpdatesInfo();

            // The command handler expects an array, so the single snapshot is wrapped in one.
            return new[] { result };
        }

        /// <summary>
        /// Scans every win32_bios row and keeps the last non-empty serial, trimmed, so "  ABC123 "
        /// becomes "ABC123". If a row has no Serialnumber, ToString throws. The error is logged and
        /// the serial found so far, or "", is returned. GetHostInfo then runs it through NACheck.
        /// </summary>
        private string GetSerialNumber()
        {
            string serialNumber = string.Empty;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM win32_bios"))
                {
                    foreach (var o in searcher.Get())
                    {
                        ManagementObject share = (ManagementObject)o;
                        string value = share["Serialnumber"].ToString();
                        if (!string.IsNullOrEmpty(value))
                        {
                            serialNumber = value.Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Error(ex);
            }
            return serialNumber;
        }

        /// <summary>
        /// Turns the numeric PCSystemType into a name for values 0 to 8. Any other number, or a
        /// non-numeric value, leaves the name empty. Because of NACheck, case 0 ends up as "n/a":
        /// "Unspecified" contains "unspecified". The same loop also sets the host's Manufactured
        /// and Model.
        /// </summary>
        private void GetSystemType(HostInfo host)
        {
            // Declared outside the loop, so a later row with an unmatched value keeps the name
            // found in an earlier row.
            string systemType = string.Empty;

            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        string value = mo["PCSystemType"].ToString();
                        if (!string.IsNullOrEmpty(value))
                        {
                            if (int.TryParse(value, out var pCSystemType))
                            {
                                switch (pCSystemType)
                                {
                                    case 0:
                                        systemType = "Unspecified";
                                        break;
                                    case 1:
                                        systemType = "Desktop";
                                        break;
                                    case 2:
                                        systemType = "Mobile";
                                        break;
                                    case 3:
                                        systemType = "Workstation";
                                        break;
                                    case 4:
                                        systemType = "Enterprise Server";
                                        break;
                                    case 5:
                                        systemType = "SOHO Server";
                                        break;
                                    case 6:
                                        systemType = "Appliance PC";
                                        break;
                                    case 7:
                                        systemType = "Performance Server";
                                        break;
                                    case 8:
                                        systemType = "Maximum";
                                        break;
                                }
                            }
                        }

                        host.SystemType = NACheck(systemType);
                        // Manufacturer and Model each have their own try, so a missing property
                        // only loses that one field. It does not skip the other field or the outer
                        // loop.
                        try
                        {
                            host.Manufactured = NACheck(mo["Manufacturer"].ToString());
                        }
                        catch { }
                        try
                        {
                            host.Model = NACheck(mo["Model"].ToString());
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Error(ex);
            }
        }

        /// <summary>
        /// Looks up the Windows Update service by its service name, "wuauserv". When found, it
        /// reports the status and start type as enum names, and State is always fixed text. If an
        /// exception occurs, the partly filled info is still returned.
        /// </summary>
        private UpdatesInfo GetUpdatesInfo()
        {
            UpdatesInfo info = new UpdatesInfo();

            try
            {
                ServicesHelper helper = new ServicesHelper();
                if (helper.FindServiceByName("wuauserv"))
                {
                    info.UpdateServiceFound = true;
                    info.Status = Enum.GetName(typeof(ServiceControllerStatus), helper.CurrentService.Status);
                    info.StartMode = Enum.GetName(typeof(ServiceStartMode), helper.CurrentService.StartType);
                    info.State = "not supported for the current version";
                }
                else
                {
                    info.UpdateServiceFound = false;
                }
            }
            catch (Exception ex)
            {
                this.Error(ex);
            }

            return info;
        }

        /// <summary>
        /// Uses only the first Win32_OperatingSystem row and names its ProductType value through
        /// the ProductType enum. It returns null when there is no row or an exception is logged.
        /// GetHostInfo passes the result through NACheck, which lets null through.
        /// </summary>
        private string GetProductType()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject share in searcher.Get())
                    {
                        return Enum.GetName(typeof(ProductType), share["ProductType"]);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Same pattern as GetProductType, but names the first row's OSType value through the
        /// OSTYPE enum.
        /// </summary>
        private string GetOsType()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject share in searcher.Get())
                    {
                        return Enum.GetName(typeof(CommonDefines.OSTYPE), share["OSType"]);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// An 8-byte IntPtr means this is a 64-bit process, so the OS is 64-bit. A 32-bit process
        /// running under WOW64 sees the PROCESSOR_ARCHITEW6432 variable. On a 32-bit OS that
        /// variable is absent, and the method returns false.
        /// </summary>
        private bool Is64BitOperatingSystem()
        {
            if (IntPtr.Size == 8)
            {
                return true;
            }
            return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"));
        }

        /// <summary>
        /// Takes NumberOfProcessors from Win32_ComputerSystem, and the last row wins. On a parse or
        /// query failure it logs and returns what it had, 0 if nothing was read.
        /// </summary>
        public int PhysicalProcessorsCount()
        {
            int result = 0;
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    foreach (ManagementObject mo in collection)
                    {
                        result = int.Parse(mo["NumberOfProcessors"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                this.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Adds up NumberOfCores over every Win32_Processor row. For example, two sockets of 8
        /// cores give 16. A failure partway through logs and returns the partial sum.
        /// </summary>
        public int CoresCount()
        {
            int result = 0;
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    foreach (ManagementObject mo in collection)
                    {
                        result += int.Parse(mo["NumberOfCores"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                this.Error(ex);
            }
            return result;
        }

        public int LogicalProcessorsCount()
        {
            // Taken from the runtime rather than WMI, so it counts the logical processors visible
            // to this process.
            return Environment.ProcessorCount;
        }

        /// <summary>
        /// Reads ACPI thermal zones from the root\WMI namespace, which can fail on machines without
        /// them or without access rights. Any failure is logged and the list is left as it was.
        /// </summary>
        public void GetTemperatureInfo(HostInfo hostInfo)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\WMI", "select * from MSAcpi_ThermalZoneTemperature"))
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    double baseTemperature = 0;
                    foreach (ManagementObject mo in collection)
                    {
                        // Converts tenths of a kelvin to degrees Celsius. A reading of 3132 gives
                        // (3132 - 2732) / 10.0 = 40.0.
                        double currentTemperature = (int.Parse(mo["CurrentTemperature"].ToString()) - 2732) / 10.0;
                        // A zone is added only if it is hotter than every zone added before it,
                        // starting from 0. Readings of 40, 35 and 45 add two entries, 40 and 45. A
                        // zone at or below 0 °C is never added.
                        if (currentTemperature > baseTemperature)
                        {
                            baseTemperature = currentTemperature;
                            string instanceName = mo["InstanceName"].ToString();
                            hostInfo.TemperatureInfos.Add(new TemperatureInfo()
                            {
                                InstanceName = instanceName,
                                CurrentTemperature = currentTemperature
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Error(ex);
            }
        }

        /// <summary>
        /// Takes the Name of the first Win32_Processor record, so a multi-socket machine reports
        /// one name. Any exception is logged and the result stays empty.
        /// </summary>
        public string GetCPUName()
        {
            string result = string.Empty;
            try
            {
                result = WmiHelper.GetWMIRecords("Win32_Processor", "Name")[0];
            }
            catch (Exception ex)
            {
                this.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Same approach as GetCPUName, applied to the first Win32_VideoController. Only one
        /// adapter's name is reported.
        /// </summary>
        public string GetGPUName()
        {
            string result = string.Empty;
            try
            {
                result = WmiHelper.GetWMIRecords("Win32_VideoController", "Name")[0];
            }
            catch (Exception ex)
            {
                this.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Returns WMI's TotalVisibleMemorySize as raw text in kilobytes, with no unit or
        /// conversion. On failure it logs and returns an empty string.
        /// </summary>
        public string GetTotalPhysicalMemory()
        {
            string result = string.Empty;
            try
            {
                result = WmiHelper.GetWMIRecords("Win32_OperatingSystem", "TotalVisibleMemorySize")[0];
            }
            catch (Exception ex)
            {
                this.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Returns TotalVirtualMemorySize from the same WMI class as raw text.
        /// </summary>
        public string GetTotalVirtualMemory()
        {
            string result = string.Empty;
            try
            {
                result = WmiHelper.GetWMIRecords("Win32_OperatingSystem", "TotalVirtualMemorySize")[0];
            }
            catch (Exception ex)
            {
                this.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Reads the Release value of the .NET Framework 4 Full key from the 32-bit registry view
        /// of HKLM. A missing key or value gives the "not detected" text. An unexpected value type
        /// makes the int cast throw, and nothing here catches it.
        /// </summary>
        public string GetDotNetFrameworkVersion()
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (key != null && key.GetValue("Release") != null)
                {
                    return ".NET Framework " + CheckFor45PlusVersion((int)key.GetValue("Release"));
                }
                else
                {
                    return ".NET Framework 4.5 or later is not detected.";
                }
            }

            // Checking the version using >= will enable forward compatibility
            string CheckFor45PlusVersion(int releaseKey)
            {
                if (releaseKey >= 528040)
                    return "4.8 or later";
                if (releaseKey >= 461808)
                    return "4.7.2";
                if (releaseKey >= 461308)
                    return "4.7.1";
                if (releaseKey >= 460798)
                    return "4.7";
                if (releaseKey >= 394802)
                    return "4.6.2";
                if (releaseKey >= 394254)
                    return "4.6.1";
                if (releaseKey >= 393295)
                    return "4.6";
                if (releaseKey >= 379893)
                    return "4.5.2";
                if (releaseKey >= 378675)
                    return "4.5.1";
                if (releaseKey >= 378389)
                    return "4.5";
                // This line should never execute. A non-null release key should mean
                // that 4.5 or later is installed.
                return "4.5 or later is not detected.";
            }
        }
        /// <summary>
        /// Decides whether someone is logged on by looking for an explorer process. The defaults
        /// set below stay in place if no user information can be found. Any unhandled failure, such
        /// as being denied access to a process's StartTime, goes to the outer catch. In that case
        /// the defaults remain and the buffer file is not written.
        /// </summary>
        public void GetCurrentUserInfo(HostInfo hostInfo)
        {
            try
            {
                hostInfo.UserName = "Not active user";
                hostInfo.UserDomainName = "n/a";
                hostInfo.LastLogin = "n/a";

                DateTime processLoginTime = new DateTime();

                // No explorer process is taken to mean no interactive session. The user fields are
                // then copied from the snapshot saved by an earlier call.
                Process[] processes = Process.GetProcessesByName("explorer");
                if (processes.Length == 0) // no user is working with the machine.
                {
                    try
                    {
                        if (File.Exists(CommonPaths.HostBufferFile))
                        {
                            string lastBase64 = File.ReadAllText(CommonPaths.HostBufferFile);
                            var info = Deserialize<HostInfo>(lastBase64);

                            hostInfo.UserName = info.UserName;
                            hostInfo.UserDomainName = info.UserDomainName;
                            hostInfo.LastLogin = info.LastLogin;
                        }
                    }
                    catch (Exception ex)
                    {
                        Error(ex);
                    }
                }
                else
                {
                    foreach (Process process in processes)
                    {
                        // Only the first explorer process's start time is used as the login time.
                        // The loop breaks at once.
                        processLoginTime = process.StartTime;
                        break;
                    }

                    // A default DateTime means no start time was read, so the stored login time is
                    // kept.
                    if (processLoginTime != new DateTime())
                    {
                        _LastLoginTime = processLoginTime;
                    }

                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_Process Where Name = \"Explorer.exe\""))
                    using (ManagementObjectCollection collection = searcher.Get())
                    {
                        foreach (ManagementObject obj in collection)
                        {
                            string[] ownerInfo = new string[2] { string.Empty, string.Empty };
                            // GetOwner returns 0 on success and fills the array with user name,
                            // then domain. With several sessions, the last successful owner is the
                            // one reported.
                            if (Convert.ToInt32(obj.InvokeMethod("GetOwner", ownerInfo)) == 0)
                            {
                                _LastUserName = ownerInfo[0];
                                _LastUserDomainName = ownerInfo[1];
                                _LastLoginTime = processLoginTime;
                            }
                        }

                        // Assigned even if every GetOwner call failed. The fields then carry this
                        // instance's previous values, or null on the first call.
                        hostInfo.UserName = _LastUserName;
                        hostInfo.UserDomainName = _LastUserDomainName;
                        hostInfo.LastLogin = _LastLoginTime.ToString();
                    }
                }


                try
                {
                    // Written on every call, including when the values came from the file. The
                    // saved copy holds every field GetHostInfo had filled before this method, so
                    // the next call without explorer can restore the user fields.
                    File.WriteAllText(CommonPaths.HostBufferFile, this.Serialize(hostInfo));
                }
                catch (Exception ex)
                {
                    Error(ex);
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        /// <summary>
        /// Replaces the whole string with "n/a" if it contains any of five placeholder phrases,
        /// ignoring case. For example, "To Be Filled By O.E.M." becomes "n/a", while "Dell Inc." is
        /// unchanged. Null is returned unchanged, and an empty string passes through as is.
        /// </summary>
        public string NACheck(string message)
        {
            string returnString = message;
            if (returnString == null)
            {
                return returnString;
            }
            if (returnString.Contains("O.E.M", StringComparison.InvariantCultureIgnoreCase))
            {
                returnString = "n/a";
            }
            if (returnString.Contains("system serial number", StringComparison.InvariantCultureIgnoreCase))
            {
                returnString = "n/a";
            }
            if (returnString.Contains("system manufacturer", StringComparison.InvariantCultureIgnoreCase))
            {
                returnString = "n/a";
            }
            if (returnString.Contains("system product name", StringComparison.InvariantCultureIgnoreCase))
            {
                returnString = "n/a";
            }
            if (returnString.Contains("unspecified", StringComparison.InvariantCultureIgnoreCase))
            {
                returnString = "n/a";
            }
            return returnString;
        }

        /// <summary>
        /// On failure the error is logged and the ID fields keep whatever they held before.
        /// </summary>
        public void GetExtendedSystemIDs(HostInfo host)
        {
            try
            {
                host.PlatformID = OSID.GetPlatformID();
                host.OperationSystemID = OSID.GetSystemID();
            }
            catch (Exception ex)
            {
                this.Error(ex);
            }
        }

        /// <summary>
        /// On failure Location becomes upper-case "N/A", unlike the lower-case "n/a" that NACheck
        /// produces.
        /// </summary>
        public void GetLocation(HostInfo host)
        {
            try
            {
                host.Location = new LocationReader(this).GetLocation(ExternalContext);
            }
            catch (Exception ex)
            {
                this.Error(ex);
                host.Location = "N/A";
            }
        }

        /// <summary>
        /// Adds entries only when Scan returns true, one per MAC address in WakeOnLanMacs, each
        /// marked as enabled. Adapters without Wake-on-LAN are not listed at all.
        /// </summary>
        public void GetWakeOnLanInfos(HostInfo host)
        {
            try
            {
                WakeOnLanChecker checker = new WakeOnLanChecker(this);
                if (checker.Scan() == true)
                {
                    foreach (string item in checker.WakeOnLanMacs)
                    {
                        WakeOnLanInfo info = new WakeOnLanInfo()
                        {
                            MacAddress = item,
                            WakeOnLanEnabled = true
                        };

                        host.WakeOnLanInfos.Add(info);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Error(ex);
            }
        }
    }
}
