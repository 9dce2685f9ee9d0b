/*
 * Reports a setup version and whether the program is running or being installed.
 */
namespace CYRORIO.Agent.Commands.Models;

public class RaInfo
{
    public string SetupVersion { get; set; }
    public bool IsRunned { get; set; }
    public bool IsInstalling { get; set; }
}
