/*
 * Turns a printer error value from an SNMP poll into at most one Problem alert. Detect returns an
 * empty list as soon as a precondition fails. Otherwise it decodes the error bytes with
 * SnmpPrinterErrorsConvertor, builds a hash, a message and the alert, and hands the alert to the
 * base class's UpdateAlert before returning it.
 */
using Newtonsoft.Json.Linq;
using CYRORIO.Agent.Detectors.Snmp.Detectors.Snmp;
using CYRORIO.Agent.Models;
using CYRORIO.Alert.Models;
using CYRORIO.Common.Snmp.Convertors.Snmp;
using CYRORIO.Control.Models;
using CYRORIO.Utils.Network.Models;
using System.Collections.Generic;
using System.Linq;

namespace CYRORIO.Agent.Detectors.Snmp
{
    public class SnmpPrinterErrorsDetector : SnmpDetectorBase
    {
        public override IEnumerable<SnmpAlertData> Detect(JObject detectData, string name, string type, SnmpDeviceAuthData authData, string title,
            SnmpStateData oldState, SnmpStateData newState, string oids, IEnumerable<SnmpVariable>? variables)
        {
            var alerts = new List<SnmpAlertData>();

            // An offline or unauthorized device yields no alert, whatever its variables hold.
            if (!newState.Online || newState.Unauthorized)
            {
                return alerts;
            }

            var errorsVariable = variables.FirstOrDefault(c => c.Id == SnmpOid.SpecificHealthToken);
            if (errorsVariable == null)
            {
                return alerts;
            }

            var bytes = errorsVariable.Bytes;
            if (bytes == null)
            {
                return alerts;
            }

            var errors = SnmpPrinterErrorsConvertor.GetErrors(bytes);
            // An empty decoded array means no active error, so no alert is raised.
            if (errors.Length == 0)
            {
                return alerts;
            }

            // A polled hostname, when present, replaces the name passed in, for both the message
            // and UpdateAlert.
            var nameVariable = variables.FirstOrDefault(c => c.Id == SnmpOid.HostnameToken);
            if (nameVariable != null)
            {
                name = nameVariable.Data;
            }

            // The hash uses only the device GUID and endpoint, not the errors, so every error set
            // on one device produces the same hash.
            var hash = GetHash($"{authData.SnmpDeviceGuid}" + Token._070 + $"{authData.Endpoint}" + Token._071);

            if (string.IsNullOrWhiteSpace(type))
            {
                type = Token._068;
            }

            // The errors are joined with commas, so two decoded errors appear in the message as
            // "a,b".
            var message = $"{type}" + Token._072
                + $"{name}" + Token._073 +
                $"{string.Join(",", errors)}" + Token._074 +
                $"{authData.SnmpDeviceGuid}" + Token._075 +
                $"{authData.Endpoint}" + Token._076;

            var alert = new SnmpAlertData
            {
                Hash = hash,
                Title = title,
                Message = message,
                State = AlertState.Problem
            };
            UpdateAlert(alert, name, type, authData.Endpoint);
            alerts.Add(alert);
            return alerts;
        }
    }
}
