using System;
using System.Diagnostics;

namespace CYRORIO.DataProvider;

public static class VersionHelper
{
    public static Version GetAssemblyFileVersionOfType<A>()
    {
        return Version.TryParse(FileVersionInfo.GetVersionInfo(typeof(A).Assembly.Location).FileVersion, out var v)
            ? v
            : new Version("1.0.0.0");
    }
}
