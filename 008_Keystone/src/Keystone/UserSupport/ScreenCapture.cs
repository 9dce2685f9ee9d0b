using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using Cyrorio.Contracts;

namespace Keystone.UserSupport
{
    /// <summary>Screen capture for report evidence: one screenshot, or frames into Mp4Writer.</summary>
    internal static class ScreenCapture
    {
        private const int FramesPerSecond = 15;

        internal static Bitmap Screenshot(Rectangle bounds)
        {
            Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppRgb);
            try
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                return bitmap;
            }
            catch
            {
                bitmap.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Records until stop or RecordingSeconds; discard throws OperationCanceledException and
        /// leaves the file unfinished.
        /// </summary>
        internal static void Record(Rectangle bounds, string mp4Path, CancellationToken stop, CancellationToken discard)
        {
            // The H.264 encoder takes even frame sizes only.
            Rectangle area = new Rectangle(bounds.Location, new Size(bounds.Width & ~1, bounds.Height & ~1));
            WaitHandle[] wake = { stop.WaitHandle, discard.WaitHandle };
            using (Mp4Writer writer = new Mp4Writer(mp4Path, area.Width, area.Height, FramesPerSecond))
            {
                Stopwatch clock = Stopwatch.StartNew();
                // Each frame is stamped with the slot of the time it is taken (later than the one
                // before), so a capture slower than FramesPerSecond skips slots, the clip plays at
                // the speed it was taken, and recording stops once RecordingSeconds have passed.
                for (int frame = 0; frame < FramesPerSecond * UserIssueProtocol.RecordingSeconds && !stop.IsCancellationRequested;
                    frame = Math.Max(frame + 1, (int)(clock.Elapsed.Ticks * FramesPerSecond / TimeSpan.TicksPerSecond)))
                {
                    discard.ThrowIfCancellationRequested();
                    using (Bitmap image = Screenshot(area)) writer.WriteFrame(image, frame);
                    TimeSpan wait = TimeSpan.FromTicks((frame + 1) * TimeSpan.TicksPerSecond / FramesPerSecond) - clock.Elapsed;
                    if (wait > TimeSpan.Zero) WaitHandle.WaitAny(wake, wait);
                }
                discard.ThrowIfCancellationRequested();
                writer.Complete();
            }
        }
    }
}
