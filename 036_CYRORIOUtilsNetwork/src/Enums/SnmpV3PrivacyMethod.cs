/*
 * Lists the SNMPv3 privacy cipher choices, and DES is the only one offered.
 */
namespace CYRORIO.Utils.Network.Enums
{
    public enum SnmpV3PrivacyMethod
    {
        DES
    }
}
