/*
 * Opens a video player over a block of memory, with one media source feeding two consumers. A
 * source reader delivers the video samples, and when there is audio an MFPlay player plays it from
 * the same source. Stream flags, duration, frame size, stride and rate come from
 * TDVideoThumbnail's static helpers, and the player from TDSoundPlayer's. SetAudioPosition and
 * SetVideoPosition move the player and the reader separately, with the audio shifted by
 * MyAudioDelay. Release frees every pointer and zeroes the fields, and it runs both first and
 * after any failed step.
 */
using System;
using static ZendeLor.ZendeLorMediaFoundation;

namespace ZendeLor
{
    /// <summary>
    /// The video player's callback, handed to the MFPlay player with the flags it keeps.
    /// </summary>
    internal struct TDPlayerCallback
    {
        public bool HasError;
        public bool HasEnded;
        public bool Repeat;
    }

    public partial class TDVideoPlayer
    {
        /// <summary>
        /// Opens one media source over Memory: a source reader on its video and the MFPlay player
        /// on its audio.
        /// </summary>
        public unsafe bool OpenSource(TDMemoryPointer Memory)
        {
            Player.IMFMediaSource* Source;
            IMFSourceReader* Reader;
            Release();
            if (Player.CreateMediaSourceFromMemory(Memory.pMem, Memory.MyByteSize, &Source) < 0)
                return false;
            pSource = Source;
            // The reader is made on the same source object the player is later built on.
            if (MFCreateSourceReaderFromMediaSource(pSource, null, &Reader) < 0)
            {
                Release();
                return false;
            }
            pReader = Reader;
            MyHasVideo = TDVideoThumbnail.HasStream(pReader, MF_SOURCE_READER_FIRST_VIDEO_STREAM);
            MyHasAudio = TDVideoThumbnail.HasStream(pReader, MF_SOURCE_READER_FIRST_AUDIO_STREAM);
            // A source without a readable duration is refused even when it has streams.
            if (!TDVideoThumbnail.ReadDuration(pReader, ref MyDuration))
            {
                Release();
                return false;
            }
            if (MyHasVideo)
            {
                // Only YUY2 and NV12 video is accepted; the size is then read from that same
                // current media type.
                if (!TDVideoThumbnail.SelectVideoStream(pReader, ref MyVideoFormatType) ||
                    !TDVideoThumbnail.ReadVideoSize(pReader, ref MyWidth, ref MyHeight, ref MyStride, ref MyNumerator, ref MyDenominator))
                {
                    Release();
                    return false;
                }
                // Samples are taken to have the frame's size and stride, as in
                // TDVideoThumbnail.GetVideoSize.
                MySampleWidth = MyWidth;
                MySampleHeight = MyHeight;
                MySampleStride = MyStride;
                // Frames a second, rounded: for a rate of 30000/1001, (30000 + 500) / 1001 = 30.
                MyFrameRate = (MyNumerator + MyDenominator / 2) / MyDenominator;
                // Time of one frame in 100-nanosecond units, worked out in long: 10000000 * 1001 /
                // 30000 = 333666 for 29.97 frames a second.
                MyFrameTime = 10000000L * MyDenominator / MyNumerator;
            }
            else
            {
                // An audio-only source keeps no reader; the player alone plays it.
                pReader->Release();
                pReader = null;
            }
            if (MyHasAudio)
            {
                pCallback = (TDPlayerCallback*)CRuntime.malloc((uint)sizeof(TDPlayerCallback));
                if (pCallback != null)
                    *pCallback = new TDPlayerCallback { Repeat = MyRepeat };
                // The player is built on pSource, the same source the reader was made from.
                if (pCallback == null || !TDSoundPlayer.CreatePlayer(pSource, pCallback, ref pPlayer, ref pItem))
                {
                    Release();
                    return false;
                }
            }
            // Without video the type is Audio; with both streams it is VideoAudio, and with video
            // alone it is Video.
            MyFileType = !MyHasVideo ? TDFileType.Audio : MyHasAudio ? TDFileType.VideoAudio : TDFileType.Video;
            MyMemory = Memory;
            MyState = TDPlayerState.Stop;
            return true;
        }

        /// <summary>
        /// The audio plays AudioDelay later than the video, within the duration.
        /// </summary>
        private unsafe bool SetAudioPosition(long Position)
        {
            // The audio position is Position minus MyAudioDelay, held between 0 and MyDuration:
            // with a delay of 2000000, Position 5000000 seeks the audio to 3000000 and Position
            // 1000000 seeks it to 0.
            return TDSoundPlayer.SetPlayerPosition(pPlayer, Math.Min(Math.Max(Position - MyAudioDelay, 0), MyDuration));
        }

        /// <summary>
        /// Seeks the video and reads the sample playing at Position; SamplePosition is its time.
        /// </summary>
        private unsafe bool SetVideoPosition(long Position)
        {
            long Time = 0;
            // Without a reader, as for an audio-only source, there is no video to seek.
            if (pReader == null || !TDVideoThumbnail.Seek(pReader, Position))
                return false;
            IMFSample* Sample = TDVideoThumbnail.ReadSampleAt(pReader, Position, MySampleMaxCount, &Time);
            if (Sample == null)
                return false;
            // The previous sample is dropped only once a new one has been read, so a failed seek
            // or read keeps the last frame.
            if (pSample != null)
                pSample->Release();
            pSample = Sample;
            // Time is the sample's start, which can be earlier than Position when that frame spans
            // it.
            MySamplePosition = Time;
            return true;
        }

        public unsafe void Release()
        {
            // The sample and reader go first, then the player, item and source, and last the
            // callback block.
            TDVideoThumbnail.ReleaseReader(ref pReader, ref pSample);
            TDSoundPlayer.ReleasePlayer(ref pPlayer, ref pItem, ref pSource);
            if (pCallback != null)
            {
                CRuntime.free(pCallback);
                pCallback = null;
            }
            MyHasAudio = false;
            MyHasVideo = false;
            MyHasError = false;
            MyDuration = MyPosition = MySamplePosition = MyFrameTime = 0;
            MyWidth = MyHeight = MyStride = 0;
            MySampleWidth = MySampleHeight = MySampleStride = 0;
            MyFrameRate = MyNumerator = MyDenominator = 0;
            MyMemory = default(TDMemoryPointer);
            MyState = TDPlayerState.Stop;
            MyFileType = TDFileType.Unknown;
            MyVideoFormatType = TDVideoFormatType.None;
        }
    }
}
