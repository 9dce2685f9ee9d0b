/*
 * One SNMP value: its OID, its text form and its encoded bytes.
 */
namespace CYRORIO.Utils.Network.Models
{
    public class SnmpVariable
    {
        public string Id { get; set; }
        public string Data { get; set; }
        public byte[] Bytes { get; set; }
    }
}
