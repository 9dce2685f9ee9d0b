/*
 * Parse outcome for one MIB: name, imports, error state and the extracted objects.
 */
namespace CYRORIO.Control.Models
{
	public class SnmpMibParseData
	{
		public string MibName { get; set; }
		public string Imports { get; set; }
		public bool Error { get; set; }
		public string ErrorText { get; set; }

		public SnmpMibOid[] Oids { get; set; }
	}
}
