/*
 * Reply carrying only SNMP settings plus a flag marking them valid.
 */
using CYRORIO.Control.Models;

namespace CYRORIO.Agent.Models;


public class SnmpSettingsResponseData : ErrorResponseData
{
    public SnmpSettings SnmpSettings { get; set; } = null!;
    public bool ValidSnmpSettings { get; set; }
}
