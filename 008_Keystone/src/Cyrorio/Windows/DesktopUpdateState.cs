/*
 * Works out the install root from where the running assembly lives, and reports whether the
 * maintenance lock file under that root's .updates folder is held. IsPaused recomputes InstallRoot
 * on every read. A lock file that cannot be opened for shared reading counts as maintenance in
 * progress.
 */
using System;
using System.IO;

namespace Cyrorio.Windows
{
    /// <summary>Shared local guard for desktop deployment maintenance.</summary>
    internal static class DesktopUpdateState
    {
        internal const string LockFile = "desktop-maintenance.lock";

        internal static string InstallRoot
        {
            get
            {
                DirectoryInfo info = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                if (info.Name.Equals("support", StringComparison.OrdinalIgnoreCase)
                    && info.Parent?.Name.Equals("current", StringComparison.OrdinalIgnoreCase) == true)
                {
                    return info.Parent.Parent.FullName;
                }
                return info.Name.Equals("updater", StringComparison.OrdinalIgnoreCase)
                    ? info.Parent.FullName
                    : info.FullName;
            }
        }

        internal static bool IsPaused
        {
            get
            {
                string path = Path.Combine(InstallRoot, ".updates", LockFile);
                try
                {
                    // A successful shared-read open means no other process holds the file
                    // exclusively, so updates are not paused. The stream is closed at once.
                    using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        return false;
                    }
                }
                catch (FileNotFoundException)
                {
                    return false;
                }
                catch (DirectoryNotFoundException)
                {
                    return false;
                }
                catch (IOException)
                {
                    return true;
                }
                catch (UnauthorizedAccessException)
                {
                    return true;
                }
            }
        }
    }
}
