using CYRORIO.Root;
using Microsoft.Win32;

namespace UpdatesExplorer
{
    /// <summary>
    /// Automatic Windows Update and OS upgrade switches in the WindowsUpdate policy keys.
    /// </summary>
    public class UpdatesRegistrySettings : Common
    {
        private const string AutoUpdateKey = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU";
        private const string UpdateKey = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";

        public UpdatesRegistrySettings(Common common) : base(common) { }

        public bool IsAutoUpdateEnabled()
        {
            using var key = Registry.LocalMachine.OpenSubKey(AutoUpdateKey);
            return key?.GetValue("NoAutoUpdate")?.ToString() != "1";
        }

        public bool AutoUpdateEnable() => SetValue(AutoUpdateKey, "NoAutoUpdate", 0);
        public bool AutoUpdateDisable() => SetValue(AutoUpdateKey, "NoAutoUpdate", 1);
        public bool OSUpgradeEnable() => SetValue(UpdateKey, "DisableOSUpgrade", 0);
        public bool OSUpgradeDisable() => SetValue(UpdateKey, "DisableOSUpgrade", 1);

        private static bool SetValue(string path, string name, int value)
        {
            using var key = Registry.LocalMachine.CreateSubKey(path);
            key.SetValue(name, value, RegistryValueKind.DWord);
            return true;
        }
    }
}
