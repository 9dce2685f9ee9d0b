/*
 * Entry point for the support tray. With the single argument --supervise it loops, relaunching the
 * installed tray executable. Otherwise it shows the tray unless desktop updates are paused. Each
 * mode holds its own named mutex in the per-session Local namespace, so a second copy of either
 * mode exits at once.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Cyrorio.Windows;

namespace Keystone.UserSupport
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "--supervise")
            {
                Supervise();
                return;
            }
            if (DesktopUpdateState.IsPaused)
            {
                return;
            }

            using (var instance = new Mutex(true, @"Local\Keystone.Cyrorio.UserSupport", out bool first))
            {
                if (!first)
                {
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                using (var tray = new SupportTray())
                {
                    Application.Run(tray);
                }
            }
        }

        private static void Supervise()
        {
            using (var instance = new Mutex(true, @"Local\Keystone.Cyrorio.UserSupport.Supervisor", out bool first))
            {
                if (!first)
                {
                    return;
                }
                string application = Path.Combine(
                    DesktopUpdateState.InstallRoot, "current", "support", "Keystone.UserSupport.exe");
                // Never ends on its own: the child gets no arguments, so it takes the tray path;
                // it is waited on and started again after it exits.
                while (true)
                {
                    if (!DesktopUpdateState.IsPaused && File.Exists(application))
                    {
                        // A Win32Exception from Process.Start, such as an executable that cannot
                        // be run, is ignored and retried on the next pass.
                        try
                        {
                            var startInfo = new ProcessStartInfo(application) { UseShellExecute = false };
                            using (Process process = Process.Start(startInfo)) process?.WaitForExit();
                        }
                        catch (Win32Exception)
                        {
                        }
                    }
                    // The one-second pause also throttles relaunches when the tray exits
                    // immediately.
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
