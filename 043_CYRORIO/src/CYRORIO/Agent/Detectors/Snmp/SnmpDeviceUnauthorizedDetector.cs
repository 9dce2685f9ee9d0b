/*
 * Raises a Warning alert when an online device changes to unauthorized. Detect returns an empty
 * list unless the Unauthorized flag differs between the old and new state, newState is online and
 * newState is unauthorized. The alert's hash comes from the device GUID, the endpoint and the
 * "unauthorized" suffix, and UpdateAlert completes it.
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
    public class SnmpDeviceUnauthorizedDetector : SnmpDetectorBase
    {
        public override IEnumerable<SnmpAlertData> Detect(JObject detectData, string name, string type, SnmpDeviceAuthData authData, string title, SnmpStateData oldState, SnmpStateData newState, string oids, IEnumerable<SnmpVariable> variables)
        {
            List<SnmpAlertData> result = new List<SnmpAlertData>();

            // An offline device never raises this alert, even if its flag flips. A null oldState
            // lets the first unauthorized reading through.
            if (((oldState?.Unauthorized == newState.Unauthorized)) || !newState.Online || !newState.Unauthorized)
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

            // The suffix separates this alert's hash from the "authorized" one for the same device
            // and endpoint.
            string hash = GetHash($"{authData.SnmpDeviceGuid}-{authData.Endpoint}-unauthorized");
            string message = $"{type} \"{name}\" is unauthorized ({authData.SnmpDeviceGuid}) at {authData.Endpoint}";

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
