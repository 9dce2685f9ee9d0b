using System.Security.Principal;
using System.Windows.Forms;
using TorbeRo.Shared;

namespace CYRORIO.TrayApp.Utils
{
    /// <summary>Service control needs elevation when the tray runs on Vista or later without administrator rights.</summary>
    public static class UACHelper
    {
        public static bool IsUacSupported => Environment.OSVersion.Version.Major >= 6
            && !new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);

        public static void ShowShieldIcon(ToolStripMenuItem item) => item.Image = System.Drawing.SystemIcons.Shield.ToBitmap();

        /// <summary>The shield for a WPF button; null when no elevation is needed.</summary>
        public static object GetShieldIcon() => IsUacSupported ? WpfHelper.IconToImageSource(System.Drawing.SystemIcons.Shield) : null;
    }
}
