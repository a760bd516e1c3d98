/*
 * Part of a video player that holds Media Foundation player pointers and, separately, a source
 * reader with its current sample. HasHandle is true when either the player or the reader exists.
 * Position setters store the new time and then seek only the streams the media has: audio through
 * SetAudioPosition, video through SetVideoPosition. The constructor starts Media Foundation and
 * sets the defaults; Dispose releases everything and shuts down at most once.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZendeLor
{
    public partial class TDVideoPlayer : IDisposable
    {
        private unsafe Player.IMFPMediaPlayer *pPlayer;
        private unsafe Player.IMFMediaSource* pSource;
        private unsafe Player.IMFPMediaItem* pItem;
        private unsafe ZendeLorMediaFoundation.IMFSourceReader* pReader;
        private unsafe ZendeLorMediaFoundation.IMFSample* pSample;
        private unsafe TDPlayerCallback* pCallback;
        private bool MyHasAudio;
        private bool MyHasVideo;
        private bool MyHasError;
        private bool MyRepeat;
        private bool MyDisposed;
        private long MyDuration;
        private long MyPosition;
        private long MySamplePosition;
        private long MyFrameTime;
        private long MyAudioDelay;
        private int MyWidth;
        private int MyHeight;
        private int MyStride;
        private int MySampleWidth;
        private int MySampleHeight;
        private int MySampleStride;
        private int MyFrameRate;
        private int MyNumerator;
        private int MyDenominator;
        private int MySampleMaxCount;
        private string MyFilePath;
        private TDMemoryPointer MyMemory;
        private TDPlayerState MyState;
        private TDFileType MyFileType;
        private TDVideoPosition MyVideoPosition;
        private TDVideoFormatType MyVideoFormatType;
        private TDDownloadMemory MyDownloadMemory;
        private ITDVideoStream MyStream;

        /// <summary>
        /// True if either the player pointer or the reader pointer is set.
        /// </summary>
        public unsafe bool HasHandle { get { if (pPlayer == null && pReader == null) return false; return true; } }
        public bool HasVideo { get { return MyHasVideo; } }
        public bool HasAudio { get { return MyHasAudio; } }
        public bool HasError { get { return MyHasError; } set { MyHasError = value; } }
        public bool Repeat { get { return MyRepeat; } set { MyRepeat = value; } }

        public int Width { get { return MyWidth; } }
        public int Height { get { return MyHeight; } }
        public Size Size { get { return new Size(MyWidth, MyHeight); } }
        public int Stride { get { return MyStride; } }
        public int Numerator { get { return MyNumerator; } }
        public int Denominator { get { return MyDenominator; } }
        public int FrameRate { get { return MyFrameRate; } }
        public int SampleMaxCount { get { return MySampleMaxCount; } set { MySampleMaxCount = value; } }
        public long Duration { get { return MyDuration; } }
        /// <summary>
        /// MyPosition is stored before either seek runs, so both streams get the same time, and a
        /// file with neither stream only records the value.
        /// </summary>
        public long Position { get { return MyPosition; } set { MyPosition = value; if (MyHasAudio) SetAudioPosition(value); if (MyHasVideo) SetVideoPosition(MyPosition); } }
        /// <summary>
        /// Seeks only the video stream, leaving audio where it is.
        /// </summary>
        public long VideoPosition { get { return MyPosition; } set { MyPosition = value; if (MyHasVideo) SetVideoPosition(value); } }
        public long SamplePosition { get { return MySamplePosition; } }
        /// <summary>
        /// Stored multiplied by 10000 and read back divided by 10000: 250 is kept as 2500000 and
        /// reads as 250. The value is assigned to the long before multiplying, so 300000 becomes
        /// 3000000000 without int overflow.
        /// </summary>
        public int AudioDelay { get { return (int)(MyAudioDelay / 10000); } set { MyAudioDelay = value; MyAudioDelay = MyAudioDelay * 10000; } }
        public TDVideoFormatType FormatType { get { return MyVideoFormatType; } }
        public TDFileType FileType { get { return MyFileType; } }
        public TDPlayerState State { get { return MyState; } }

        public TDVideoPlayer() : base()
        {
            // Paired with the MFShutdown calls in Dispose and the teardown methods.
            Player.MFStartup(131184, 0);
            MyRepeat = true;
            MyVideoPosition = new TDVideoPosition(2560);
            // Repeat starts on and SampleMaxCount starts at 5000; callers can change both through
            // their properties.
            MySampleMaxCount = 5000;
        } // Create

        void Destroy()
        {
            Release();
            Player.MFShutdown();
        } // Destroy

        void FinalDestroy()
        {
            Release();
            Player.MFShutdown();
        } // FinalDestroy

        public bool OpenSource(IntPtr Memory, long MemorySize)
        {
            // Any earlier source is released even when the checks below reject the new one.
            Release();

            unsafe
            {
                // A null pointer or a zero or negative size fails before any wrapper is made.
                if (Memory.ToPointer() == null) return false;
                if (MemorySize <= 0) return false;
            }

            TDMemoryPointer Pointer = new TDMemoryPointer(Memory, MemorySize);
            return OpenSource(Pointer);
        } // OpenSource

        protected virtual void Dispose(bool Disposing)
        {
            // Media Foundation is shut down once, however often Dispose runs.
            if (MyDisposed) return;
            MyDisposed = true;
            // An explicit Dispose releases and shuts down directly; the other path does the same
            // through FinalDestroy.
            if (Disposing)
            {
                Release();
                Player.MFShutdown();
            }
            else FinalDestroy();
        } // Dispose

        #region IDisposable Members
        /// <summary>
        /// Suppressing finalization after a full dispose stops the release path from running again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        } // Dispose
        #endregion
    } // class TDVideoPlayer
} // namespace ZendeLor
