/*
 * Works out the program's install root from the directory of the running executable, and tells
 * whether a maintenance lock file under that root is held open by another process. The paused
 * check rebuilds the lock path from the install root each time it is read, so it follows wherever
 * the executable runs from. A separate static class holds the display strings and loads the window
 * icon once from an embedded resource.
 */
using System;
using System.IO;

namespace Cyrorio.Windows
{
    internal static class DesktopUpdateState
    {
        internal const string LockFile = "desktop-maintenance.lock";

        internal static string InstallRoot
        {
            get
            {
                var baseDirectory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                if (baseDirectory.Name.Equals("support", StringComparison.OrdinalIgnoreCase) &&
                    baseDirectory.Parent?.Name.Equals("current", StringComparison.OrdinalIgnoreCase) == true)
                    return baseDirectory.Parent.Parent.FullName;
                return baseDirectory.Name.Equals("updater", StringComparison.OrdinalIgnoreCase) ? baseDirectory.Parent.FullName : baseDirectory.FullName;
            }
        }

        internal static bool IsPaused
        {
            get
            {
                var lockPath = Path.Combine(InstallRoot, ".updates", LockFile);
                try
                {
                    // The file is opened read-only with FileShare.Read. If it opens, nobody holds
                    // a conflicting handle, so an existing but unlocked file does not count as
                    // paused.
                    using (File.Open(lockPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        return false;
                }
                catch (FileNotFoundException) { return false; }
                catch (DirectoryNotFoundException) { return false; }
                catch (IOException) { return true; }
                catch (UnauthorizedAccessException) { return true; }
            }
        }
    }

    internal static class WindowsBranding
    {
        public const string ProductName = "Lanlevan CYRORIO";
        public const string SessionTitle = "Lanlevan support session";
        /// <summary>
        /// Loaded once, when the type is first used. A missing resource throws from the
        /// initializer, which surfaces as TypeInitializationException.
        /// </summary>
        public static System.Drawing.Icon Icon { get; } = LoadIcon();

        private static System.Drawing.Icon LoadIcon()
        {
            using (var stream = typeof(WindowsBranding).Assembly.GetManifestResourceStream("LanlevanCyrorio.ico") ?? throw new InvalidOperationException("The Lanlevan icon resource is missing."))
            using (var icon = new System.Drawing.Icon(stream, 32, 32))
                return (System.Drawing.Icon)icon.Clone();
        }
    }
}
