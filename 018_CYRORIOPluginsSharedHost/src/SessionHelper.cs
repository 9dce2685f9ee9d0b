namespace CYRORIO.Plugins.Shared.Host
{
    public static class SessionHelper
    {
        /// <summary>wtsapi32 WTS_CONNECTSTATE_CLASS.</summary>
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive, WTSConnected, WTSConnectQuery, WTSShadow, WTSDisconnected, WTSIdle, WTSListen, WTSReset, WTSDown, WTSInit
        }
    }
}
