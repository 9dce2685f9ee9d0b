/*
 * Supplies the product name, session title and window icon used by the desktop forms. The icon is
 * loaded once, from an embedded resource, when the type initializes.
 */
using System.Drawing;
using System.IO;

namespace Cyrorio.Windows
{
    /// <summary>Canonical Windows product identity for user-visible desktop components.</summary>
    internal static class WindowsBranding
    {
        public const string ProductName = "Lanlevan CYRORIO";
        public const string SessionTitle = "Lanlevan support session";

        private static Icon LoadIcon()
        {
            using (Stream stream = typeof(WindowsBranding).Assembly.GetManifestResourceStream("LanlevanCyrorio.ico")
                ?? throw new System.InvalidOperationException("The Lanlevan icon resource is missing."))
            using (Icon icon = new Icon(stream, 32, 32))
            {
                // The clone is returned because the using block disposes the icon read from the
                // stream.
                return (Icon)icon.Clone();
            }
        }

        public static Icon Icon { get; } = LoadIcon();
    }
}
