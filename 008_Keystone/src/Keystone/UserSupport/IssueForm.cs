/*
 * A WinForms dialog collects a problem description and at most one piece of evidence, then passes
 * them to IssueSubmission.SendAsync. The evidence is either a marked-up screenshot of the form's
 * display or a screen recording saved as a temp MP4. BeginWork and EndWork toggle the working
 * flag. RefreshControls uses that flag to gate every input, and CheckClose uses it to refuse
 * ordinary closes during a capture or send. Each new capture first calls ClearEvidence, which
 * disposes the old image and deletes any temp recording. RecordingPanel is the topmost stop
 * control shown while recording. MarkupView keeps strokes in image-relative coordinates, so they
 * follow resizing and are burned into the PNG at full resolution.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Cyrorio.Contracts;
using Cyrorio.Windows;

namespace Keystone.UserSupport
{
    internal sealed class IssueForm : Form
    {
        private readonly TextBox description = new TextBox
        {
            AccessibleName = "Briefly describe the problem",
            Dock = DockStyle.Fill,
            Multiline = true,
            MaxLength = UserIssueProtocol.DescriptionLimit,
            ScrollBars = ScrollBars.Vertical,
            Height = 65
        };
        private readonly MarkupView preview = new MarkupView { Dock = DockStyle.Fill, BackColor = Color.FromArgb(232, 235, 238) };
        private readonly Button screenshot = ControlButton("Take screenshot");
        private readonly Button record = ControlButton("Record screen");
        private readonly Button undo = ControlButton("Undo");
        private readonly Button play = ControlButton("Preview recording");
        private readonly Button remove = ControlButton("Remove attachment");
        private readonly Button submit = ControlButton("Submit to support");
        private readonly Label status = new Label { AutoSize = true, Margin = new Padding(0, 7, 0, 5) };
        private readonly Label hint = new Label { AutoSize = true, Margin = new Padding(0, 8, 0, 3) };
        /// <summary>
        /// Assigned once per form and never changed, so every retry after a failed send carries the
        /// same id.
        /// </summary>
        private Guid issueId = Guid.NewGuid();
        /// <summary>
        /// Full path of the temp MP4 while a recording is the evidence, otherwise null. When it is
        /// non-null, submit sends the file instead of the preview image.
        /// </summary>
        private string recording;
        /// <summary>
        /// True from BeginWork until EndWork. It disables input, and CheckClose cancels
        /// non-shutdown closes while it is set.
        /// </summary>
        private bool working;
        /// <summary>
        /// Set only after a successful send, so the Close that follows skips the discard prompt.
        /// </summary>
        private bool complete;
        /// <summary>
        /// Non-null only while RecordAsync runs. OnSessionSwitch and a shutdown close use it to
        /// abandon the recording.
        /// </summary>
        private CancellationTokenSource cancelCapture;

        internal IssueForm()
        {
            Text = "Report a problem — " + WindowsBranding.ProductName;
            Icon = WindowsBranding.Icon;
            Font = new Font("Segoe UI", 10F);
            AutoScaleMode = AutoScaleMode.Dpi;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(680, 560);
            MinimumSize = new Size(610, 450);

            // Rows from top to bottom: caption, description at a fixed 78 px, capture buttons,
            // hint, preview taking the leftover height, edit buttons, then the submit row.
            TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(16), ColumnCount = 1, RowCount = 7 };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 78F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            layout.Controls.Add(new Label { Text = "Briefly describe the problem", AutoSize = true }, 0, 0);
            layout.Controls.Add(description, 0, 1);
            FlowLayoutPanel evidenceButtons = Row();
            evidenceButtons.Controls.AddRange(new Control[] { screenshot, record, remove });
            layout.Controls.Add(evidenceButtons, 0, 2);
            layout.Controls.Add(hint, 0, 3);
            layout.Controls.Add(preview, 0, 4);
            FlowLayoutPanel editButtons = Row();
            editButtons.Controls.AddRange(new Control[] { undo, play });
            layout.Controls.Add(editButtons, 0, 5);
            FlowLayoutPanel lowerActions = Row();
            // Right-to-left flow puts submit, added first, at the right edge, with the status
            // label to its left.
            lowerActions.FlowDirection = FlowDirection.RightToLeft;
            lowerActions.Controls.Add(submit);
            lowerActions.Controls.Add(status);
            layout.Controls.Add(lowerActions, 0, 6);
            Controls.Add(layout);

            // WinForms resumes these awaits on the UI thread, so the capture and submit methods
            // touch controls directly after each await.
            screenshot.Click += async delegate { await TakeScreenshotAsync(); };
            record.Click += async delegate { await RecordAsync(); };
            undo.Click += delegate { preview.Undo(); };
            play.Click += delegate { PlayRecording(); };
            remove.Click += delegate { ClearEvidence(); RefreshControls(); };
            submit.Click += async delegate { await SubmitAsync(); };
            description.TextChanged += delegate { RefreshControls(); };
            preview.MarksChanged += delegate { RefreshControls(); };
            FormClosing += CheckClose;
            // Runs on every close, sent or discarded, so the preview bitmap is disposed and any
            // temp recording deleted.
            FormClosed += delegate { ClearEvidence(); };
            RefreshControls();
        }

        private async Task TakeScreenshotAsync()
        {
            // Bounds are read before Hide, while the form still identifies the display to capture.
            Rectangle display = Screen.FromControl(this).Bounds;
            BeginWork("Capturing screenshot…");
            // Hiding keeps the dialog out of the image. The 275 ms wait lets the hide take effect
            // first.
            Hide();
            try
            {
                await Task.Delay(275);
                using (Bitmap captured = ScreenCapture.Screenshot(display))
                {
                    // The clone survives the using block. From here on the preview owns it and
                    // disposes it on the next Replace.
                    Bitmap replacement = (Bitmap)captured.Clone();
                    // Clearing first deletes any earlier recording, so a screenshot replaces
                    // whatever evidence came before.
                    ClearEvidence();
                    preview.Replace(replacement);
                    EndWork("Screenshot ready to review.");
                }
            }
            catch (Exception failure) when (failure is ExternalException || failure is InvalidOperationException)
            {
                EndWork(failure is InvalidOperationException ? failure.Message : "Lanlevan CYRORIO couldn’t capture this screen.");
            }
            finally
            {
                // Runs on failure too, so the dialog always comes back.
                Show();
                Activate();
            }
        }

        private async Task RecordAsync()
        {
            Screen screen = Screen.FromControl(this);
            // An N-format GUID (32 hex digits) gives each attempt its own temp file.
            string path = Path.Combine(Path.GetTempPath(), "Lanlevan-report-" + Guid.NewGuid().ToString("N") + ".mp4");
            // stop ends the recording and keeps the file. discard abandons it, and only session
            // changes or shutdown cancel it.
            using (CancellationTokenSource stop = new CancellationTokenSource())
            using (CancellationTokenSource discard = new CancellationTokenSource())
            using (RecordingPanel indicator = new RecordingPanel(screen.WorkingArea, stop))
            {
                cancelCapture = discard;
                SystemEvents.SessionSwitch += OnSessionSwitch;
                BeginWork("Recording…");
                Hide();
                try
                {
                    indicator.Show();
                    // Recording runs on the thread pool, so the UI thread keeps serving the
                    // panel's stop button and timer.
                    await Task.Run(() => ScreenCapture.Record(screen.Bounds, path, stop.Token, discard.Token));
                    // A discard that arrives after Record returns still throws here, so the catch
                    // deletes the file.
                    discard.Token.ThrowIfCancellationRequested();
                    FileInfo info = new FileInfo(path);
                    // For example, a 20 MB clip exceeds the 16 MiB limit. It is rejected and its
                    // file deleted.
                    if (!UserIssueProtocol.IsValidEvidence(IssueEvidence.Recording, info.Length))
                    {
                        throw new InvalidOperationException("The recording is too large. Try a shorter clip.");
                    }
                    // Clearing before the assignment deletes only the previous recording. The
                    // other order would delete the new file.
                    ClearEvidence();
                    recording = path;
                    EndWork("Recording ready to review.");
                }
                catch (Exception failure) when (failure is IOException || failure is UnauthorizedAccessException
                    || failure is OperationCanceledException
                    || failure is ExternalException || failure is InvalidOperationException || failure is DllNotFoundException || failure is EntryPointNotFoundException)
                {
                    // Every handled failure deletes the partial file. OperationCanceledException
                    // means a discard, and InvalidOperationException shows its own message.
                    TryDelete(path);
                    EndWork(failure is OperationCanceledException ? "Recording was discarded when the Windows session changed." : failure is InvalidOperationException ? failure.Message : "Lanlevan CYRORIO couldn’t record this screen.");
                }
                finally
                {
                    // SystemEvents is static, so the handler is removed on every exit path.
                    // Nulling cancelCapture makes later session events do nothing.
                    SystemEvents.SessionSwitch -= OnSessionSwitch;
                    cancelCapture = null;
                    // Because indicator is typed as RecordingPanel, this calls its own Close,
                    // which sets closing so the panel's close guard lets it shut.
                    indicator.Close();
                    Show();
                    Activate();
                }
            }
        }

        /// <summary>
        /// The event can arrive off the UI thread, so the cancel is marshalled through BeginInvoke.
        /// Only disconnect, logoff and lock discard a recording, while unlock or reconnect do
        /// nothing.
        /// </summary>
        private void OnSessionSwitch(object sender, SessionSwitchEventArgs args)
        {
            switch (args.Reason)
            {
                case SessionSwitchReason.ConsoleDisconnect:
                case SessionSwitchReason.RemoteDisconnect:
                case SessionSwitchReason.SessionLogoff:
                case SessionSwitchReason.SessionLock:
                    BeginInvoke(new Action(delegate { cancelCapture?.Cancel(); }));
                    break;
            }
        }

        private void PlayRecording()
        {
            if (recording == null) return;
            try
            {
                // Opens the MP4 with whatever app the shell associates with it. A null process
                // result is allowed, and any handle returned is disposed straight away.
                ProcessStartInfo startInfo = new ProcessStartInfo(recording);
                startInfo.UseShellExecute = true;
                Process.Start(startInfo)?.Dispose();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                status.Text = "Windows couldn’t open the recording preview.";
            }
        }

        private async Task SubmitAsync()
        {
            string text = description.Text.Trim();
            // Whitespace-only text sends nothing. The submit button is already disabled in that
            // case.
            if (text.Length == 0) return;
            BeginWork("Submitting issue…");
            try
            {
                // A recording wins over a screenshot. The capture paths clear each other, so both
                // cannot be present at once.
                IssueEvidence kind = recording != null ? IssueEvidence.Recording : preview.HasImage ? IssueEvidence.Screenshot : IssueEvidence.None;
                // With no recording and no image, RenderPng returns null. The null stream gives
                // length 0, which passes the check as None.
                using (Stream evidence = recording == null ? preview.RenderPng() : File.OpenRead(recording))
                {
                    if (!UserIssueProtocol.IsValidEvidence(kind, evidence?.Length ?? 0))
                    {
                        EndWork("This screenshot is too large. Try a smaller display.");
                        return;
                    }
                    // On a false result the draft and issueId stay, so a retry resends under the
                    // same id.
                    if (!await IssueSubmission.SendAsync(issueId, text, kind, evidence))
                    {
                        EndWork("Couldn’t submit. Your draft is still here.");
                        return;
                    }
                }
            }
            catch (Exception failure) when (failure is IOException || failure is UnauthorizedAccessException
                || failure is OperationCanceledException || failure is ObjectDisposedException
                || failure is TimeoutException || failure is ExternalException)
            {
                EndWork("Couldn’t submit. Your draft is still here.");
                return;
            }

            // Set before Close so CheckClose does not prompt. The evidence stream is already
            // disposed, so ClearEvidence in FormClosed can delete the recording file.
            complete = true;
            EndWork("Issue sent to support.");
            Close();
            MessageBox.Show("Your issue was sent to support.", WindowsBranding.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void BeginWork(string message)
        {
            working = true;
            status.Text = message;
            RefreshControls();
        }

        private void EndWork(string message)
        {
            working = false;
            status.Text = message;
            RefreshControls();
        }

        /// <summary>
        /// Visibility follows what evidence exists, and enabling follows working. Submit also needs
        /// non-blank text.
        /// </summary>
        private void RefreshControls()
        {
            description.Enabled = !working;
            screenshot.Enabled = !working;
            record.Enabled = !working;
            preview.Enabled = !working;
            undo.Visible = preview.HasImage;
            undo.Enabled = !working && preview.HasMarks;
            play.Visible = recording != null;
            play.Enabled = !working;
            remove.Visible = preview.HasImage || recording != null;
            remove.Enabled = !working;
            submit.Enabled = !working && description.Text.Trim().Length > 0;
            hint.Text = preview.HasImage ? "Draw on the screenshot to mark what support should look at."
                : recording != null ? "Review your recording before submitting."
                : "Optional attachment from this display · screenshot or up to 30 seconds of silent video";
        }

        /// <summary>
        /// Replace raises MarksChanged, which calls RefreshControls while recording is still set.
        /// Callers refresh again afterwards.
        /// </summary>
        private void ClearEvidence()
        {
            preview.Replace(null);
            TryDelete(recording);
            recording = null;
        }

        /// <summary>
        /// Null is ignored, and a locked or inaccessible file is left in place without an error.
        /// </summary>
        private static void TryDelete(string path)
        {
            if (path == null) return;
            try { File.Delete(path); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// A Windows shutdown abandons any recording and closes without asking. Otherwise a busy
        /// form refuses to close, and a draft needs a Yes with No as the default. TextLength counts
        /// whitespace, so even a blank-looking description triggers the prompt.
        /// </summary>
        private void CheckClose(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.WindowsShutDown)
            {
                cancelCapture?.Cancel();
                return;
            }
            if (working)
            {
                e.Cancel = true;
                return;
            }
            if (!complete && (description.TextLength > 0 || preview.HasImage || recording != null))
            {
                e.Cancel = MessageBox.Show(this, "Discard this draft issue?", WindowsBranding.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes;
            }
        }

        private static Button ControlButton(string text)
        {
            return new Button { Text = text, AutoSize = true, Height = 30 };
        }

        private static FlowLayoutPanel Row()
        {
            // Disabling wrapping keeps each button row on a single line.
            return new FlowLayoutPanel { AutoSize = true, WrapContents = false, Dock = DockStyle.Fill };
        }
    }

    /// <summary>
    /// A small topmost window at the top-left of the recording screen's work area shows elapsed
    /// time and a stop button. Its FormClosing handler turns the user's close into a stop and keeps
    /// the window open until RecordAsync closes it.
    /// </summary>
    internal sealed class RecordingPanel : Form
    {
        /// <summary>
        /// Ticks every 250 ms. The label shows the stopwatch's minutes and seconds, so 75 s reads
        /// 01:15.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 250 };
        private readonly Stopwatch clock = new Stopwatch();
        private readonly Label time = new Label { AutoSize = true, Margin = new Padding(5, 7, 8, 0) };
        private bool closing;

        internal RecordingPanel(Rectangle workArea, CancellationTokenSource stop)
        {
            Text = "Lanlevan screen recording";
            Icon = WindowsBranding.Icon;
            Font = new Font("Segoe UI", 10F);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = true;
            TopMost = true;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(workArea.Left + 12, workArea.Top + 12);

            FlowLayoutPanel layout = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(6), WrapContents = false };
            Button stopButton = new Button { Text = "Stop recording", AutoSize = true };
            // Cancels the stop token and disables the button. The timer is halted and the time
            // replaced with a saving message.
            stopButton.Click += delegate { stop.Cancel(); stopButton.Enabled = false; time.Text = "Saving recording…"; timer.Stop(); };
            layout.Controls.Add(time);
            layout.Controls.Add(stopButton);
            Controls.Add(layout);

            time.Text = "● Recording  00:00";
            time.ForeColor = Color.Firebrick;
            timer.Tick += delegate { time.Text = "● Recording  " + clock.Elapsed.ToString(@"mm\:ss"); };
            // Timing starts when the window first appears, not when it is built.
            Shown += delegate { clock.Start(); timer.Start(); };
            FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                if (!closing && e.CloseReason == CloseReason.UserClosing)
                {
                    stopButton.PerformClick();
                    e.Cancel = true;
                }
            };
        }

        /// <summary>
        /// This hides Form.Close, so only calls through a RecordingPanel reference set closing and
        /// get past the FormClosing guard.
        /// </summary>
        public new void Close()
        {
            closing = true;
            base.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>Screenshot preview surface that records freehand markup strokes.</summary>
    internal sealed class MarkupView : Control
    {
        /// <summary>
        /// Each stroke is a list of points as fractions from 0 to 1 of the image. That lets the
        /// same strokes map onto the scaled on-screen image and the full-size bitmap.
        /// </summary>
        private readonly System.Collections.Generic.List<System.Collections.Generic.List<PointF>> strokes =
            new System.Collections.Generic.List<System.Collections.Generic.List<PointF>>();
        private Bitmap image;
        private bool drawing;

        internal bool HasImage { get { return image != null; } }
        internal bool HasMarks { get { return strokes.Count > 0; } }
        internal event EventHandler MarksChanged;

        internal MarkupView()
        {
            DoubleBuffered = true;
            AccessibleName = "Screenshot preview and markup";
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Takes ownership of the new bitmap, disposes the old one and drops every stroke.
        /// MarksChanged is raised even with no marks, so listeners refresh whatever depends on
        /// HasImage.
        /// </summary>
        internal void Replace(Bitmap replacement)
        {
            image?.Dispose();
            image = replacement;
            drawing = false;
            strokes.Clear();
            Cursor = replacement == null ? Cursors.Default : Cursors.Cross;
            Invalidate();
            MarksChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void Undo()
        {
            if (!HasMarks) return;
            strokes.RemoveAt(strokes.Count - 1);
            Invalidate();
            MarksChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The strokes are painted onto a clone at full size, and the caller owns the returned
        /// stream, rewound to position 0. Returns null with no image. If saving fails, the stream
        /// is disposed before the exception is rethrown.
        /// </summary>
        internal MemoryStream RenderPng()
        {
            if (image == null) return null;
            using (Bitmap output = (Bitmap)image.Clone())
            {
                using (Graphics graphics = Graphics.FromImage(output)) PaintStrokes(graphics, new Rectangle(Point.Empty, output.Size));
                MemoryStream stream = new MemoryStream();
                try { output.Save(stream, System.Drawing.Imaging.ImageFormat.Png); stream.Position = 0; return stream; }
                catch { stream.Dispose(); throw; }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Nothing is drawn without an image or while the client area has zero size.
            if (image == null || ClientSize.Width == 0 || ClientSize.Height == 0) return;
            Rectangle bounds = ImageBounds();
            e.Graphics.DrawImage(image, bounds);
            PaintStrokes(e.Graphics, bounds);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Only a left press inside the displayed image starts a stroke. Capture keeps move
            // events coming when the pointer leaves the control.
            if (image == null || e.Button != MouseButtons.Left || !ImageBounds().Contains(e.Location)) return;
            strokes.Add(new System.Collections.Generic.List<PointF> { Normalize(e.Location) });
            drawing = true;
            Capture = true;
            Invalidate();
            // Raised when a stroke starts, so Undo becomes enabled. Points added by later moves do
            // not raise it.
            MarksChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!drawing) return;
            // Points outside the image are clamped to its edge by Normalize.
            strokes[strokes.Count - 1].Add(Normalize(e.Location));
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            drawing = false;
            Capture = false;
        }

        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            base.OnMouseCaptureChanged(e);
            // Losing mouse capture ends the current stroke even without a mouse-up.
            if (!Capture) drawing = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) image?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fits the image inside the control and centres it, keeping the aspect ratio. A 1920x1080
        /// image in a 600x400 control uses scale 0.3125, giving 600x337 at offset (0, 31). Callers
        /// must ensure the image is not null.
        /// </summary>
        private Rectangle ImageBounds()
        {
            double scale = Math.Min((double)Width / image.Width, (double)Height / image.Height);
            Size size = new Size(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
            return new Rectangle(new Point((Width - size.Width) / 2, (Height - size.Height) / 2), size);
        }

        /// <summary>
        /// For bounds 600 wide starting at x=0, a pointer at x=315 maps to 0.525. Positions past
        /// either edge clamp to 0 or 1.
        /// </summary>
        private PointF Normalize(Point point)
        {
            Rectangle bounds = ImageBounds();
            return new PointF(Math.Max(0, Math.Min(1, (float)(point.X - bounds.Left) / bounds.Width)),
                Math.Max(0, Math.Min(1, (float)(point.Y - bounds.Top) / bounds.Height)));
        }

        /// <summary>
        /// Pen width is the target width over 160, with a floor of 2. That is 3.75 px on a 600 px
        /// preview and 12 px on a 1920 px bitmap, so marks look alike on screen and in the PNG.
        /// Clipping keeps strokes off the letterbox bands.
        /// </summary>
        private void PaintStrokes(Graphics graphics, Rectangle target)
        {
            GraphicsState state = graphics.Save();
            graphics.SetClip(target, CombineMode.Intersect);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            float thickness = Math.Max(2F, target.Width / 160F);
            using (Pen pen = new Pen(Color.FromArgb(255, 59, 60), thickness)
            {
                StartCap = LineCap.Round,
                EndCap = LineCap.Round,
                LineJoin = LineJoin.Round
            })
            using (SolidBrush brush = new SolidBrush(pen.Color))
            {
                foreach (System.Collections.Generic.List<PointF> stroke in strokes)
                {
                    System.Collections.Generic.List<PointF> points = stroke.ConvertAll(point =>
                        new PointF(target.Left + point.X * target.Width, target.Top + point.Y * target.Height));
                    if (points.Count > 1) graphics.DrawLines(pen, points.ToArray());
                    else graphics.FillEllipse(brush, points[0].X - thickness / 2, points[0].Y - thickness / 2, thickness, thickness);
                }
                // Restoring the saved state keeps the clip and smoothing out of the caller's
                // Graphics.
                graphics.Restore(state);
            }
        }
    }
}
