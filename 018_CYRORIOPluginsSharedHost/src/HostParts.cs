using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using Microsoft.Win32;
using WMIHelper;

namespace CYRORIO.Plugins.Extensions.Location
{
    /// <summary>The host's location as the agent's settings name it ("Location").</summary>
    public class LocationReader : Common
    {
        public LocationReader(Common common) : base(common) { }

        public string GetLocation(PluginTaskContextWrapper context) => context.GetSettingValue("Location");
    }
}

namespace CYRORIO.Plugins.CommonDefines
{
    /// <summary>Win32_OperatingSystem.OSType codes.</summary>
    public enum OSTYPE
    {
        Unknown, Other, MACOS, ATTUNIX, DGUX, DECNT, Digital_Unix, OpenVMS, HPUX, AIX, MVS, OS400, OS_2, JavaVM, MSDOS,
        WIN3x, WIN95, WIN98, WINNT, WINCE
    }
}

namespace CYRORIO.Plugins.Shared.Host
{
    /// <summary>
    /// Fills HostInfo.VM from Win32_ComputerSystem and Win32_BIOS; the strings stay "" where WMI can't be read.
    /// </summary>
    public class HostVMDetector : Common
    {
        private static readonly string[] VirtualMarks = { "vmware", "virtual", "xen", "kvm", "qemu", "amazon", "google", "hvm", "bochs", "parallels" };

        public HostVMDetector(Common common) : base(common) { }

        public void GetInfo(HostInfo result)
        {
            result.VM = new VMInfo { Enumerator = "", Model = "", Manufactured = "", Product = "", Vendor = "" };
            try
            {
                foreach (var system in WmiHelper.QueryWMI("SELECT Manufacturer, Model, HypervisorPresent FROM Win32_ComputerSystem"))
                {
                    result.VM.Manufactured = system.GetPropertyStr("Manufacturer");
                    result.VM.Model = system.GetPropertyStr("Model");
                    result.VM.VirtualBit = system.GetPropertyStr("HypervisorPresent");
                }
                foreach (var bios in WmiHelper.QueryWMI("SELECT Manufacturer, Version FROM Win32_BIOS"))
                {
                    result.VM.Enumerator = bios.GetPropertyStr("Manufacturer");
                    result.VM.Product = bios.GetPropertyStr("Version");
                    result.VM.Vendor = bios.GetPropertyStr("Manufacturer");
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
            var marks = (result.VM.Manufactured + " " + result.VM.Model + " " + result.VM.Enumerator).ToLowerInvariant();
            result.VM.IsVirtual = VirtualMarks.Any(marks.Contains).ToString();
        }
    }

    /// <summary>The Hyper-V host a guest runs on, from the guest's integration services key.</summary>
    public class HyperVHost
    {
        public string HostName { get; set; }
        public string VirtualMachineName { get; set; }

        public static HyperVHost GetHyperVHostInfo()
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Virtual Machine\Guest\Parameters");
            return key == null ? null : new HyperVHost
            {
                HostName = key.GetValue("HostName")?.ToString(),
                VirtualMachineName = key.GetValue("VirtualMachineName")?.ToString()
            };
        }
    }

    public static class SessionHelper
    {
        /// <summary>wtsapi32 WTS_CONNECTSTATE_CLASS.</summary>
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive, WTSConnected, WTSConnectQuery, WTSShadow, WTSDisconnected, WTSIdle, WTSListen, WTSReset, WTSDown, WTSInit
        }
    }
}
