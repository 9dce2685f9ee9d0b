namespace CYRORIO.Agent.Auth
{
    /// <summary>Refresh-token store; no member is called by the tree.</summary>
    public interface IMsRefreshToken
    {
    }

    public class WinMsRefreshToken : IMsRefreshToken
    {
    }

    public class UnixMsRefreshToken : IMsRefreshToken
    {
    }

    /// <summary>Token manager resolved by the command service; no member is called by the tree.</summary>
    public interface IMsTokensManager
    {
    }

    /// <summary>Error body of a token request.</summary>
    public class MsTokenError
    {
        public string error { get; set; }

        public override string ToString() => $"Token error: {error}";
    }
}
