/*
 * Raises an SNMP warning alert when a device's polled variables satisfy every rule in a JSON rule
 * set. Detect converts the rules into ExpressionDetectData and drops incomplete ones. It then
 * narrows the variables with the base class Filter for the given oids and requires each rule to
 * match at least one of those variables through the two CheckExpressionValue overloads. On a match
 * it builds one alert, hashed from the device, endpoint and rule text, and hands it to
 * UpdateAlert.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CYRORIO.Agent.Models;
using CYRORIO.Alert.Models;
using CYRORIO.Control.Models;
using CYRORIO.Utils.Extensions;
using CYRORIO.Utils.Network.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYRORIO.Agent.Detectors.Snmp
{
    public class SnmpExpressionDetector : SnmpDetectorBase
    {
        /// <summary>
        /// The detectData JSON is converted into this shape; each item pairs an operator name with
        /// the value it is compared against.
        /// </summary>
        public class ExpressionDetectData
        {
            public ExpressionDetectDataItem[] Expressions { get; set; }

            public class ExpressionDetectDataItem
            {
                public string Expression { get; set; }
                public string Value { get; set; }

                public override string ToString()
                {
                    // This text feeds the alert hash, so "greaterthan" with Value "90" contributes
                    // "greaterthan 90".
                    return $"{Expression} {Value}";
                }
            }
        }

        public override IEnumerable<SnmpAlertData> Detect(JObject detectData, string name, string type, SnmpDeviceAuthData authData, string title, SnmpStateData oldState, SnmpStateData newState, string oids, IEnumerable<SnmpVariable> variables)
        {
            List<SnmpAlertData> result = new List<SnmpAlertData>();

            // newState is read here, so it must be non-null whenever detectData is given; an
            // offline or unauthorized device yields an empty list.
            if (detectData == null || !newState.Online || newState.Unauthorized)
            {
                return result;
            }

            var expressionData = detectData.ToObject<ExpressionDetectData>();

            // Items need both fields non-empty, so even "exists" and "missing" rules are dropped
            // unless Value is set.
            var data = expressionData.Expressions.Where(c => !string.IsNullOrEmpty(c.Expression) && !string.IsNullOrEmpty(c.Value)).ToArray();

            if (data.Length == 0)
            {
                return result;
            }

            var vars = Filter(oids, variables);

            // Rules combine with AND, and each rule with OR over variables: rules A and B match if
            // some variable satisfies A and some, possibly different, variable satisfies B. An
            // unknown operator never matches, so it blocks the alert.
            bool match = data.All(c => CheckExpressionValue(vars, c));
            if (!match)
            {
                return result;
            }

            // This searches the unfiltered variables, so this OID overrides name even when oids
            // would have excluded it.
            var nameVariable = variables.FirstOrDefault(c => c.Id == "1.3.6.1.2.1.1.5.0");
            if (nameVariable != null)
            {
                name = nameVariable.Data;
            }

            if (string.IsNullOrWhiteSpace(type))
            {
                type = "Unknown";
            }

            // Rule text is joined in order, so rules "exists x" and "lessthan 5" end the key with
            // "exists x;lessthan 5"; the same rules in another order produce a different hash.
            string hash = GetHash($"{authData.SnmpDeviceGuid}-{authData.Endpoint}-{string.Join(";", data.Select(c => c.ToString()))}");

            var alert = new SnmpAlertData()
            {
                Hash = hash,
                Title = title,
                Message = title,
                State = AlertState.Warning
            };

            UpdateAlert(alert, name, type, authData.Endpoint);

            result.Add(alert);

            return result;
        }

        private static bool CheckExpressionValue(IEnumerable<SnmpVariable> variables, ExpressionDetectData.ExpressionDetectDataItem v)
        {
            // With no filtered variables this is false for every operator, including "missing", so
            // an OID that is wholly absent does not trigger a "missing" rule.
            return variables.Any(c => CheckExpressionValue(c, v));
        }

        private static bool CheckExpressionValue(SnmpVariable variable, ExpressionDetectData.ExpressionDetectDataItem v)
        {
            // Hold the variable's parsed text for the numeric, double and time comparisons.
            long number; double real; TimeSpan time;
            // Operator names match without regard to case, so "GreaterThan" works, but surrounding
            // spaces are not trimmed and make the operator unknown.
            switch (v.Expression.ToLower())
            {
                case "exists": return !string.IsNullOrEmpty(variable.Data);
                case "missing": return string.IsNullOrEmpty(variable.Data);
                case "contains": return !string.IsNullOrEmpty(variable.Data) && variable.Data.ContainsIgnoreCase(v.Value);
                case "equals": return !string.IsNullOrEmpty(variable.Data) && variable.Data.EqualsIgnoreCase(v.Value);
                case "startswith": return !string.IsNullOrEmpty(variable.Data) && variable.Data.StartsWithIgnoreCase(v.Value);
                case "endswith": return !string.IsNullOrEmpty(variable.Data) && variable.Data.EndsWithIgnoreCase(v.Value);
                // A variable whose text does not parse, such as a description, does not match;
                // Value that does not parse throws, and the exception leaves Detect.
                case "greaterthan": return !string.IsNullOrEmpty(variable.Data) && long.TryParse(variable.Data, out number) && number > long.Parse(v.Value);
                case "greaterorequal": return !string.IsNullOrEmpty(variable.Data) && long.TryParse(variable.Data, out number) && number >= long.Parse(v.Value);
                case "equalnumber": return !string.IsNullOrEmpty(variable.Data) && long.TryParse(variable.Data, out number) && number == long.Parse(v.Value);
                case "lessthan": return !string.IsNullOrEmpty(variable.Data) && long.TryParse(variable.Data, out number) && number < long.Parse(v.Value);
                case "lessorequal": return !string.IsNullOrEmpty(variable.Data) && long.TryParse(variable.Data, out number) && number <= long.Parse(v.Value);
                // double.TryParse and double.Parse use the current culture here, so the decimal
                // separator accepted depends on the machine running the agent.
                case "greaterdouble": return !string.IsNullOrEmpty(variable.Data) && double.TryParse(variable.Data, out real) && real > double.Parse(v.Value);
                case "greatereqdouble": return !string.IsNullOrEmpty(variable.Data) && double.TryParse(variable.Data, out real) && real >= double.Parse(v.Value);
                case "equaldouble": return !string.IsNullOrEmpty(variable.Data) && double.TryParse(variable.Data, out real) && real == double.Parse(v.Value);
                case "lessdouble": return !string.IsNullOrEmpty(variable.Data) && double.TryParse(variable.Data, out real) && real < double.Parse(v.Value);
                case "lesseqdouble": return !string.IsNullOrEmpty(variable.Data) && double.TryParse(variable.Data, out real) && real <= double.Parse(v.Value);
                // These compare TimeSpan text such as "1.02:03:04" (1 day 2 h 3 min 4 s).
                case "greaterdate": return !string.IsNullOrEmpty(variable.Data) && TimeSpan.TryParse(variable.Data, out time) && time > TimeSpan.Parse(v.Value);
                case "greaterdateeq": return !string.IsNullOrEmpty(variable.Data) && TimeSpan.TryParse(variable.Data, out time) && time >= TimeSpan.Parse(v.Value);
                case "equaldate": return !string.IsNullOrEmpty(variable.Data) && TimeSpan.TryParse(variable.Data, out time) && time == TimeSpan.Parse(v.Value);
                case "lessdate": return !string.IsNullOrEmpty(variable.Data) && TimeSpan.TryParse(variable.Data, out time) && time < TimeSpan.Parse(v.Value);
                case "lessdateeq": return !string.IsNullOrEmpty(variable.Data) && TimeSpan.TryParse(variable.Data, out time) && time <= TimeSpan.Parse(v.Value);
            }
            return false;
        }
    }
}
