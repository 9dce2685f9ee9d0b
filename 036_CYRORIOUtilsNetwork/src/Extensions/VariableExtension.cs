/*
 * Turns a SharpSnmpLib Variable into an SnmpVariable. It formats the variable as a string, parses
 * that string with the string ParseSnmpVariable extension, and then attaches the library's byte
 * encoding of the data.
 */
using Lextm.SharpSnmpLib;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Utils.Network.Extensions
{
    public static class VariableExtension
    {
        /// <summary>
        /// Create an SNMP variable from a given Lextm SharpSnmpLib.Variable object.
        /// </summary>
        public static SnmpVariable ParseSnmpVariable(this Variable variable)
        {
            if (variable == null)
            {
                return null;
            }

            var snmpVariable = $"{variable}".ParseSnmpVariable();
            if (snmpVariable != null)
            {
                // Bytes are added only when the text parse succeeded; a failed parse returns null
                // without any bytes.
                snmpVariable.Bytes = variable.Data.ToBytes();
            }

            return snmpVariable;
        }
    }
}
