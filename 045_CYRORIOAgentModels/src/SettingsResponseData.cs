/*
 * Settings reply where computer settings, group tasks, SNMP settings and company id each sit
 * beside a matching Valid flag.
 */
using System;
using CYRORIO.Control.Models;

namespace CYRORIO.Agent.Models;


public class SettingsResponseData : ErrorResponseData
{
    /// <summary>
    /// Starts true, so a reply that omits ReadOnly still reads as read-only.
    /// </summary>
    public bool ReadOnly { get; set; } = true;
    public bool AllowPowerShell { get; set; }
    public bool HideTrayIcon { get; set; }
    public ComputerSettings[] ComputerSettings { get; set; } = null!;
    public bool ValidComputerSettings { get; set; }
    public GroupTaskDescriptor[] GroupTasks { get; set; } = null!;
    public bool ValidGroupTasks { get; set; }
    public SnmpSettings SnmpSettings { get; set; } = null!;
    public bool ValidSnmpSettings { get; set; }
    public Guid? CompanyId { get; set; }
    public bool ValidCompanyId { get; set; }
}
