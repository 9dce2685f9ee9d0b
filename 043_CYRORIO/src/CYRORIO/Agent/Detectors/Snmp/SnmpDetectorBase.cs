/*
 * Defines the alert record that SNMP detectors emit and the static helpers they share. A subclass
 * implements Detect to turn old and new device state plus polled variables into alerts. Filter
 * narrows variables to a comma-separated OID list, UpdateAlert fills text placeholders, and
 * GetHash fingerprints text. A new alert starts in the Warning state.
 */
using Newtonsoft.Json.Linq;
using CYRORIO.Alert.Models;
using CYRORIO.Agent.Models;
using CYRORIO.Control.Models;
using CYRORIO.Utils.Network.Models;
using System.Security.Cryptography;
using System.Text;

namespace CYRORIO.Agent.Detectors.Snmp;

public class SnmpAlertData
{
    public string Hash { get; set; }
    private string _state = AlertState.Warning;
    public string State { get => _state; set => _state = value; }
    public string Title { get; set; }
    public string Message { get; set; }

    public override string ToString()
    {
        return $"{State};{Title};{Message}";
    }
}

public abstract class SnmpDetectorBase : IDisposable
{
    public abstract IEnumerable<SnmpAlertData> Detect(JObject detectData, string name, string type, SnmpDeviceAuthData authDevice, string title, SnmpStateData oldState, SnmpStateData newState, string oids, IEnumerable<SnmpVariable> variables);

    public virtual void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    protected static IEnumerable<SnmpVariable> Filter(string oids, IEnumerable<SnmpVariable> variables)
    {
        var retVariables = new List<SnmpVariable>();
        var trimmedOids = oids.Split([','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        for (var i = 0; i < trimmedOids.Length; i++)
        {
            var oid = trimmedOids[i];
            if (oid.EndsWith("#"))
            {
                // An entry ending in # selects a table, so '1.3.6.1.2.1.2.2#' becomes the prefix
                // '1.3.6.1.2.1.2.2.'. The appended dot stops a sibling such as '1.3.6.1.2.1.2.20'
                // from matching, while other entries need an exact Id.
                var oid2 = (oid + ".").Replace("#", "").TrimEnd('#');
                // The second Where skips Ids already collected, so a variable named by two entries
                // is returned once, at the position of the first entry that matched it.
                retVariables.AddRange(variables.Where(v => v.Id.StartsWith(oid2)).Where(v => retVariables.Any(v2 => v2.Id == v.Id) == false));
            }
            else
            {
                retVariables.AddRange(variables.Where(v => v.Id == oid).Where(v => retVariables.Any(v2 => v2.Id == v.Id) == false));
            }
        }
        return retVariables.ToArray();
    }
    protected static void UpdateAlert(SnmpAlertData data, string name, string type, string endpoint)
    {
        // Only Title gets the 'SNMP: ' prefix.
        data.Title = "SNMP: " + UpdateVariables(data.Title, name, type, endpoint);
        data.Message = UpdateVariables(data.Message, name, type, endpoint);
    }
    protected static string UpdateVariables(string data, string name, string type, string endpoint)
    {
        // Replacements are literal and case-sensitive, and {Variables} becomes fixed text rather
        // than the variable values.
        return data.Replace("{DeviceName}", name).Replace("{Type}", type).Replace("{Endpoint}", endpoint).Replace("{Variables}", "see variables");
    }
    protected static string GetHash(string data)
    {
        using var sha256Hash = SHA256.Create();
        // This is the Base64 form of a UTF-8 SHA-256, a different encoding from the uppercase hex
        // hash in HashHelper.
        return Convert.ToBase64String(sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(data)));
    }
}
