/*
 * Runs the notification-area icon. It shows whether a remote support session is active, switching
 * between the brand icon and one with a green dot. It opens at most one IssueForm, from a left
 * click or the context menu. A one-second WinForms timer refreshes the status on the UI thread and
 * ends the message loop, returning Main from Application.Run, once updates are paused and no
 * report form is open.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Cyrorio.Windows;

namespace Keystone.UserSupport
{
    internal sealed class SupportTray : ApplicationContext
    {
        private delegate bool EnumWindowsCallback(IntPtr window, IntPtr data);

        [DllImport("user32.dll", EntryPoint = "EnumWindows")]
        private static extern bool EnumWindows(EnumWindowsCallback callback, IntPtr data);

        [DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
        private static extern bool IsWindowVisible(IntPtr window);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetWindowText")]
        private static extern int GetWindowText(IntPtr window, StringBuilder title, int max);

        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        private static extern int GetWindowThreadProcessId(IntPtr window, out int pid);

        [DllImport("user32.dll", EntryPoint = "DestroyIcon")]
        private static extern bool DestroyIcon(IntPtr icon);

        private readonly NotifyIcon tray;
        private readonly Icon available = CreateIcon(false);
        private readonly Icon sharing = CreateIcon(true);
        private readonly ToolStripMenuItem status = new ToolStripMenuItem { Enabled = false };
        private readonly Timer timer = new Timer { Interval = 1000 };
        private readonly ContextMenuStrip menu = new ContextMenuStrip();
        private IssueForm report;
        /// <summary>
        /// Null until the first RefreshStatus, so that call always sets text and icon; later calls
        /// change them only when the state flips.
        /// </summary>
        private bool? remoteActive;

        internal SupportTray()
        {
            menu.Items.Add(status);
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Report a problem…", null, delegate { OpenReport(); });
            // Refreshing as the menu opens shows the current state instead of one up to a second
            // old.
            menu.Opening += delegate { RefreshStatus(); };

            tray = new NotifyIcon
            {
                Icon = available,
                Text = "Lanlevan CYRORIO",
                ContextMenuStrip = menu,
                Visible = true
            };
            tray.MouseClick += delegate(object sender, MouseEventArgs args)
            {
                if (args.Button == MouseButtons.Left) OpenReport();
            };
            timer.Tick += delegate
            {
                // An open report form postpones the exit until a tick after it has closed.
                if (report == null && DesktopUpdateState.IsPaused)
                {
                    ExitThread();
                    return;
                }
                RefreshStatus();
            };
            timer.Start();
            RefreshStatus();
        }

        private void RefreshStatus()
        {
            bool active = ActiveSession();
            if (active == remoteActive) return;
            remoteActive = active;
            status.Text = active ? "Remote session active" : "No remote session";
            tray.Text = "Lanlevan CYRORIO · " + status.Text;
            tray.Icon = active ? sharing : available;
        }

        private void OpenReport()
        {
            // A form is created only when none exists and updates are not paused; FormClosed
            // clears the field so the next request builds a fresh one.
            if (report == null)
            {
                if (DesktopUpdateState.IsPaused) return;
                report = new IssueForm();
                report.FormClosed += delegate { report = null; };
                report.Show();
                return;
            }
            // An existing form is restored if minimized and brought forward rather than
            // duplicated; a hidden one is left as is.
            if (report.Visible)
            {
                if (report.WindowState == FormWindowState.Minimized) report.WindowState = FormWindowState.Normal;
                report.Activate();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Hiding first removes the icon from the notification area before the NotifyIcon
                // is disposed.
                tray.Visible = false;
                timer.Dispose();
                menu.Dispose();
                tray.Dispose();
                sharing.Dispose();
                available.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// True only when a visible top-level window has exactly one of the two session titles and
        /// belongs to a process with one of the two indicator names; a matching title alone is not
        /// enough.
        /// </summary>
        private static bool ActiveSession()
        {
            bool found = false;
            var title = new StringBuilder(64);
            EnumWindows(delegate(IntPtr window, IntPtr _)
            {
                if (!IsWindowVisible(window) || GetWindowText(window, title, title.Capacity) == 0
                    || (title.ToString() != "Lanlevan support session" && title.ToString() != "Keystone support session"))
                {
                    return true;
                }
                // The process can exit between enumeration and lookup: GetProcessById then throws
                // ArgumentException, and reading an exited process's name throws
                // InvalidOperationException; either case skips the window.
                GetWindowThreadProcessId(window, out int id);
                try
                {
                    using (Process process = Process.GetProcessById(id))
                    {
                        string name = process.ProcessName;
                        found = name == "Keystone.SessionIndicator.Support" || name == "Keystone.SessionIndicator";
                    }
                }
                catch (ArgumentException)
                {
                }
                catch (InvalidOperationException)
                {
                }
                // Returning false stops EnumWindows at the first confirmed match; true moves on to
                // the next window.
                return !found;
            }, IntPtr.Zero);
            return found;
        }

        private static Icon CreateIcon(bool active)
        {
            if (!active)
            {
                // A clone, so disposing this icon in Dispose leaves the shared brand icon
                // untouched.
                return (Icon)WindowsBranding.Icon.Clone();
            }
            using (var bitmap = new Bitmap(32, 32))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var green = new SolidBrush(Color.FromArgb(32, 207, 108)))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.DrawIcon(WindowsBranding.Icon, new Rectangle(0, 0, 32, 32));
                // A 12-pixel white disc with an 8-pixel green disc centered in it (inset 2 pixels)
                // marks the lower-right corner.
                graphics.FillEllipse(Brushes.White, 20, 19, 12, 12);
                graphics.FillEllipse(green, 22, 21, 8, 8);
                // Icon.FromHandle does not take ownership of this unmanaged handle, so a clone is
                // returned and the handle is destroyed in finally.
                IntPtr handle = bitmap.GetHicon();
                try
                {
                    using (Icon icon = Icon.FromHandle(handle)) return (Icon)icon.Clone();
                }
                finally
                {
                    DestroyIcon(handle);
                }
            }
        }
    }
}
