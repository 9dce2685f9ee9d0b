using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using WMIHelper;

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
}
