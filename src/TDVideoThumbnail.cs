/*
 * Probes a media source through a Media Foundation source reader to describe it and sample its
 * video. Each OpenSource, from an ITDVideoStream, a memory block, a TDMemoryPointer or a path,
 * releases earlier state and runs the same steps: open the reader, note audio, read the duration,
 * look for video, select the video stream and read its size. The source ends as Audio, Video or
 * VideoAudio, or is released on failure. MakeSample seeks and keeps the sample found there in
 * pSample. The constructor starts Media Foundation, and Dispose or the finalizer shuts it down.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using static ZendeLor.ZendeLorMediaFoundation;

namespace ZendeLor
{
    public partial class TDVideoThumbnail : IDisposable
    {
        private unsafe IMFSourceReader* pReader;
        /// <summary>
        /// Holds whatever the last MakeSample fetched, null included.
        /// </summary>
        private unsafe IMFSample* pSample;

        private bool MyHasAudio, MyHasVideo;
        private long MyDuration, MyPosition;
        private int MyWidth, MyHeight, MyStride, MySampleWidth, MySampleHeight, MySampleStride;
        private int MyNumerator, MyDenominator;
        private int MyMaxCount;
        private TDFileType MyFileType;
        private TDVideoFormatType MyVideoFormatType;
        private TDVideoPosition MyVideoPosition;
        /// <summary>
        /// Guards Dispose; the finalizer does not consult it.
        /// </summary>
        private bool MyDisposed;

        public bool HasVideo { get { return MyHasVideo; } }
        public bool HasAudio { get { return MyHasAudio; } }
        public int Width { get { return MyWidth; } }
        public int Height { get { return MyHeight; } }
        public int Stride { get { return MyStride; } }
        public int Numerator { get { return MyNumerator; } }
        public int Denominator { get { return MyDenominator; } }
        public int MaxSampleCount { get { return MyMaxCount; } set { MyMaxCount = value; } }
        public long Duration { get { return MyDuration; } }
        /// <summary>
        /// Setting Position seeks through SetPosition, and the setter discards its result.
        /// </summary>
        public long Position { get { return MyPosition; } set { SetPosition(value); } }

        public TDVideoFormatType FormatType { get { return MyVideoFormatType; } }
        public TDFileType FileType { get { return MyFileType; } }

        //=============================================================================

        public TDVideoThumbnail()
        {
            int hr;
            // Media Foundation is started once per instance, balanced by the MFShutdown in Dispose
            // or the finalizer; MaxSampleCount starts at 65536.
            hr = Player.MFStartup(0x20070, 0);
            MyMaxCount = 65536;
            MyVideoPosition = new TDVideoPosition(0x0A00);
        }

        ~TDVideoThumbnail()
        {
            // Runs only when Dispose was never called, because Dispose suppresses finalization; it
            // then releases and shuts down Media Foundation itself.
            Release();
            Player.MFShutdown();
        }

        //=============================================================================
        public bool OpenSource(ITDVideoStream Stream)
        {
            Release();
            // A null stream, or one whose HasInstalled is false, fails before anything is opened.
            if (Stream != null && Stream.HasInstalled)
            {
                if (!OpenSourceReaderFromStream(Stream))
                    return false;
                // Audio presence is recorded first because the no-video branch below needs it to
                // accept an audio-only source.
                GetHasAudio();

                if (!GetDuration())
                {
                    Release();
                    return false;
                }

                // Without video, the source is kept only as audio with a positive duration; no
                // audio or a zero duration releases and fails.
                if (!GetHasVideo())
                {
                    if (MyHasAudio && MyDuration > 0)
                    {
                        MyFileType = TDFileType.Audio;
                        return true;
                    }
                    else
                    {
                        Release();
                        return false;
                    }
                }

                // The video stream is selected before its size is read; if either step fails,
                // everything is released.
                if (!SetVideoStream())
                {
                    Release();
                    return false;
                }

                if (!GetVideoSize())
                {
                    Release();
                    return false;
                }

                if (!MyHasAudio)
                    MyFileType = TDFileType.Video;
                else
                    MyFileType = TDFileType.VideoAudio;

            }
            else
            {
                return false;
            }
            return true;
        }

        unsafe public bool OpenSource(IntPtr Memory, long MemorySize)
        {
            Release();
            // Size is checked before the pointer; both failures return false after the Release
            // above.
            if (MemorySize <= 0)
                return false;

            if (Memory == IntPtr.Zero)
                return false;

            // The block is wrapped in a TDMemoryPointer and fed to the same stream opener the
            // TDMemoryPointer overload uses.
            var Stream = new TDMemoryPointer(Memory, MemorySize);
            if (!OpenSourceReaderFromStream(Stream))
                return false;

            GetHasAudio();

            if (!GetDuration())
            {
                Release();
                return false;
            }

            if (!GetHasVideo())
            {
                if (MyHasAudio && MyDuration > 0)
                {
                    MyFileType = TDFileType.Audio;
                    return true;
                }
                else
                {
                    Release();
                    return false;
                }
            }

            if (!SetVideoStream())
            {
                Release();
                return false;
            }

            if (!GetVideoSize())
            {
                Release();
                return false;
            }

            if (!MyHasAudio)
                MyFileType = TDFileType.Video;
            else
                MyFileType = TDFileType.VideoAudio;

            return true;
        }

        unsafe public bool OpenSource(TDMemoryPointer Memory)
        {
            Release();

            if (Memory.pMem == null)
                return false;

            if (!OpenSourceReaderFromStream(Memory))
                return false;

            GetHasAudio();

            if (!GetDuration())
            {
                Release();
                return false;
            }

            if (!GetHasVideo())
            {
                if (MyHasAudio && MyDuration > 0)
                {
                    MyFileType = TDFileType.Audio;
                    return true;
                }
                else
                {
                    Release();
                    return false;
                }
            }

            if (!SetVideoStream())
            {
                Release();
                return false;
            }

            if (!GetVideoSize())
            {
                Release();
                return false;
            }

            if (!MyHasAudio)
                MyFileType = TDFileType.Video;
            else
                MyFileType = TDFileType.VideoAudio;

            return true;
        }

        unsafe public bool OpenSource(string FilePath)
        {
            Release();
            var _URLPtr = Marshal.StringToHGlobalUni(FilePath);


            // The path is copied to unmanaged UTF-16 and freed right after the reader is opened,
            // on both the failure and the success path.
            char* _URLPointer = (char*)_URLPtr.ToPointer();
            if (!OpenSourceReaderFromURL(_URLPointer))
            {
                Marshal.FreeHGlobal(_URLPtr); return false;
            }
            Marshal.FreeHGlobal(_URLPtr);
            GetHasAudio();

            if (!GetDuration())
            {
                Release();
                return false;
            }

            if (!GetHasVideo())
            {
                if (MyHasAudio && MyDuration > 0)
                {
                    MyFileType = TDFileType.Audio;
                    return true;
                }
                else
                {
                    Release();
                    return false;
                }
            }

            if (!SetVideoStream())
            {
                Release();
                return false;
            }

            if (!GetVideoSize())
            {
                Release();
                return false;
            }

            if (!MyHasAudio)
                MyFileType = TDFileType.Video;
            else
                MyFileType = TDFileType.VideoAudio;

            return true;
        }

        unsafe public bool MakeSample(long Position)
        {
            // A failed seek returns false before pSample is touched.
            if (!SetPosition(Position))
                return false;
            var _Sample = GetCurrentSample();
            // pSample is replaced by whatever was fetched, null included; true means it is
            // non-null.
            pSample = _Sample;
            if ((IntPtr)_Sample != IntPtr.Zero)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Draws a caller-supplied error picture centred in DestRectF of a 32-bit ARGB buffer,
        /// never larger than the picture's own size.
        /// </summary>
        unsafe public bool MakeFrameImageError(IntPtr ErrorMemory, int ErrorWidth, int ErrorHeight, IntPtr Memory, int MemoryWidth, int MemoryHeight, RectangleF DestRectF)
        {
            if (Memory == IntPtr.Zero)
                return false;

            if (ErrorMemory == IntPtr.Zero)
                return false;

            Graphics _Graphics;
            Bitmap _ErrorBitmap, _MemoryBitmap;
            var SourceRectF = new RectangleF(0, 0, ErrorWidth, ErrorHeight);

            // The target shrinks to the middle half of each axis: DestRectF (0, 0, 400, 300)
            // becomes (100, 75, 200, 150).
            float IncrementY = DestRectF.Height * 0.25f;
            DestRectF.Y += IncrementY;
            DestRectF.Height *= 0.5f;

            float IncrementX = DestRectF.Width * 0.25f;
            DestRectF.X += IncrementX;
            DestRectF.Width *= 0.5f;


            // Each axis is then clamped to the picture's size and re-centred: a 64-wide picture in
            // that 200-wide area gives X = 100 + 100 - 32 = 168 and width 64. A smaller area is
            // left as it is, so the picture shrinks on that axis alone.
            if ((DestRectF.Width) > SourceRectF.Width)
            {
                float Offset = DestRectF.Width * 0.5f;
                DestRectF.X += Offset;
                DestRectF.X = DestRectF.X - (SourceRectF.Width * 0.5f);
                DestRectF.Width = SourceRectF.Width;
            }

            if ((DestRectF.Height) > SourceRectF.Height)
            {
                float Offset = DestRectF.Height * 0.5f;
                DestRectF.Y += Offset;
                DestRectF.Y = DestRectF.Y - (SourceRectF.Height * 0.5f);
                DestRectF.Height = SourceRectF.Height;
            }

            // Both buffers are read as packed 32-bit ARGB rows of width * 4 bytes.
            _ErrorBitmap = new Bitmap(ErrorWidth, ErrorHeight, ErrorWidth << 2, PixelFormat.Format32bppArgb, ErrorMemory);
            _MemoryBitmap = new Bitmap(MemoryWidth, MemoryHeight, MemoryWidth << 2, PixelFormat.Format32bppArgb, Memory);

            _Graphics = Graphics.FromImage(_MemoryBitmap);
            _Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            _Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            _Graphics.DrawImage(_ErrorBitmap, DestRectF, SourceRectF, GraphicsUnit.Pixel);

            if ((_Graphics != null)) _Graphics.Dispose();
            // libgdiplus draws into a copy of caller memory behind a 32-bit ARGB bitmap; locking the
            // bits writes the drawing back into that memory.
            _MemoryBitmap.UnlockBits(_MemoryBitmap.LockBits(new Rectangle(0, 0, MemoryWidth, MemoryHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
            if ((_MemoryBitmap != null)) _MemoryBitmap.Dispose();
            // The error bitmap is only read, so it is disposed without a write-back.
            if ((_ErrorBitmap != null)) _ErrorBitmap.Dispose();
            return true;
        }

        #region "IDisposable Support"

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptionsAttribute]
        protected virtual void Dispose(bool disposing)
        {
            // Media Foundation is shut down once, however often Dispose runs.
            if (MyDisposed) return;
            MyDisposed = true;
            // Both branches release and shut down Media Foundation in the same way.
            if (disposing)
            {
                Release();
                Player.MFShutdown();
            }
            else
            {
                Release();
                Player.MFShutdown();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
