using System.Diagnostics;

// Each test starts its own Xvfb with xvfb-run -a, which can race for a display number when run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Keystone.Desktop.Tests;

/// <summary>Copies a program's build output to a temp install root and runs scripts under their own Xvfb.</summary>
sealed class Desktop : IDisposable
{
    public readonly string Root = Directory.CreateTempSubdirectory("keystone-").FullName;

    public static string Build(string folder, string project) =>
        Path.Combine(FindRepository(), folder, "bin", project, Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')))!, "net48");

    public string Stage(string build, string relative = "")
    {
        var target = Path.Combine(Root, relative);
        Directory.CreateDirectory(target);
        foreach (var file in Directory.GetFiles(build)) File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
        return target;
    }

    /// <summary>Holds the updater's maintenance lock as 010 does (FileShare.None).</summary>
    public FileStream HoldLock(string installRoot)
    {
        Directory.CreateDirectory(Path.Combine(installRoot, ".updates"));
        return new FileStream(Path.Combine(installRoot, ".updates", "desktop-maintenance.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
    }

    /// <summary>Starts bash under xvfb-run; $MONO is the README's mono prefix for the program in $APP.</summary>
    public static Process Start(string app, string script)
    {
        var start = new ProcessStartInfo("xvfb-run") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = app };
        foreach (var argument in new[] { "-a", "-s", "-ac -screen 0 1280x800x24", "bash", "-c", script }) start.ArgumentList.Add(argument);
        start.Environment["APP"] = app;
        start.Environment["MONO"] = $"env LD_PRELOAD={app}/libsharelock.so mono";
        return Process.Start(start)!;
    }

    public static string Run(string app, string script)
    {
        using var process = Start(app, script);
        var output = process.StandardOutput.ReadToEndAsync();
        Assert.True(process.WaitForExit(90_000), "script timed out");
        return output.Result;
    }

    private static string FindRepository()
    {
        var directory = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(directory, "Cyrorio.sln"))) directory = Path.GetDirectoryName(directory)!;
        return directory;
    }

    public void Dispose() => Directory.Delete(Root, true);
}
