/*
 * Shows remotely supplied annotations (pulsing circles, polylines and arrows) on a borderless,
 * topmost, click-through window that covers the only screen. Add checks the points, which are
 * given as fractions of the screen, then stores a timestamped mark, shows the window and starts
 * the timer. The timer drops expired marks and repaints. When nothing is left, ClearMarks stops
 * the timer and hides the window. OnPaint scales each mark to the window's pixel size on every
 * frame, so pulses animate from their age alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace Keystone.SessionIndicator
{
    sealed class AnnotationOverlay : Form
    {
        /// <summary>
        /// NOACTIVATE keeps focus in the user's window, TOOLWINDOW keeps the overlay out of
        /// Alt+Tab, and LAYERED together with TRANSPARENT lets mouse input pass through to what
        /// lies underneath.
        /// </summary>
        private const int WS_EX_TRANSPARENT = 0x00000020, WS_EX_TOOLWINDOW = 0x00000080, WS_EX_LAYERED = 0x00080000, WS_EX_NOACTIVATE = 0x08000000;
        private readonly List<Mark> marks = new List<Mark>();
        /// <summary>
        /// A tick every 55 ms, about 18 frames a second, drives both the pulse animation and the
        /// expiry.
        /// </summary>
        private readonly Timer animation = new Timer { Interval = 55 };

        public AnnotationOverlay()
        {
            AutoScaleMode = AutoScaleMode.None;
            DoubleBuffered = true;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            // Magenta is the transparency key, so every unpainted pixel is see-through. Neither
            // pen colour is magenta, so strokes stay visible.
            BackColor = TransparencyKey = Color.Magenta;
            animation.Tick += (_, __) =>
            {
                // The lifetime is intentionally local to the target helper. A
                // lost controller, reconnect or helper crash cannot leave a
                // stale marker on the customer's desktop.
                marks.RemoveAll(mark => Seconds(mark) >= (mark.Kind == "pulse" ? 2.5 : 30));
                // A pulse expires after 2.5 s and any other kind after 30 s. When the last mark
                // goes, the timer stops and the window hides until the next Add.
                if (marks.Count == 0) ClearMarks(); else Invalidate();
            };
        }

        protected override bool ShowWithoutActivation { get { return true; } }

        protected override CreateParams CreateParams
        {
            get
            {
                var parameters = base.CreateParams;
                parameters.ExStyle |= WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW | WS_EX_LAYERED | WS_EX_TRANSPARENT;
                return parameters;
            }
        }

        public void Add(string kind, object value)
        {
            // Remote annotations are a single-monitor feature. Multi-monitor
            // support deliberately disables this overlay, so a stale marker or
            // a buggy controller must not be able to paint over every display.
            if (Screen.AllScreens.Length != 1) return;
            // The value must be a list of [x, y] pairs, with 1 to 96 points. Anything else is
            // dropped silently.
            var rawPoints = value as IList;
            if (rawPoints == null || rawPoints.Count == 0 || rawPoints.Count > 96) return;
            var points = new PointF[rawPoints.Count];
            for (var index = 0; index < points.Length; index++)
            {
                var point = rawPoints[index] as IList;
                // One malformed point rejects the whole annotation, so a mark is never stored
                // half-built.
                if (point == null || point.Count != 2) return;
                try
                {
                    // Numbers and numeric strings are both accepted. The invariant culture makes
                    // "0.5" parse the same on every locale.
                    var x = Convert.ToSingle(point[0], CultureInfo.InvariantCulture);
                    var y = Convert.ToSingle(point[1], CultureInfo.InvariantCulture);
                    // Coordinates must fall within 0 to 1 inclusive, as fractions of the screen.
                    // The range check also rejects infinities.
                    if (float.IsNaN(x) || float.IsNaN(y) || x < 0 || x > 1 || y < 0 || y > 1) return;
                    points[index] = new PointF(x, y);
                }
                catch (FormatException) { return; }
                catch (InvalidCastException) { return; }
            }
            // The bounds are reset on each Add, so a changed screen resolution is picked up.
            Bounds = Screen.AllScreens[0].Bounds;
            // At most 64 marks are kept, and the oldest is dropped first.
            if (marks.Count == 64) marks.RemoveAt(0);
            marks.Add(new Mark(kind, points));
            if (!Visible) Show();
            animation.Start();
            Invalidate();
        }

        public void ClearMarks()
        {
            animation.Stop();
            marks.Clear();
            Hide();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var shadow = new Pen(Color.FromArgb(23, 40, 53), 8) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round })
            using (var color = new Pen(Color.FromArgb(31, 247, 220), 4) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                foreach (var mark in marks)
                {
                    // Scaling by Width - 1 maps 1.0 onto the last pixel. For example, a width of
                    // 1920 and x = 0.5 give 959.5.
                    var points = Array.ConvertAll(mark.Points, p => new PointF(p.X * (Width - 1), p.Y * (Height - 1)));
                    if (mark.Kind == "pulse")
                    {
                        // Only the first point is used. With animation on, the radius grows from
                        // 14 to about 49.75 every 0.65 s, so at 0.3 s it is 14 + 16.5 = 30.5.
                        // Otherwise it stays at 26.
                        var radius = SystemInformation.IsMenuAnimationEnabled ? 14 + (float)(Seconds(mark) % 0.65) * 55 : 26;
                        var rect = new RectangleF(points[0].X - radius, points[0].Y - radius, radius * 2, radius * 2);
                        e.Graphics.DrawEllipse(shadow, rect);
                        e.Graphics.DrawEllipse(color, rect);
                        continue;
                    }
                    // A single-point line or arrow draws nothing, but it still holds a slot until
                    // it expires.
                    if (points.Length < 2) continue;
                    // The wide dark pen goes first and the narrow bright pen over it, giving an
                    // outlined stroke.
                    e.Graphics.DrawLines(shadow, points);
                    e.Graphics.DrawLines(color, points);
                    // The arrowhead sits on the second point and points away from the first. Any
                    // kind other than pulse or arrow is drawn as a plain polyline.
                    if (mark.Kind == "arrow") DrawArrow(e.Graphics, shadow, color, points[0], points[1]);
                }
            }
        }

        private static void DrawArrow(Graphics graphics, Pen outline, Pen color, PointF from, PointF to)
        {
            var angle = Math.Atan2(to.Y - from.Y, to.X - from.X);
            // Each arm reaches 23 px back from the tip, at ±0.55 rad (about 31.5°) from the line's
            // direction.
            var left = new PointF(to.X - 23 * (float)Math.Cos(angle - .55), to.Y - 23 * (float)Math.Sin(angle - .55));
            var right = new PointF(to.X - 23 * (float)Math.Cos(angle + .55), to.Y - 23 * (float)Math.Sin(angle + .55));
            PointF[] head = { left, to, right };
            graphics.DrawLines(outline, head);
            graphics.DrawLines(color, head);
        }

        private sealed class Mark
        {
            public readonly string Kind;
            public readonly PointF[] Points;
            /// <summary>
            /// The creation time is in UTC, so a mark's age is measured against a clock that does
            /// not jump with local time changes.
            /// </summary>
            public readonly DateTime Created = DateTime.UtcNow;

            public Mark(string kind, PointF[] points)
            {
                Kind = kind;
                Points = points;
            }
        }

        private static double Seconds(Mark mark) { return (DateTime.UtcNow - mark.Created).TotalSeconds; }

        protected override void Dispose(bool disposing)
        {
            if (disposing) animation.Dispose();
            base.Dispose(disposing);
        }
    }
}
