/*
 * Holds two flags for an SNMP state, Online and Unauthorized, both false until set.
 */
namespace CYRORIO.Agent.Models
{
	public class SnmpStateData
    {
		private bool _online;
		private bool _unauthorized;

		public bool Online { get => _online; set => _online = value; }
		public bool Unauthorized { get => _unauthorized; set => _unauthorized = value; }
	}
}
