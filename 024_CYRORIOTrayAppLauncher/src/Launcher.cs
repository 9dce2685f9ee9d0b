/*
 * Starts the tray app whenever a lock file is rewritten. Start builds CommonApplicationData\<agent
 * product name>\Agent\default.lock and arms a timer every 5 seconds. Each tick compares the file's
 * last write time with the last one seen and, when it is newer, calls Run. Run starts the tray
 * executable from the base directory unless one already runs in this session. Start must be called
 * first, because it sets _filePath and _timer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;

namespace CYRORIO.TrayAppLauncher
{
    public class Launcher
    {
        private readonly string _instanceName = "default";
        private string _filePath;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first time the lock file is seen its real timestamp
        /// is newer and a launch follows.
        /// </summary>
        private DateTime _currentLastWriteTime;
        private System.Threading.Timer _timer;

        [SupportedOSPlatform("windows")]
        public void Start()
        {
            string fileName = _instanceName + ".lock";
            string dirName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), GlobalConstants.GetCyrorioAgentProductName(), "Agent");
            _filePath = Path.Combine(dirName, fileName);
            _timer = new System.Threading.Timer(TimerCallback, null, 5000, 5000);
        }




        [SupportedOSPlatform("windows")]
        public void TimerCallback(object state)
        {
            // The timer is paused during the check and re-armed in finally, so ticks don't pile up
            // behind a slow check; finally also runs after the early return below.
            _timer.Change(-1, -1);
            try
            {
                if (!File.Exists(_filePath))
                {
                    return;
                }
                CheckFile();
            }
            finally
            {
                _timer.Change(5000, 5000);
            }
        }

        [SupportedOSPlatform("windows")]
        private static bool Run()
        {
            string sourceName = GlobalConstants.GetApplicationLogSource();
            try
            {
                string trayAppName = GlobalConstants.GetTrayAppName();
                // A tray app already running in this session means nothing to do.
                if (GetProcessCount(trayAppName) > 0)
                {
                    return false;
                }
                string fullName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, trayAppName + ".exe");
                if (!File.Exists(fullName))
                {
                    return false;
                }
                WindowsEventLog.Information(sourceName + "> [Launcher] Run " + fullName + " ...", sourceName);
                Process.Start(fullName);
                return true;
            }
            catch (Exception ex)
            {
                WindowsEventLog.Error(ex, sourceName + "> [Launcher] " + ex.Message, sourceName);
            }
            return false;
        }

        private static int GetProcessCount(string processName)
        {
            int currentSessionId = Process.GetCurrentProcess().SessionId;
            return Process.GetProcessesByName(processName).Where((Process x) => x.SessionId == currentSessionId).Count();
        }

        [SupportedOSPlatform("windows")]
        private void CheckFile()
        {
            try
            {
                if (File.Exists(_filePath))
                {
                    DateTime lastWriteTime = File.GetLastWriteTime(_filePath);
                    // The timestamp is stored before Run, so a failed launch is not retried until
                    // the file is written again. A rewrite that leaves the timestamp unchanged
                    // triggers nothing.
                    if (lastWriteTime > _currentLastWriteTime)
                    {
                        _currentLastWriteTime = lastWriteTime;
                        Run();
                    }
                }
            }
            catch
            {
            }
        }
    }
}
