/*
 * Holds one profile's login, password and name with integer result and status codes and a status
 * start time, with no logic or checks.
 */
using System;

namespace CYRORIO.Agent.SIO.Client.Models;

public class ProfileInfoData
{
    public string UserLogin { get; set; }
    public string UserPass { get; set; }
    public string ProfileName { get; set; }
    public int LastResult { get; set; }
    public int CurrentStatus { get; set; }
    public DateTime CurrentStatusStart { get; set; }
}
