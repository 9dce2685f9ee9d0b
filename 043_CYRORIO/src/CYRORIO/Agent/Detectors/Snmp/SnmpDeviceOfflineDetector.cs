/*
 * Raises a Warning alert when a device goes offline. Detect returns nothing unless Online differs
 * between the old and new state and newState is offline. When it fires, a blank type becomes
 * "Unknown". The hash is built from the device GUID, the endpoint and the "offline" suffix before
 * UpdateAlert fills in the rest.
 */
using Newtonsoft.Json.Linq;
using CYRORIO.Agent.Models;
using CYRORIO.Alert.Models;
using CYRORIO.Control.Models;
using CYRORIO.Utils.Network.Models;
using System.Collections.Generic;
using System.Linq;

namespace CYRORIO.Agent.Detectors.Snmp
{
    public class SnmpDeviceOfflineDetector : SnmpDetectorBase
    {
        public override IEnumerable<SnmpAlertData> Detect(JObject detectData, string name, string type, SnmpDeviceAuthData authData, string title, SnmpStateData oldState, SnmpStateData newState, string oids, IEnumerable<SnmpVariable> variables)
        {
            List<SnmpAlertData> result = new List<SnmpAlertData>();

            // With a null oldState the comparison is false, so a device whose first reading is
            // offline alerts at once.
            if (((oldState?.Online == newState.Online)) || newState.Online)
            {
                return result;
            }

            var nameVariable = variables.FirstOrDefault(c => c.Id == "1.3.6.1.2.1.1.5.0");
            if (nameVariable != null)
            {
                name = nameVariable.Data;
            }

            if (string.IsNullOrWhiteSpace(type))
            {
                type = "Unknown";
            }

            // The suffix keeps this hash apart from the online, authorized and unauthorized alerts
            // for the same device and endpoint.
            string hash = GetHash($"{authData.SnmpDeviceGuid}-{authData.Endpoint}-offline");
            string message = $"{type} \"{name}\" is offline ({authData.SnmpDeviceGuid}) at {authData.Endpoint}";

            var alert = new SnmpAlertData()
            {
                Hash = hash,
                Title = title,
                Message = message,
                State = AlertState.Warning
            };

            UpdateAlert(alert, name, type, authData.Endpoint);

            result.Add(alert);

            return result;
        }
    }
}
