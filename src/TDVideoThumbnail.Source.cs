/*
 * Opens a Media Foundation source reader for a thumbnail, from a URL or from a block of memory. It
 * reads the stream flags, duration and frame format, seeks, reads the sample at a position, and
 * draws a sample into a caller's 32-bit buffer. SetPosition stores the position that
 * GetCurrentSample reads from, and MakeFrameImage draws whatever pSample holds. The static helpers
 * at the end take the reader as an argument and are shared with TDVideoPlayer, which keeps its own
 * reader. Release frees the sample and the reader and zeroes the fields.
 */
using System;
using System.Drawing;
using static ZendeLor.ZendeLorMediaFoundation;

namespace ZendeLor
{
    /// <summary>
    /// The pixel layout of a video's samples.
    /// </summary>
    public enum TDVideoFormatType
    {
        None = 0,
        YUY2,
        NV12,
    }

    public partial class TDVideoThumbnail
    {
        unsafe private bool OpenSourceReaderFromURL(char* URL)
        {
            IMFSourceReader* Reader;
            // On failure pReader is left as it was.
            if (MFCreateSourceReaderFromURL(URL, null, &Reader) < 0)
                return false;
            pReader = Reader;
            return true;
        }

        unsafe private bool OpenSourceReaderFromStream(TDMemoryPointer Memory)
        {
            Player.IMFMediaSource* Source;
            IMFSourceReader* Reader;
            if (Player.CreateMediaSourceFromMemory(Memory.pMem, Memory.MyByteSize, &Source) < 0)
                return false;
            // The reader keeps the parsed source, so the source pointer is not needed after this.
            int hr = MFCreateSourceReaderFromMediaSource(Source, null, &Reader);
            Source->Release();
            // hr is tested only after the source has been released, so that reference is dropped
            // on both paths.
            if (hr < 0)
                return false;
            pReader = Reader;
            return true;
        }

        /// <summary>
        /// The protected partition's marks are not in the library, so nothing is opened for it.
        /// </summary>
        private bool OpenSourceReaderFromStream(ITDVideoStream Stream)
        {
            return false;
        }

        unsafe private void GetHasAudio()
        {
            // HasStream asks for the stream's first native type, which exists only when the stream
            // does.
            MyHasAudio = HasStream(pReader, MF_SOURCE_READER_FIRST_AUDIO_STREAM);
        }

        unsafe private bool GetHasVideo()
        {
            MyHasVideo = HasStream(pReader, MF_SOURCE_READER_FIRST_VIDEO_STREAM);
            return MyHasVideo;
        }

        unsafe private bool GetDuration()
        {
            return ReadDuration(pReader, ref MyDuration);
        }

        unsafe private bool SetVideoStream()
        {
            return SelectVideoStream(pReader, ref MyVideoFormatType);
        }

        /// <summary>
        /// The reader hands frames out as they are stored, so a sample has the frame's size and stride.
        /// </summary>
        unsafe private bool GetVideoSize()
        {
            if (!ReadVideoSize(pReader, ref MyWidth, ref MyHeight, ref MyStride, ref MyNumerator, ref MyDenominator))
                return false;
            MySampleWidth = MyWidth;
            MySampleHeight = MyHeight;
            MySampleStride = MyStride;
            return true;
        }

        unsafe private bool SetPosition(long Position)
        {
            // MyPosition changes only when the seek succeeds, so GetCurrentSample reads at the
            // last position that worked.
            if (pReader == null || !Seek(pReader, Position))
                return false;
            MyPosition = Position;
            return true;
        }

        unsafe private IMFSample* GetCurrentSample()
        {
            // Null is passed for the sample time so none is reported; the sample returned keeps
            // the reader's reference, and the caller must Release it.
            return ReadSampleAt(pReader, MyPosition, MyMaxCount, null);
        }

