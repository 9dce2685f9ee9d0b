/*
 * Carries what an application install needs: setup link, restart permission, command-line
 * arguments and a build URL.
 */
namespace CYRORIO.Agent.Commands.Models;

public class InstallAppParameters
{
    public string LinkToSetup { get; set; }
    public bool AllowRestart { get; set; }
    public string CLIParameters { get; set; }
    public string BuildUrl { get; set; }
}
