namespace CYRORIO.Utils.Constants
{
    public static class SnmpConstants
    {
        public const string CommunityPublic = "public";
    }
}
