using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Keystone.SessionIndicator
{
    /// <summary>Red "Stop" control at the right end of the pill (59×27 in LayoutControls).</summary>
    sealed class StopSharingButton : Button
    {
        public StopSharingButton()
        {
            Text = "Stop";
            FlatStyle = FlatStyle.Flat;
            BackColor = Color.FromArgb(196, 43, 28);
            ForeColor = Color.White;
            Cursor = Cursors.Hand;
            AccessibleName = "Stop the support session";
            FlatAppearance.BorderSize = 0;
            UseVisualStyleBackColor = false;
        }
    }

    /// <summary>
    /// Click-through soft shadow kept directly behind the pill; its margins fit those the pill
    /// keeps to the work area edges.
    /// </summary>
    sealed class SessionIndicatorShadowForm : Form
    {
        private const int WsExTransparent = 0x20, WsExToolWindow = 0x80, WsExLayered = 0x80000, WsExNoActivate = 0x08000000;
        private const uint SwpNoActivate = 0x0010, SwpNoMove = 0x0002, SwpNoSize = 0x0001;
        private Rectangle bar;

        [DllImport("user32.dll")] private static extern bool SetWindowPos(IntPtr window, IntPtr insertAfter, int x, int y, int width, int height, uint flags);

        public SessionIndicatorShadowForm()
        {
            FormBorderStyle = FormBorderStyle.None; ShowInTaskbar = false; StartPosition = FormStartPosition.Manual;
            TopMost = true; BackColor = Color.FromArgb(23, 31, 42); Opacity = .18;
        }

        protected override bool ShowWithoutActivation { get { return true; } }

        protected override CreateParams CreateParams
        {
            get { var parameters = base.CreateParams; parameters.ExStyle |= WsExTransparent | WsExToolWindow | WsExLayered | WsExNoActivate; return parameters; }
        }

        public void RenderShadow(Rectangle barBounds)
        {
            if (barBounds == bar && Visible) return;
            bar = barBounds;
            // The shadow falls 6 px below and spreads 4 px around the pill.
            var shadow = new Rectangle(barBounds.Left - 4, barBounds.Top + 2, barBounds.Width + 8, barBounds.Height + 8);
            Bounds = shadow;
            using (var path = new GraphicsPath())
            {
                var diameter = shadow.Height;
                path.AddArc(0, 0, diameter, diameter, 90, 180);
                path.AddArc(shadow.Width - diameter, 0, diameter, diameter, 270, 180);
                path.CloseFigure();
                if (Region != null) Region.Dispose();
                Region = new Region(path);
            }
            if (!Visible) Show();
        }

        public void PlaceDirectlyBehind(IntPtr window)
        {
            if (IsDisposed || !IsHandleCreated) return;
            SetWindowPos(Handle, window, 0, 0, 0, 0, SwpNoMove | SwpNoSize | SwpNoActivate);
        }
    }

    /// <summary>
    /// Started from SYSTEM: runs this exe in the active console user's session, waits for it and
    /// returns its exit code. False when there is no user session or a call fails.
    /// </summary>
    static class UserSessionLaunch
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct StartupInfo
        {
            public int cb; public string reserved, desktop, title;
            public int x, y, xSize, ySize, xCountChars, yCountChars, fillAttribute, flags;
            public short showWindow, reserved2; public IntPtr reserved3, stdInput, stdOutput, stdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessInformation { public IntPtr process, thread; public int processId, threadId; }

        [DllImport("kernel32.dll")] private static extern uint WTSGetActiveConsoleSessionId();
        [DllImport("wtsapi32.dll", SetLastError = true)] private static extern bool WTSQueryUserToken(uint session, out IntPtr token);
        [DllImport("userenv.dll", SetLastError = true)] private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);
        [DllImport("userenv.dll")] private static extern bool DestroyEnvironmentBlock(IntPtr environment);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string application, StringBuilder commandLine, IntPtr processAttributes, IntPtr threadAttributes, bool inherit, uint flags, IntPtr environment, string directory, ref StartupInfo startup, out ProcessInformation information);
        [DllImport("kernel32.dll")] private static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);
        [DllImport("kernel32.dll")] private static extern bool GetExitCodeProcess(IntPtr process, out int code);
        [DllImport("kernel32.dll")] private static extern bool CloseHandle(IntPtr handle);

        public static bool TryRun(string message, out int code)
        {
            code = 0;
            IntPtr token = IntPtr.Zero, environment = IntPtr.Zero;
            try
            {
                var session = WTSGetActiveConsoleSessionId();
                // 0xFFFFFFFF: no session is attached to the console.
                if (session == 0xFFFFFFFF || !WTSQueryUserToken(session, out token)) return false;
                if (!CreateEnvironmentBlock(out environment, token, false)) environment = IntPtr.Zero;
                var application = Process.GetCurrentProcess().MainModule.FileName;
                var commandLine = new StringBuilder("\"" + application + "\" --message64 " + Convert.ToBase64String(Encoding.UTF8.GetBytes(message)));
                var startup = new StartupInfo { cb = Marshal.SizeOf(typeof(StartupInfo)), desktop = @"winsta0\default" };
                ProcessInformation started;
                // 0x400: CREATE_UNICODE_ENVIRONMENT.
                if (!CreateProcessAsUser(token, application, commandLine, IntPtr.Zero, IntPtr.Zero, false, 0x400, environment, null, ref startup, out started)) return false;
                try
                {
                    WaitForSingleObject(started.process, 0xFFFFFFFF);
                    return GetExitCodeProcess(started.process, out code);
                }
                finally { CloseHandle(started.thread); CloseHandle(started.process); }
            }
            catch (Exception failure) when (failure is DllNotFoundException || failure is EntryPointNotFoundException || failure is Win32Exception)
            {
                return false;
            }
            finally
            {
                if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
                if (token != IntPtr.Zero) CloseHandle(token);
            }
        }
    }
}
