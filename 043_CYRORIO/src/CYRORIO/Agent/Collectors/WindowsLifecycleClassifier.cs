/*
 * Maps a Windows product name and version to a lifecycle state as of a given day. Names without
 * "Windows" are Unknown; servers are placed in a release by name text or build range, desktops as
 * Windows 11, Windows 10 or older. Normalization and server and Windows 11 detection come from
 * WindowsOperatingSystemIdentity.
 */
using Cyrorio.Contracts;

namespace Cyrorio.Agent.Collectors;

/// <summary>
/// Dated server releases enter MigrationRequired one year before end of support. Non-LTSC
/// Windows 10 moves to MigrationRequired, never Unsupported, on its end date.
/// </summary>
public static class WindowsLifecycleClassifier
{
    // Microsoft published lifecycle dates.
    private static readonly DateOnly Windows10EndOfSupport = new(2025, 10, 14);
    private static readonly DateOnly Server2016EndOfSupport = new(2027, 1, 12);
    private static readonly DateOnly Server2019EndOfSupport = new(2029, 1, 9);

    public static LifecycleState Classify(string? productName, Version? operatingSystemVersion, DateOnly asOf)
    {
        if (string.IsNullOrWhiteSpace(productName) ||
            !productName.Contains("Windows", StringComparison.OrdinalIgnoreCase))
            return LifecycleState.Unknown;

        productName = WindowsOperatingSystemIdentity.NormalizeProductName(productName, operatingSystemVersion);
        // A missing version counts as build 0, so only name text can place such a server in a
        // release.
        var build = operatingSystemVersion?.Build ?? 0;
        var server = WindowsOperatingSystemIdentity.IsServer(productName);

        if (server)
        {
            // Tested first, so major 10 with builds 1 to 17762 lands here even if the name says
            // 2019.
            if (productName.Contains("2016", StringComparison.OrdinalIgnoreCase) || (operatingSystemVersion?.Major == 10 && build is > 0 and < 17_763))
                return ClassifyDatedProduct(asOf, Server2016EndOfSupport);
            if (productName.Contains("2019", StringComparison.OrdinalIgnoreCase) || build is >= 17_763 and < 20_348)
                return ClassifyDatedProduct(asOf, Server2019EndOfSupport);
            // Servers below build 20348 named neither 2022 nor 2025 are Unknown; the rest are
            // Supported.
            if (build < 20_348 && !productName.Contains("2022", StringComparison.OrdinalIgnoreCase) && !productName.Contains("2025", StringComparison.OrdinalIgnoreCase))
                return LifecycleState.Unknown;

            return LifecycleState.Supported;
        }

        // Checked before the Windows 10 branch, which would otherwise take every major version 10.
        if (WindowsOperatingSystemIdentity.IsWindows11Desktop(productName, operatingSystemVersion))
            return LifecycleState.Supported;
        if (productName.Contains("Windows 10", StringComparison.OrdinalIgnoreCase) || operatingSystemVersion?.Major == 10)
        {
            // LTSC and LTSB editions stay Supported whatever the date.
            if (productName.Contains("LTSC", StringComparison.OrdinalIgnoreCase) || productName.Contains("LTSB", StringComparison.OrdinalIgnoreCase))
                return LifecycleState.Supported;

            return asOf >= Windows10EndOfSupport
            ? LifecycleState.MigrationRequired
            : LifecycleState.Supported;
        }

        return LifecycleState.Unsupported;
    }

    private static LifecycleState ClassifyDatedProduct(DateOnly asOf, DateOnly endOfSupport)
    {
        if (asOf >= endOfSupport)
            return LifecycleState.Unsupported;
        // Example: for Server 2019, days from one year before its end date up to the day before
        // give MigrationRequired; on or after it, Unsupported.
        return asOf >= endOfSupport.AddYears(-1) ? LifecycleState.MigrationRequired : LifecycleState.Supported;
    }
}
