using System;

namespace CYRORIO.Plugins.Shared.Software
{
    /// <summary>
    /// The inventory tests CriticalUpdate and SystemComponent; the plugin's names are the same flags.
    /// </summary>
    [Flags]
    public enum ExcludeProducts
    {
        None = 0,
        CriticalUpdate = 1,
        SystemComponent = 2,
        Msi = CriticalUpdate,
        WindowsInstaller = CriticalUpdate,
        SystemComponents = SystemComponent,
    }
}
