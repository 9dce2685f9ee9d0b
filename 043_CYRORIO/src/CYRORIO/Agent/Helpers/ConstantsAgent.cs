namespace CYRORIO.Utils.Constants
{
    public static class ConstantsAgent
    {
        public const string SNMP_COMMUNITY_DEFAULT = SnmpConstants.CommunityPublic;
        public const string SERVER_CONTROLLER_METHOD_LOGIN_SNMP_DEVICE = "/loginsnmpdevice";
    }
}
