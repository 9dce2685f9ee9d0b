namespace CYRORIO.Agent
{
    public static class PipePrefixes
    {
        public const string IPSCANRESULT = "IPSCANRESULT|";
    }
}
