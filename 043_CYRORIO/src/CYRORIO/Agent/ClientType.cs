namespace CYRORIO.Agent
{
    /// <summary>Names of the named HTTP clients.</summary>
    public static class ClientType
    {
        public const string Stat = nameof(Stat);
    }
}