        /// <summary>
        /// Draws the sample MakeSample kept into the 32-bit buffer at DestRectF.
        /// </summary>
        unsafe public bool MakeFrameImage(IntPtr Memory, int MemoryWidth, int MemoryHeight, RectangleF DestRectF)
        {
            IMFMediaBuffer* Buffer;
            byte* Data;
            if (Memory == IntPtr.Zero || pSample == null)
                return false;
            // The sample's buffers are joined into one, so the drawing routine sees a single run
            // of bytes.
            if (pSample->ConvertToContiguousBuffer(&Buffer) < 0)
                return false;
            if (Buffer->Lock(&Data, null, null) < 0)
            {
                Buffer->Release();
                return false;
            }
            // StartUp runs on every draw, before the format's routine.
            ZendeLorGraphics.StartUp();
            // The whole frame is the source rectangle; only the destination rectangle varies.
            var SrcRectF = new RectangleF(0, 0, MyWidth, MyHeight);
            // YUY2 is one packed plane; any other format takes the NV12 path, which also gets
            // MySampleHeight, the row count of its luma plane.
            if (MyVideoFormatType == TDVideoFormatType.YUY2)
                ZendeLorGraphics.DrawImageYUY2Quality(MyVideoPosition, (IntPtr)Data, MySampleStride, MyWidth, MyHeight, SrcRectF, Memory, MemoryWidth, MemoryHeight, DestRectF);
            else
                ZendeLorGraphics.DrawImageNV12Quality(MyVideoPosition, MySampleStride, MySampleHeight, (IntPtr)Data, MyWidth, MyHeight, SrcRectF, Memory, MemoryWidth, MemoryHeight, DestRectF);
            // The buffer is unlocked before its reference is released; the early return above
            // releases it too, so no path keeps it.
            Buffer->Unlock();
            Buffer->Release();
            return true;
        }

        unsafe public void Release()
        {
            ReleaseReader(ref pReader, ref pSample);
            MyHasAudio = false;
            MyHasVideo = false;
            MyDuration = 0;
            MyPosition = 0;
            MyWidth = MyHeight = MyStride = 0;
            MySampleWidth = MySampleHeight = MySampleStride = 0;
            MyNumerator = MyDenominator = 0;
            MyFileType = TDFileType.Unknown;
            MyVideoFormatType = TDVideoFormatType.None;
        }

        //=============================================================================
        // The reader steps TDVideoThumbnail and TDVideoPlayer share.

        internal static unsafe void ReleaseReader(ref IMFSourceReader* pReader, ref IMFSample* pSample)
        {
            // The sample goes before the reader it came from; both pointers are nulled, so a
            // repeat call does nothing.
            if (pSample != null)
            {
                pSample->Release();
                pSample = null;
            }
            if (pReader != null)
            {
                pReader->Release();
                pReader = null;
            }
        }

        internal static unsafe bool HasStream(IMFSourceReader* Reader, uint Stream)
        {
            IMFMediaType* Type;
            if (Reader->GetNativeMediaType(Stream, 0, &Type) < 0)
                return false;
            // Only the stream's existence is needed, so the type is released at once.
            Type->Release();
            return true;
        }

        internal static unsafe bool ReadDuration(IMFSourceReader* Reader, ref long Duration)
        {
            PROPVARIANT Value;
            // MF_PD_DURATION comes from the media source's presentation descriptor, in
            // 100-nanosecond units.
            if (Reader->GetPresentationAttribute(MF_SOURCE_READER_MEDIASOURCE, MF_PD_DURATION, &Value) < 0)
                return false;
            Duration = Value.hVal;
            return true;
        }

        /// <summary>
        /// Leaves only the first video stream selected and reads its format; false for a format
        /// the drawing routines don't take.
        /// </summary>
        internal static unsafe bool SelectVideoStream(IMFSourceReader* Reader, ref TDVideoFormatType Format)
        {
            IMFMediaType* Type;
            Guid Subtype;
            // Turning every stream off first means ReadSample delivers video only; the result of
            // this call is not checked.
            Reader->SetStreamSelection(MF_SOURCE_READER_ALL_STREAMS, false);
            if (Reader->SetStreamSelection(MF_SOURCE_READER_FIRST_VIDEO_STREAM, true) < 0)
                return false;
            // The current type is read, not a native one, so the format is the one the reader will
            // deliver.
            if (Reader->GetCurrentMediaType(MF_SOURCE_READER_FIRST_VIDEO_STREAM, &Type) < 0)
                return false;
            // The type is released before hr is tested, so it is dropped on both paths.
            int hr = Type->GetGUID(MF_MT_SUBTYPE, &Subtype);
            Type->Release();
            if (hr < 0)
                return false;
            // Only YUY2 and NV12 map to a format; any other subtype gives None and false.
            Format = Subtype == MFVideoFormat_YUY2 ? TDVideoFormatType.YUY2 : Subtype == MFVideoFormat_NV12 ? TDVideoFormatType.NV12 : TDVideoFormatType.None;
            return Format != TDVideoFormatType.None;
        }

