/*
 * Bundles identifiers, machine and build details, a user-mode flag and optional profile settings
 * into one registration message; only ToString adds behaviour.
 */
using System;

namespace CYRORIO.Agent.SIO.Client.Models;

public class RegisterMsg
{
    public Guid providerId { get; set; }
    public string hardwareId { get; set; }
    public Guid sessionId { get; set; }
    public string applicationID { get; set; }
    public string ComputerName { get; set; }
    public string BuildType { get; set; }
    public string BackupBuildVersion { get; set; }
    public bool CommonUserMode { get; set; }
    /// <summary>
    /// Starts null rather than empty, so code reading it must check for null before iterating.
    /// </summary>
    public ProfileDataMsg[] ProfilesSettings { get; set; } = null;
    public override string ToString()
    {
        return $"RegisterMsg {ComputerName}({BuildType}) {BackupBuildVersion}";
    }
}
