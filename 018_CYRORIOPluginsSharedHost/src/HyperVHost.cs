using Microsoft.Win32;

namespace CYRORIO.Plugins.Shared.Host
{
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
}
