/*
 * Pairs a user login with a profile name, with no validation.
 */
namespace CYRORIO.Agent.SIO.Client.Models;

public class ProfileDataMsg
{
    public string UserLogin { get; set; }
    public string ProfileName { get; set; }
}
