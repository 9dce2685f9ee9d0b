/*
 * Returns a platform-specific refresh-token object: the Windows implementation on Windows, the
 * Unix implementation on any other operating system.
 */
using System;

namespace CYRORIO.Agent.Auth
{
    public static class MsRefreshToken
    {
        public static IMsRefreshToken NewMsRefreshToken()
        {
            if (OperatingSystem.IsWindows() == true)
            {
                return new WinMsRefreshToken();
            }
            else
            {
                return new UnixMsRefreshToken();
            }
        }
    }
}
