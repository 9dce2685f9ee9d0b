/*
 * Shared constants and validation rules for user issue reports that carry an optional screenshot
 * or recording, plus helpers that read Windows product names and versions. IsValidEvidence,
 * MediaType and FileName all key off the same IssueEvidence kind. The Windows helpers compare text
 * case-insensitively and treat build 22000 as the Windows 11 boundary.
 */
using System;
using System.Buffers.Binary;
using System.Text.Json.Serialization;

namespace Cyrorio.Contracts;

public enum IssueEvidence : byte
{
    None,
    Screenshot,
    Recording
}

public static class UserIssueProtocol
{
    public const string PipeName = "Keystone.Cyrorio.UserIssues.v1";
    public const int DescriptionLimit = 500;
    public const int EvidenceLimit = 16 * 1024 * 1024;
    public const int RecordingSeconds = 30;
    public const int HeaderLength = 29;
    /// <summary>
    /// None requires length 0. Screenshot and Recording need 12 to 16,777,216 bytes inclusive. Any
    /// other byte value cast to the enum returns false.
    /// </summary>
    public static bool IsValidEvidence(IssueEvidence kind, long length) => kind switch
    {
        IssueEvidence.None => length == 0,
        IssueEvidence.Screenshot or IssueEvidence.Recording => length is >= 12 and <= EvidenceLimit,
        _ => false
    };
    /// <summary>
    /// Every kind except Recording, None included, maps to PNG.
    /// </summary>
    public static string MediaType(IssueEvidence kind) => kind == IssueEvidence.Recording ? "video/mp4" : "image/png";
    public static string FileName(IssueEvidence kind) => kind == IssueEvidence.Recording ? "recording.mp4" : "screenshot.png";
}

public static class WindowsOperatingSystemIdentity
{
    const int Windows11MinimumBuild = 22000;

    public static string NormalizeProductName(string productName, Version? operatingSystemVersion)
    {
        // The name is returned unchanged unless every test passes. For example, "Windows 10 Pro"
        // on 10.0.22631 becomes "Windows 11 Pro", while the same name on build 19045 stays as it
        // is.
        if (string.IsNullOrWhiteSpace(productName) || IsServer(productName) ||
            operatingSystemVersion is null || operatingSystemVersion.Build < Windows11MinimumBuild ||
            !productName.Contains("Windows 10", StringComparison.OrdinalIgnoreCase)) return productName;
        return productName.Replace("Windows 10", "Windows 11", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// With a null version, the lifted comparison is false, so only a name containing "Windows 11"
    /// qualifies.
    /// </summary>
    public static bool IsWindows11Desktop(string productName, Version? operatingSystemVersion) =>
        !IsServer(productName) && productName.Contains("Windows", StringComparison.OrdinalIgnoreCase) &&
        (productName.Contains("Windows 11", StringComparison.OrdinalIgnoreCase) ||
            operatingSystemVersion?.Build >= Windows11MinimumBuild);

    public static bool IsServer(string productName) => productName.Contains("Server", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Unparseable input yields null instead of throwing.
    /// </summary>
    public static Version? ParseVersion(string value) => Version.TryParse(value, out var version) ? version : null;
}
