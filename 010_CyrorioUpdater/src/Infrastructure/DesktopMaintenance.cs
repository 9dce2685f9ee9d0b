using System.Diagnostics;

namespace Cyrorio.Updater.Infrastructure;

/// <summary>
/// Holds &lt;InstallRoot&gt;\.updates\desktop-maintenance.lock open and unshared, which the desktop
/// apps read as paused (DesktopUpdateState.IsPaused): they exit and their supervisor waits. The swap
/// goes on once no desktop app runs from the current folder.
/// </summary>
public static class DesktopMaintenance
{
    public const string LockFile = "desktop-maintenance.lock";

    /// <summary>Relative to a version folder.</summary>
    public static IEnumerable<string> RequiredFiles { get; } =
    [
        Path.Combine("support", "Keystone.UserSupport.exe"),
        Path.Combine("support", "Keystone.SessionIndicator.exe"),
    ];

    private static readonly string[] ProcessNames = ["Keystone.UserSupport", "Keystone.SessionIndicator", "Keystone.SessionIndicator.Support"];

    public static async Task<IDisposable?> EnterAsync(string installRoot, CancellationToken cancellationToken)
    {
        var updates = Path.Combine(installRoot, ".updates");
        Directory.CreateDirectory(updates);
        FileStream held;
        try
        {
            held = new FileStream(Path.Combine(updates, LockFile), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException exception)
        {
            throw new UpdateDeferredException("Desktop maintenance is already held by another process.", exception);
        }

        try
        {
            var current = Path.Combine(installRoot, "current") + Path.DirectorySeparatorChar;
            for (var waited = 0; RunsFrom(current); waited++)
            {
                if (waited == 120)
                {
                    throw new UpdateDeferredException("A desktop support application is still running from the current version.");
                }

                await Task.Delay(TimeSpan.FromMilliseconds(250), cancellationToken).ConfigureAwait(false);
            }

            return held;
        }
        catch
        {
            held.Dispose();
            throw;
        }
    }

    private static bool RunsFrom(string directory) => ProcessNames.SelectMany(Process.GetProcessesByName).Any(process =>
    {
        using (process)
        {
            try
            {
                return process.MainModule?.FileName.StartsWith(directory, StringComparison.OrdinalIgnoreCase) == true;
            }
            catch (Exception exception) when (exception is InvalidOperationException or System.ComponentModel.Win32Exception)
            {
                return false;
            }
        }
    });
}
