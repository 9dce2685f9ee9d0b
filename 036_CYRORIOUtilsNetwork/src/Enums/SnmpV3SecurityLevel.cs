/*
 * Names the three SNMPv3 security levels, from no authentication or privacy up to both.
 */
namespace CYRORIO.Utils.Network.Enums
{
    public enum SnmpV3SecurityLevel
    {
        NoAuthNoPriv,
        AuthNoPriv,
        AuthPriv
    }
}
