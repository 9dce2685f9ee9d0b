/*
 * Encodes Bitmap frames into an H.264 file through the Media Foundation sink writer, calling its
 * COM methods directly by vtable slot. The constructor starts Media Foundation, creates the
 * writer, adds an H.264 output stream with an RGB32 input type and begins writing. WriteFrame
 * copies each frame into a memory buffer wrapped in a timed sample, Complete finalizes the file,
 * and Dispose releases the writer and shuts Media Foundation down. Calls must follow that order,
 * with Complete before Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Keystone.UserSupport
{
    internal sealed class Mp4Writer : IDisposable
    {
        [DllImport("mfplat.dll", ExactSpelling = true)] static extern int MFStartup(int version, int flags);
        [DllImport("mfplat.dll", ExactSpelling = true)] static extern int MFShutdown();
        [DllImport("mfplat.dll", ExactSpelling = true)] static extern int MFCreateMediaType(out IntPtr type);
        [DllImport("mfplat.dll", ExactSpelling = true)] static extern int MFCreateSample(out IntPtr sample);
        [DllImport("mfplat.dll", ExactSpelling = true)] static extern int MFCreateMemoryBuffer(int size, out IntPtr buffer);
        [DllImport("mfreadwrite.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        static extern int MFCreateSinkWriterFromURL(
            string url, IntPtr byteStream, IntPtr attributes, out IntPtr writer);
        /// <summary>
        /// Each delegate mirrors one COM method, with the interface pointer passed explicitly as
        /// the first argument as stdcall COM calls expect.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int SetUInt32(IntPtr instance, in Guid key, uint value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int SetUInt64(IntPtr instance, in Guid key, ulong value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int SetGuid(IntPtr instance, in Guid key, in Guid value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int AddStream(IntPtr instance, IntPtr outputType, out int stream);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int SetInputType(IntPtr instance, int stream, IntPtr inputType, IntPtr attributes);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int NoArguments(IntPtr instance);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int LockBuffer(IntPtr instance, out IntPtr bytes, IntPtr maxLength, IntPtr currentLength);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int SetInt(IntPtr instance, int value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int SetPointer(IntPtr instance, IntPtr pointer);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int SetTime(IntPtr instance, long value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int WriteSample(IntPtr instance, int stream, IntPtr sample);
        static readonly Guid MajorType = new Guid("48eba18e-f8c9-4687-bf11-0a74c9f96a8f");
        static readonly Guid Subtype = new Guid("f7e34c9a-42e8-4714-b74b-cb29d72c35e5");
        static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
        static readonly Guid H264 = new Guid("34363248-0000-0010-8000-00aa00389b71");
        static readonly Guid Rgb32 = new Guid("00000016-0000-0010-8000-00aa00389b71");
        static readonly Guid FrameSize = new Guid("1652c33d-d6b2-4012-b834-72030849a37d");
        static readonly Guid FrameRate = new Guid("c459a2e8-3d2c-4e44-b132-fee5156c7bb0");
        static readonly Guid PixelAspect = new Guid("c6376a1e-8d0a-4027-be45-6d9a0ad39bb6");
        static readonly Guid Interlace = new Guid("e2724bb8-e676-4806-b4b2-a8d6efb44ccd");
        static readonly Guid Bitrate = new Guid("20332624-fb0d-4d9e-bd0d-cbf6786c102e");
        static readonly Guid Stride = new Guid("644b4e48-1e02-4516-b0eb-c01ca9d49ac6");
        /// <summary>
        /// Zero-based vtable indices read by Method; they belong to different interfaces, so the
        /// same number means different methods, e.g. 3 is AddStream on the sink writer but Lock on
        /// a buffer.
        /// </summary>
        const int SetUInt32Slot = 21, SetUInt64Slot = 22, SetGuidSlot = 24, AddStreamSlot = 3,
            SetInputTypeSlot = 4, BeginWritingSlot = 5, WriteSampleSlot = 6, FinalizeSlot = 11,
            LockBufferSlot = 3, UnlockBufferSlot = 4, SetBufferLengthSlot = 6, SetSampleTimeSlot = 36,
            SetDurationSlot = 38, AddBufferSlot = 42;

        IntPtr sink;
        /// <summary>
        /// True between a successful MFStartup and its MFShutdown, so Dispose shuts down once even
        /// if called twice or after a failed constructor.
        /// </summary>
        bool started;
        readonly int stream;
        readonly long frameDuration;
        readonly byte[] pixels;

        internal Mp4Writer(string path, int width, int height, int framesPerSecond)
        {
            // Media Foundation time is in 100-nanosecond units and the division truncates: 30
            // frames per second gives 333,333; zero throws here, before Media Foundation is
            // started.
            frameDuration = 10000000 / framesPerSecond;
            // One reusable 4-bytes-per-pixel frame buffer; checked turns an oversized
            // width*height*4 into an OverflowException instead of a wrapped size.
            pixels = new byte[checked(width * height * 4)];
            Check(MFStartup(0x00020070, 0));
            started = true;
            IntPtr output = IntPtr.Zero, input = IntPtr.Zero;
            try
            {
                Check(MFCreateSinkWriterFromURL(path, IntPtr.Zero, IntPtr.Zero, out sink));
                Check(MFCreateMediaType(out output));
                Configure(output, H264, width, height, framesPerSecond);
                Set(output, Bitrate, 1500000);
                Check(Method<AddStream>(sink, AddStreamSlot)(sink, output, out stream));
                Check(MFCreateMediaType(out input));
                Configure(input, Rgb32, width, height, framesPerSecond);
                Set(input, Stride, (uint)(width * 4));
                // Frames are then accepted as uncompressed RGB32 with a row stride of width*4 and
                // written to the H.264 stream added above.
                Check(Method<SetInputType>(sink, SetInputTypeSlot)(sink, stream, input, IntPtr.Zero));
                Check(Method<NoArguments>(sink, BeginWritingSlot)(sink));
            }
            catch
            {
                // The caller never receives an object to dispose, so Dispose runs here to release
                // any sink and shut Media Foundation down.
                Dispose();
                throw;
            }
            finally
            {
                Release(input);
                Release(output);
            }
        }

        /// <summary>
        /// The image must have the width and height given to the constructor, since pixels was
        /// sized from them; frame is the zero-based index that sets the sample time.
        /// </summary>
        internal void WriteFrame(Bitmap image, int frame)
        {
            var rectangle = new Rectangle(Point.Empty, image.Size);
            // Locking as Format32bppRgb yields 4 bytes per pixel whatever the bitmap's own format,
            // matching the RGB32 input type.
            BitmapData data = image.LockBits(rectangle, ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            int row = image.Width * 4;
            try
            {
                for (int y = 0; y < image.Height; y++)
                {
                    // Copies only Width*4 bytes per row, dropping any stride padding, top row first
                    // as the positive default stride set in the constructor declares.
                    Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), pixels, y * row, row);
                }
            }
            finally
            {
                image.UnlockBits(data);
            }

            IntPtr sample = IntPtr.Zero, buffer = IntPtr.Zero;
            try
            {
                Check(MFCreateSample(out sample));
                Check(MFCreateMemoryBuffer(pixels.Length, out buffer));
                // The buffer stays locked only for the copy and is unlocked in finally; its
                // current length is set afterwards so the sample carries the full frame.
                Check(Method<LockBuffer>(buffer, LockBufferSlot)(buffer, out IntPtr destination, IntPtr.Zero, IntPtr.Zero));
                try { Marshal.Copy(pixels, 0, destination, pixels.Length); }
                finally { Check(Method<NoArguments>(buffer, UnlockBufferSlot)(buffer)); }
                Check(Method<SetInt>(buffer, SetBufferLengthSlot)(buffer, pixels.Length));
                Check(Method<SetPointer>(sample, AddBufferSlot)(sample, buffer));
                // Time comes from the frame index, not the clock: frame 90 at 30 frames per second
                // starts at 90 × 333,333 = 29,999,970, computed as long.
                Check(Method<SetTime>(sample, SetSampleTimeSlot)(sample, frame * frameDuration));
                Check(Method<SetTime>(sample, SetDurationSlot)(sample, frameDuration));
                Check(Method<WriteSample>(sink, WriteSampleSlot)(sink, stream, sample));
            }
            finally
            {
                Release(buffer);
                Release(sample);
            }
        }

        internal void Complete()
        {
            // Dispose never calls Finalize, so the file is finalized only through this method.
            Check(Method<NoArguments>(sink, FinalizeSlot)(sink));
        }

        public void Dispose()
        {
            Release(sink);
            sink = IntPtr.Zero;
            if (started)
            {
                started = false;
                MFShutdown();
            }
        }

        static void Configure(IntPtr type, Guid format, int width, int height, int rate)
        {
            // Both media types share major type, interlace mode, frame size, frame rate and a 1:1
            // pixel aspect; only the subtype differs.
            Check(Method<SetGuid>(type, SetGuidSlot)(type, MajorType, Video));
            Check(Method<SetGuid>(type, SetGuidSlot)(type, Subtype, format));
            Set(type, Interlace, 2);
            SetPair(type, FrameSize, width, height);
            SetPair(type, FrameRate, rate, 1);
            SetPair(type, PixelAspect, 1, 1);
        }

        static void Set(IntPtr type, Guid key, uint value)
        {
            Check(Method<SetUInt32>(type, SetUInt32Slot)(type, key, value));
        }

        static void SetPair(IntPtr type, Guid key, int upper, int lower)
        {
            // The first value goes in the high 32 bits: 1280 by 720 becomes (1280 << 32) | 720.
            Check(Method<SetUInt64>(type, SetUInt64Slot)(type, key, (((ulong)(uint)upper) << 32) | (uint)lower));
        }

        static T Method<T>(IntPtr instance, int slot) where T : Delegate
        {
            // A COM object's first pointer-sized field points to its vtable, and slot n sits n ×
            // IntPtr.Size bytes into it, e.g. slot 5 at offset 40 in a 64-bit process.
            IntPtr table = Marshal.ReadIntPtr(instance);
            return Marshal.GetDelegateForFunctionPointer<T>(Marshal.ReadIntPtr(table, slot * IntPtr.Size));
        }

        static void Check(int hresult)
        {
            // Throws for failure HRESULTs (negative values) and returns for every success code,
            // including non-zero ones.
            Marshal.ThrowExceptionForHR(hresult);
        }

        static void Release(IntPtr instance)
        {
            // Skipping zero lets Dispose and the finally blocks run over partly built state.
            if (instance != IntPtr.Zero)
            {
                Marshal.Release(instance);
            }
        }
    }
}
