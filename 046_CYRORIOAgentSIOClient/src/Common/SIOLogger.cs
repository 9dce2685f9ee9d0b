using System;
using Microsoft.Extensions.Logging;

namespace CYRORIO.Agent.SIO.Client.Common
{
    /// <summary>
    /// Adapter that routes the socket client's log calls into an ILogger. The served socket library
    /// takes no logger of its own, so SIOClientService writes its socket events here.
    /// </summary>
    internal class SIOLogger
    {
        private ILogger Logger { get; set; }

        public SIOLogger(ILogger logger)
        {
            Logger = logger;
        }

        /// <summary>
        /// Every requested name shares this one instance.
        /// </summary>
        public SIOLogger GetLogger(string name)
        {
            return this;
        }

        /// <summary>
        /// Info, notice and debug output is always dropped, because IsDebugEnabled is fixed to
        /// false; only errors reach the logger.
        /// </summary>
        public void Info(string msg)
        {
            if (IsDebugEnabled) Logger.LogInformation(msg);
        }

        public void InfoFormat(string msg, params object[] args)
        {
            if (IsDebugEnabled) Logger.LogInformation(msg, args);
        }

        /// <summary>
        /// The exception is passed as a format argument, not as the exception parameter.
        /// </summary>
        public void Error(string s, Exception exception)
        {
            Logger.LogError(s, new object[] { exception });
        }

        public void Error(string s)
        {
            Logger.LogError(s);
        }

        public void Error(Exception exception)
        {
            Logger.LogError($"{exception}");
        }

        public void NoticeFormat(string msg, params object[] args)
        {
            if(IsDebugEnabled) Logger.LogDebug(msg, args);
        }

        public void Notice(string msg)
        {
            if (IsDebugEnabled) Logger.LogDebug(msg);
        }

        public void Debug(string s)
        {
            if(IsDebugEnabled) Logger.LogDebug(s);
        }

        /// <summary>
        /// Hard-coded switch; set true to forward verbose library output.
        /// </summary>
        private bool IsDebugEnabled => false;
    }
}
