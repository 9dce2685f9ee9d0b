/*
 * Raises a Warning alert when every configured regular expression matches some polled SNMP value.
 * Detect reads the patterns from detectData, narrows the variables with the base class's Filter
 * using oids, and tests each pattern through Contains. It then builds a single alert whose hash
 * depends on the device and the pattern list.
 */
using Newtonsoft.Json.Linq;
using CYRORIO.Agent.Detectors.Snmp.Detectors.Snmp;
using CYRORIO.Agent.Models;
using CYRORIO.Alert.Models;
using CYRORIO.Control.Models;
using CYRORIO.Utils.Network.Models;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CYRORIO.Agent.Detectors.Snmp
{
    public class SnmpRegexpDetector : SnmpDetectorBase
    {
        public class RegexpDetectData
        {
            public string[] Patterns { get; set; }

            public RegexpDetectData() { }
        }

        public override IEnumerable<SnmpAlertData> Detect(JObject detectData, string name, string type, SnmpDeviceAuthData authData, string title,
            SnmpStateData oldState, SnmpStateData newState, string oids, IEnumerable<SnmpVariable>? variables)
        {
            var alerts = new List<SnmpAlertData>();

            if (detectData == null || !newState.Online || newState.Unauthorized)
            {
                return alerts;
            }

            var regedStr = detectData.ToObject<RegexpDetectData>();

            // Null and empty patterns are dropped, and if none remain there is nothing to test;
            // for example, ["err", ""] leaves just "err".
            var patterns = regedStr.Patterns.Where(c => !string.IsNullOrEmpty(c)).ToArray();
            if (patterns.Length == 0)
            {
                return alerts;
            }

            var filteredVariables = Filter(oids, variables);

            // Every pattern must match, but each may match a different variable: with "paper" and
            // "jam", one value containing paper and another containing jam is enough.
            var contains = patterns.All(c => Contains(filteredVariables, c));
            if (!contains)
            {
                return alerts;
            }

            // The hostname is looked up in the full variable list, not the filtered one.
            var nameVariable = variables.FirstOrDefault(c => c.Id == SnmpOid.HostnameToken);
            if (nameVariable != null)
            {
                name = nameVariable.Data;
            }

            // Including the patterns keeps the alerts of different pattern sets on one device
            // apart.
            var hash = GetHash($"{authData.SnmpDeviceGuid}" + Token._070 + $"{authData.Endpoint}" + Token._bou + $"{string.Join(",", patterns)}");

            if (string.IsNullOrWhiteSpace(type))
            {
                type = Token._068;
            }

            var message = title;

            var alert = new SnmpAlertData
            {
                Hash = hash,
                Title = title,
                Message = message,
                State = AlertState.Warning
            };
            UpdateAlert(alert, name, type, authData.Endpoint);
            alerts.Add(alert);
            return alerts;
        }

        static bool Contains(IEnumerable<SnmpVariable> variables, string pattern)
        {
            // Each pattern is used as a regular expression, not as literal text, and an unanchored
            // pattern matches anywhere in Data.
            return variables.Any(c => Regex.IsMatch(c.Data, pattern));
        }
    }
}