        /// <summary>
        /// Frame size, stride in bytes, and frame rate as Numerator / Denominator frames a second.
        /// </summary>
        internal static unsafe bool ReadVideoSize(IMFSourceReader* Reader, ref int Width, ref int Height, ref int Stride, ref int Numerator, ref int Denominator)
        {
            IMFMediaType* Type;
            ulong Size = 0, Rate = 0;
            uint RowBytes = 0;
            if (Reader->GetCurrentMediaType(MF_SOURCE_READER_FIRST_VIDEO_STREAM, &Type) < 0)
                return false;
            // All three attributes must be present; the && chain stops at the first one that is
            // missing.
            bool Done = Type->GetUINT64(MF_MT_FRAME_SIZE, &Size) >= 0 && Type->GetUINT64(MF_MT_FRAME_RATE, &Rate) >= 0 &&
                Type->GetUINT32(MF_MT_DEFAULT_STRIDE, &RowBytes) >= 0;
            Type->Release();
            if (!Done)
                return false;
            // The frame size packs width in the high 32 bits and height in the low: (1920 << 32) |
            // 1080 gives Width 1920 and Height 1080.
            Width = (int)(Size >> 32);
            Height = (int)(uint)Size;
            // The default stride is bytes per row, stored as a UINT32; the unchecked cast turns a
            // stored negative stride, meaning bottom-up rows, back into a negative int.
            Stride = (int)RowBytes;
            // The rate packs the same way, numerator high and denominator low, for example 30000
            // and 1001 for 29.97 frames a second.
            Numerator = (int)(Rate >> 32);
            Denominator = (int)(uint)Rate;
            return true;
        }

        internal static unsafe bool Seek(IMFSourceReader* Reader, long Position)
        {
            PROPVARIANT Value = default(PROPVARIANT);
            Value.vt = VT_I8;
            Value.hVal = Position;
            // Guid.Empty selects the default time format, 100-nanosecond units, carried as a
            // VT_I8.
            return Reader->SetCurrentPosition(Guid.Empty, Value) >= 0;
        }

        /// <summary>
        /// Reads the video stream until a sample that reaches Position, at most MaxCount samples
        /// (a seek may land on an earlier key frame); null at the end or on failure.
        /// </summary>
        internal static unsafe IMFSample* ReadSampleAt(IMFSourceReader* Reader, long Position, int MaxCount, long* SampleTime)
        {
            IMFSample* Sample;
            long Time, Duration;
            // MaxCount bounds the reads; if it runs out, or is 0 or less, before any sample covers
            // Position, the result is null.
            for (int i = 0; i < MaxCount; i++)
            {
                // A read that succeeds without a sample, as at the end of the stream, ends the
                // search.
                if (Reader->ReadSample(MF_SOURCE_READER_FIRST_VIDEO_STREAM, 0, null, null, &Time, &Sample) < 0 || Sample == null)
                    return null;
                Sample->GetSampleDuration(&Duration);
                // A sample is taken when its end passes Position: with Position 10000000, a sample
                // at 9666667 lasting 333333 ends at exactly 10000000 and is skipped, and the next
                // one at 10000000 is returned.
                if (Time + Duration > Position)
                {
                    // SampleTime may be null, as GetCurrentSample passes it.
                    if (SampleTime != null)
                        *SampleTime = Time;
                    return Sample;
                }
                // Skipped samples are released; only the returned one keeps its reference for the
                // caller.
                Sample->Release();
            }
            return null;
        }
    }
}
