/*
 * Entry point that keeps one launcher per user session. Non-interactive starts exit at once.
 * Otherwise unhandled exceptions go to the event log, a second launcher in the session quits, and
 * the first starts a Launcher and parks its main thread.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;

namespace CYRORIO.TrayAppLauncher
{
    internal class Program
    {

        [STAThread]
        [SupportedOSPlatform("windows")]
        private static void Main()
        {
            if (!Environment.UserInteractive)
            {
                return;
            }
            string sourceName = GlobalConstants.GetApplicationLogSource();
            try
            {
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                // The count includes this process, so 2 or more means another launcher already
                // runs in this session.
                if (GetProcessCount(GlobalConstants.GetTrayAppLauncherName()) >= 2)
                {
                    return;
                }
                new Launcher().Start();
                // Launcher works on timer thread-pool threads, which are background threads, so
                // returning from Main would end the process.
                while (true)
                {
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                WindowsEventLog.Error(ex, sourceName + "> [Program] Error during application launch: " + ex.Message, sourceName);
            }
        }

        private static int GetProcessCount(string processName)
        {
            int currentSessionId = Process.GetCurrentProcess().SessionId;
            return Process.GetProcessesByName(processName).Where((Process x) => x.SessionId == currentSessionId).Count();
        }

        [SupportedOSPlatform("windows")]
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; then exception is null and the message
            // falls back to the object's ToString.
            Exception exception = e.ExceptionObject as Exception;
            if (exception?.InnerException != null)
            {
                // Only one level of inner exception is unwrapped.
                exception = exception.InnerException;
            }
            string sourceName = GlobalConstants.GetApplicationLogSource();
            WindowsEventLog.Error(exception, sourceName + "> [Program] UNHANDLED EXCEPTION: " + (exception?.Message ?? e.ExceptionObject?.ToString()), sourceName);
        }
    }
}
