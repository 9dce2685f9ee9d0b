namespace CYRORIO.Agent
{
    public static class ConstantSers
    {
        public const string NAME = "CYRORIO Agent";
    }
}
