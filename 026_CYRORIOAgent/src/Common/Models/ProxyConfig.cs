namespace CYRORIO.Agent.Common.Models
{
    /// <summary>HTTP proxy the agent connects through (configuration section "Proxy"); no host means a direct connection.</summary>
    public class ProxyConfig
    {
        public string Host { get; set; }
        public int Port { get; set; }
    }
}
