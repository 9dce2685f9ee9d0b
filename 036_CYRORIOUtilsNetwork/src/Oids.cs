/*
 * Standard MIB-II system group OIDs, each ending in the .0 instance suffix that is needed to read
 * the scalar value.
 */
namespace CYRORIO.Utils.Network
{
    /// <summary>
    /// Key SNMP OIDs
    /// </summary>
    public static class Oids
    {
        public const string SysObjectID = "1.3.6.1.2.1.1.2.0";
        public const string SysName = "1.3.6.1.2.1.1.5.0";
        public const string SysDescr = "1.3.6.1.2.1.1.1.0";
        public const string SysUpTime = "1.3.6.1.2.1.1.3.0";
    }
}
