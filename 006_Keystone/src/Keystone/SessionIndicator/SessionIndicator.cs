/*
 * Entry point and window for a small pill-shaped, always-on-top indicator that tells the signed-in
 * user a support session is running, with a stop button and, when a pipe is connected, a chat
 * button. Main exits early while the maintenance lock is held. It then picks the message from the
 * options, and when running as SYSTEM in support mode it hands off to UserSessionLaunch. Otherwise
 * it connects the named pipe, but only for a standard user, and runs the form. The form never
 * takes focus, can be dragged and resized from its edges, keeps a shadow window behind itself, and
 * remembers its placement under HKCU.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;
using Cyrorio.Windows;

namespace Keystone.SessionIndicator {
    static class Program {
        [STAThread]
        static int Main(string[] args) {
            // Returns 1 before any window appears while the maintenance lock is held.
            if (DesktopUpdateState.IsPaused) return 1;
            var options = ParseOptions(args);
            string message;
            if (!options.TryGetValue("message", out message)) message = WindowsBranding.SessionTitle;
            string encoded;
            if (options.TryGetValue("message64", out encoded)) {
                // --message64 overrides --message. Invalid Base64 keeps the earlier text.
                try { message = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(encoded)); }
                catch (FormatException) {}
            }
            // Support mode is on only when the value is exactly "1".
            string supportMode; var supportSession = options.TryGetValue("support", out supportMode) && supportMode == "1";
            using (var identity = WindowsIdentity.GetCurrent()) {
                int code;
                // When running as SYSTEM and the hand-off succeeds, its exit code becomes this
                // process's result.
                if (supportSession && identity.IsSystem && UserSessionLaunch.TryRun(message, out code)) return code;
                // From here on, support mode holds only for an account that is neither SYSTEM nor
                // in the Administrators role. Any other account gets the indicator without chat.
                supportSession = supportSession && !identity.IsSystem && !new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
            NamedPipeClientStream support = null;
            string pipeName;
            // A pipe is opened only when --channel is given. It waits up to 4000 ms, and a failure
            // just leaves the indicator without chat.
            if (supportSession && options.TryGetValue("channel", out pipeName)) {
                support = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                try { support.Connect(4000); }
                catch (IOException) { support.Dispose(); support = null; }
                // Connect can also time out if the service has already closed
                // the server end. The indicator remains visible.
                catch (TimeoutException) { support.Dispose(); support = null; }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // A using block accepts null, so the same line works with or without a pipe. The pipe
            // is disposed once the message loop ends.
            using (support) Application.Run(new SessionIndicatorForm(message, support));
            return 0;
        }

        /// <summary>
        /// Turns pairs like "--message Hi --support 1" into {message: Hi, support: 1}. Keys ignore
        /// case, a later duplicate wins, tokens without "--" are skipped, and a trailing "--x" with
        /// no value is ignored. A value that itself starts with "--" is still taken as the value.
        /// </summary>
        private static IReadOnlyDictionary<string, string> ParseOptions(string[] args) {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var index = 0; index < args.Length; index++) {
                var key = args[index];
                if (!key.StartsWith("--", StringComparison.Ordinal) || index + 1 >= args.Length) continue;
                values[key.Substring(2)] = args[++index];
            }
            return values;
        }
    }

    sealed class SessionIndicatorForm : Form {
        private const int HtClient = 0x1, HtCaption = 0x2, HtLeft = 0xA, HtRight = 0xB, HtTop = 0xC, HtTopLeft = 0xD;
        private const int HtTopRight = 0xE, HtBottom = 0xF, HtBottomLeft = 0x10, HtBottomRight = 0x11;
        private const int WmNcHitTest = 0x0084, WmNcLButtonDown = 0x00A1, WmMouseActivate = 0x0021;
        private const int MaNoActivate = 0x3, WsExNoActivate = 0x08000000, WsExToolWindow = 0x00000080;
        private const uint SwpNoActivate = 0x0010, SwpNoMove = 0x0002, SwpNoSize = 0x0001;
        /// <summary>
        /// ResizeBorder is the width in pixels of the edge band that resizes the window. Exit code
        /// 10 marks a stop requested by the user.
        /// </summary>
        private const int HwndTopmost = -1, ResizeBorder = 9, StopRequestedExitCode = 10;
        private const string PlacementKey = @"Software\Keystone CYRORIO\SessionIndicator";
        private readonly string message;
        private readonly bool collaboration;
        private readonly Label sessionLabel, detailLabel;
        private readonly StopSharingButton stopButton;
        private readonly Button chatButton;
        private readonly Timer topmostTimer;
        private SessionIndicatorShadowForm shadowWindow;
        private SessionSupport support;

        [DllImport("user32.dll")] private static extern bool ReleaseCapture();
        [DllImport("user32.dll")] private static extern IntPtr SendMessage(IntPtr window, int message, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")] private static extern bool SetWindowPos(IntPtr window, IntPtr insertAfter, int x, int y, int width, int height, uint flags);

        public SessionIndicatorForm(string message, System.IO.Stream channel = null) {
            this.message = NormalizeMessage(message);
            // A non-null channel turns on collaboration, which shows the chat button and narrows
            // the text area.
            collaboration = channel != null; AutoScaleMode = AutoScaleMode.Dpi; BackColor = Color.White; ClientSize = new Size(372, 52);
            DoubleBuffered = true; FormBorderStyle = FormBorderStyle.None; MaximizeBox = false; MaximumSize = new Size(510, 76);
            MinimizeBox = false; MinimumSize = new Size(348, 50); ShowIcon = false; ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual; Text = WindowsBranding.SessionTitle; TopMost = true;
            sessionLabel = CreateLabel(WindowsBranding.SessionTitle, new Font("Segoe UI Variable Text", 9F, FontStyle.Bold, GraphicsUnit.Point), Color.FromArgb(23, 31, 42));
            sessionLabel.AutoEllipsis = true;
            detailLabel = CreateLabel(this.message, new Font("Segoe UI Variable Text", 8F, FontStyle.Regular, GraphicsUnit.Point), Color.FromArgb(91, 101, 116)); detailLabel.AutoEllipsis = true;
            stopButton = new StopSharingButton();
            // Ends the whole process at once, with a code that differs from Main's 0 and 1.
            stopButton.Click += (_, __) => Environment.Exit(StopRequestedExitCode);
            chatButton = new Button { Text = "Chat", FlatStyle = FlatStyle.Flat, Visible = collaboration, Cursor = Cursors.Hand, AccessibleName = "Open Lanlevan support chat" };
            // The support object stays null until Load, and for good without a channel, so the
            // null-conditional call makes the click harmless.
            chatButton.FlatAppearance.BorderColor = Color.FromArgb(221, 226, 232); chatButton.Click += (_, __) => support?.ShowChat();
            Controls.Add(sessionLabel); Controls.Add(detailLabel); Controls.Add(stopButton); Controls.Add(chatButton);
            // Dragging works from the background and both labels, but not from the buttons.
            AttachDragHandler(this); AttachDragHandler(sessionLabel); AttachDragHandler(detailLabel);
            topmostTimer = new Timer { Interval = 1500 }; topmostTimer.Tick += (_, __) => ReassertTopmost();
            // Placement is restored first, so the region and the shadow use the final bounds. The
            // shadow is created before UpdateShadow needs it, and SessionSupport starts last, once
            // the window exists.
            Load += (_, __) => { RestorePlacement(); UpdatePillRegion(); shadowWindow = new SessionIndicatorShadowForm(); UpdateShadow(); ReassertTopmost(); topmostTimer.Start(); if (channel != null) support = new SessionSupport(this, channel); };
            // Placement is saved before support and the shadow window are torn down.
            FormClosing += (_, __) => { SavePlacement(); if (support != null) support.Dispose(); if (shadowWindow != null) { shadowWindow.Close(); shadowWindow.Dispose(); shadowWindow = null; } };
            LocationChanged += (_, __) => UpdateShadow();
            Resize += (_, __) => { LayoutControls(); UpdatePillRegion(); UpdateShadow(); Invalidate(); };
            LayoutControls();
        }

        protected override bool ShowWithoutActivation { get { return true; } }

        protected override CreateParams CreateParams {
            get { var parameters = base.CreateParams; parameters.ExStyle |= WsExNoActivate | WsExToolWindow; return parameters; }
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // A 24x24 icon, 13 px from the left and centred vertically.
            var iconBounds = new Rectangle(13, (ClientSize.Height - 24) / 2, 24, 24);
            e.Graphics.DrawIcon(WindowsBranding.Icon, iconBounds);
            using (var border = new Pen(Color.FromArgb(221, 226, 232), 1F))
            using (var path = CreateRoundedPath(new RectangleF(.5F, .5F, ClientSize.Width - 1, ClientSize.Height - 1), ClientSize.Height / 2F))
                e.Graphics.DrawPath(border, path);
        }

        protected override void WndProc(ref Message m) {
            // Clicks are answered with MA_NOACTIVATE, so pressing the buttons never takes focus
            // from the user's window.
            if (m.Msg == WmMouseActivate) { m.Result = new IntPtr(MaNoActivate); return; }
            if (m.Msg == WmNcHitTest) {
                // The default hit test runs first, and only results that land in the client area
                // are remapped to edges.
                base.WndProc(ref m);
                if (m.Result == new IntPtr(HtClient)) {
                    // lParam packs screen coordinates as signed 16-bit values. The short casts
                    // keep negative positions on monitors left of or above the primary one.
                    var point = PointToClient(new Point((short)((long)m.LParam & 0xFFFF), (short)(((long)m.LParam >> 16) & 0xFFFF)));
                    var left = point.X <= ResizeBorder; var right = point.X >= ClientSize.Width - ResizeBorder;
                    var top = point.Y <= ResizeBorder; var bottom = point.Y >= ClientSize.Height - ResizeBorder;
                    // Corners win over edges. With a height of 52 and a 9 px border, point (3, 45)
                    // is both left and bottom, so it gives bottom-left, while (3, 20) gives left.
                    if (left && top) m.Result = new IntPtr(HtTopLeft);
                    else if (right && top) m.Result = new IntPtr(HtTopRight);
                    else if (left && bottom) m.Result = new IntPtr(HtBottomLeft);
                    else if (right && bottom) m.Result = new IntPtr(HtBottomRight);
                    else if (left) m.Result = new IntPtr(HtLeft);
                    else if (right) m.Result = new IntPtr(HtRight);
                    else if (top) m.Result = new IntPtr(HtTop);
                    else if (bottom) m.Result = new IntPtr(HtBottom);
                }
                return;
            }
            base.WndProc(ref m);
        }

        private static Label CreateLabel(string text, Font font, Color color) {
            return new Label { AutoSize = false, BackColor = Color.Transparent, Font = font, ForeColor = color, Text = text, TextAlign = ContentAlignment.MiddleLeft };
        }

        private static string NormalizeMessage(string value) {
            // Empty or blank input gets a default sentence. A leading product word is swapped for
            // the branded one, keeping the rest of the text.
            string message = string.IsNullOrWhiteSpace(value) ? "An authorised administrator is connected" : value.Trim();
            if (message == "Keystone" || message.StartsWith("Keystone ", StringComparison.Ordinal)) message = "Lanlevan" + message.Substring("Keystone".Length);
            // Longer text is cut to 177 characters plus "...", exactly 180.
            return message.Length <= 180 ? message : message.Substring(0, 177) + "...";
        }

        private void AttachDragHandler(Control control) {
            control.MouseDown += (_, eventArgs) => {
                if (eventArgs.Button != MouseButtons.Left) return;
                // Releasing the capture and sending a caption click hands the drag to Windows' own
                // move loop.
                ReleaseCapture();
                SendMessage(Handle, WmNcLButtonDown, new IntPtr(HtCaption), IntPtr.Zero);
            };
        }

        private void LayoutControls() {
            var height = ClientSize.Height;
            var stopWidth = 59; var gap = 7;
            // The right margin is the value of HtTop, 12. At width 372, stop sits at 372 - 59 - 12
            // = 301, chat at 301 - 57 = 244, and the text is 244 - 46 - 7 = 191 wide with chat, or
            // 248 without.
            var stopLeft = ClientSize.Width - stopWidth - HtTop;
            var chatLeft = stopLeft - 50 - gap;
            var textLeft = 46;
            var textRight = collaboration ? chatLeft : stopLeft;
            var textWidth = textRight - textLeft - gap;
            var labelHeight = sessionLabel.Font.Height + 2; var detailHeight = detailLabel.Font.Height + 2;
            // Both label lines are centred together vertically.
            var textTop = (height - (labelHeight + detailHeight)) / 2;
            sessionLabel.SetBounds(textLeft, textTop, textWidth, labelHeight);
            detailLabel.SetBounds(textLeft, textTop + labelHeight, textWidth, detailHeight);
            stopButton.SetBounds(stopLeft, (height - 27) / 2, stopWidth, 27);
            chatButton.SetBounds(chatLeft, (height - 27) / 2, 50, 27);
        }

        private void UpdatePillRegion() {
            // The old region is disposed before it is replaced, so resizes do not leak GDI
            // handles.
            if (Region != null) Region.Dispose();
            Region = new Region(CreateRoundedPath(new RectangleF(0, 0, ClientSize.Width, ClientSize.Height), ClientSize.Height / 2F));
        }

        private static GraphicsPath CreateRoundedPath(RectangleF bounds, float radius) {
            // The diameter is capped to fit the rectangle. At height 52 the radius is 26, so the
            // ends are full semicircles.
            var diameter = Math.Min(radius * 2, Math.Min(bounds.Width, bounds.Height));
            var path = new GraphicsPath();
            var arc = new RectangleF(bounds.X, bounds.Y, diameter, diameter);
            path.AddArc(arc, 180, 90);
            arc.X = bounds.Right - diameter; path.AddArc(arc, 270, 90);
            arc.Y = bounds.Bottom - diameter; path.AddArc(arc, 0, 90);
            arc.X = bounds.X; path.AddArc(arc, 90, 90);
            path.CloseFigure();
            return path;
        }

        private void RestorePlacement() {
            // Falls back to a 1920x1080 area when there is no primary screen.
            var area = Screen.PrimaryScreen != null ? Screen.PrimaryScreen.WorkingArea : new Rectangle(0, 0, 1920, 1080);
            // The default is centred horizontally, 54 px below the top of the working area.
            var bounds = new Rectangle(area.Left + (area.Width - Width) / 2, area.Top + 54, Width, Height);
            try {
                using (var key = Registry.CurrentUser.OpenSubKey(PlacementKey)) {
                    // Each missing value falls back to the default. If any read or conversion
                    // throws, the defaults are kept because the assignment never runs.
                    if (key != null) bounds = new Rectangle(Convert.ToInt32(key.GetValue("Left", bounds.Left)), Convert.ToInt32(key.GetValue("Top", bounds.Top)), Convert.ToInt32(key.GetValue("Width", bounds.Width)), Convert.ToInt32(key.GetValue("Height", bounds.Height)));
                }
            } catch { }
            // An oversized saved size is replaced by the current size, then raised to the minimum.
            // For example, a saved width of 600 exceeds 510, so 372 is used.
            bounds.Width = Math.Max(MinimumSize.Width, bounds.Width > MaximumSize.Width ? Width : bounds.Width);
            bounds.Height = Math.Max(MinimumSize.Height, bounds.Height > MaximumSize.Height ? Height : bounds.Height);
            // A saved position needs at least 96x32 visible on some screen. Otherwise the window
            // is re-centred at the top.
            if (!IsVisibleOnAnyScreen(bounds)) bounds.Location = new Point(area.Left + (area.Width - bounds.Width) / 2, area.Top + 54);
            bounds = ClampForVisibleShadow(bounds);
            Bounds = bounds;
        }

        private void SavePlacement() {
            try {
                using (var key = Registry.CurrentUser.CreateSubKey(PlacementKey)) {
                    // Values are stored as DWORDs, which RestorePlacement converts back with
                    // Convert.ToInt32.
                    key.SetValue("Left", Bounds.Left, RegistryValueKind.DWord);
                    key.SetValue("Top", Bounds.Top, RegistryValueKind.DWord);
                    key.SetValue("Width", Bounds.Width, RegistryValueKind.DWord);
                    key.SetValue("Height", Bounds.Height, RegistryValueKind.DWord);
                }
            } catch { }
        }

        private static bool IsVisibleOnAnyScreen(Rectangle bounds) {
            foreach (var screen in Screen.AllScreens) {
                var visible = Rectangle.Intersect(bounds, screen.WorkingArea);
                if (visible.Width >= 96 && visible.Height >= 32) return true;
            }
            return false;
        }

        private static Rectangle ClampForVisibleShadow(Rectangle bounds) {
            var area = Screen.FromRectangle(bounds).WorkingArea;
            // Leaves room for the shadow: 46 px at the sides, 38 at the top and 54 at the bottom.
            // On a working area too small for those margins, the window snaps to its top-left
            // corner.
            var minX = area.Left + 46; var maxX = area.Right - 46 - bounds.Width;
            var minY = area.Top + 38; var maxY = area.Bottom - 54 - bounds.Height;
            bounds.X = maxX >= minX ? Math.Max(minX, Math.Min(maxX, bounds.X)) : area.Left;
            bounds.Y = maxY >= minY ? Math.Max(minY, Math.Min(maxY, bounds.Y)) : area.Top;
            return bounds;
        }

        private void ReassertTopmost() {
            if (!IsHandleCreated || IsDisposed) return;
            // Runs every 1.5 s, so a window that another program pushes above this one is covered
            // again, without moving, resizing or activating.
            SetWindowPos(Handle, new IntPtr(HwndTopmost), 0, 0, 0, 0, SwpNoSize | SwpNoMove | SwpNoActivate);
            if (shadowWindow != null) shadowWindow.PlaceDirectlyBehind(Handle);
        }

        private void UpdateShadow() {
            // Skipped before Load creates the shadow, after it is disposed, and while hidden,
            // since LocationChanged also fires during RestorePlacement.
            if (shadowWindow == null || shadowWindow.IsDisposed || !Visible) return;
            shadowWindow.RenderShadow(Bounds);
            shadowWindow.PlaceDirectlyBehind(Handle);
        }
    }
}
