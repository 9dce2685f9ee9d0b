/*
 * Holds one session's id, user, domain, connection state and console-user flag, and prints them as
 * a single comma-separated line.
 */
using System;

namespace CYRORIO.Plugins.Shared.Host
{
    public class UserSessionInfo
    {
        public UInt32 SessionId { get; set; } = 0;
        public string UserName { get; set; } = string.Empty;
        public string DomainName { get; set; } = string.Empty;
        public SessionHelper.WTS_CONNECTSTATE_CLASS State { get; set; } = 0;
        public bool IsActiveConsoleUser { get; set; } = false;
        public override string ToString()
        {
            // Fields are joined without escaping, so commas inside names are not escaped; the flag
            // appears last as "active" or "notActive".
            return $"{SessionId},{DomainName},{UserName},{State}" + (IsActiveConsoleUser ? ",active" : ",notActive");
        }
    }
}
