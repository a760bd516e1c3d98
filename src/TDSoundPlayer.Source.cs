/*
 * Opens a sound player over a block of memory. A Media Foundation media source is made over the
 * bytes and a callback block holding the flags is allocated. An MFPlay player is then built on
 * that source, and the first audio stream's format and the duration are checked. Release runs
 * first and again after any later failed step, so a failed open holds nothing. CreatePlayer,
 * SetPlayerPosition and ReleasePlayer take their pointers as arguments so the video player can
 * share them.
 */
using System;
using static ZendeLor.ZendeLorMediaFoundation;

namespace ZendeLor
{
    /// <summary>
    /// The audio formats a sound player reports.
    /// </summary>
    public enum TDAudioFormatType
    {
        None = 0,
        PCM = 1,
    }

    /// <summary>
    /// The sound player's callback, handed to the MFPlay player; it keeps the error, end and
    /// repeat flags the player's properties read.
    /// </summary>
    internal struct TDSoundCallback
    {
        public bool HasError;
        public bool HasEnded;
        public bool Repeat;
    }

    public partial class TDSoundPlayer
    {
        /// <summary>
        /// Opens the MFPlay player on a media source over Memory; the source must hold audio.
        /// </summary>
        public unsafe bool OpenSource(TDMemoryPointer Memory)
        {
            Player.IMFMediaSource* Source;
            PROPVARIANT Value;
            TDAudioFormatType Format = TDAudioFormatType.None;
            // Drops any earlier player, item, source and callback block first, so reopening the
            // same instance does not leak them.
            Release();
            if (Player.CreateMediaSourceFromMemory(Memory.pMem, Memory.MyByteSize, &Source) < 0)
                return false;
            pSource = Source;
            // The callback block lives in unmanaged memory, so its address stays fixed while the
            // player holds it; Release frees it with CRuntime.free.
            pCallback = (TDSoundCallback*)CRuntime.malloc((uint)sizeof(TDSoundCallback));
            // The block starts with HasError and HasEnded false and Repeat copied from MyRepeat,
            // so a repeat setting made before opening carries into the new player.
            if (pCallback != null)
                *pCallback = new TDSoundCallback { Repeat = MyRepeat };
            // The steps run left to right and stop at the first failure; a source whose first
            // audio stream is not PCM is refused here even when the player itself could be made.
            if (pCallback == null || !CreatePlayer(pSource, pCallback, ref pPlayer, ref pItem) || !GetAudioFormat(ref Format) ||
                pPlayer->GetDuration(Player.MFP_POSITIONTYPE_100NS, &Value) < 0)
            {
                Release();
                return false;
            }
            // The duration is in 100-nanosecond units, so a three-second sound gives 30000000.
            MyDuration = Value.hVal;
            // MyMemory keeps the memory the source was made over, next to the player built on it.
            MyMemory = Memory;
            MyState = TDPlayerState.Stop;
            return true;
        }

        /// <summary>
        /// The format of the first audio stream; false when there is none or it is not one of
        /// TDAudioFormatType's.
        /// </summary>
        private unsafe bool GetAudioFormat(ref TDAudioFormatType Format)
        {
            uint Count;
            PROPVARIANT Value;
            if (pItem == null || pItem->GetNumberOfStreams(&Count) < 0)
                return false;
            for (uint i = 0; i < Count; i++)
            {
                // Each stream's major type is read first; PropVariantClear frees the GUID the
                // PROPVARIANT points to once it has been compared.
                if (pItem->GetStreamAttribute(i, MF_MT_MAJOR_TYPE, &Value) < 0)
                    return false;
                bool Audio = *Value.puuid == MFMediaType_Audio;
                PropVariantClear(&Value);
                if (!Audio)
                    continue;
                // Only the first audio stream decides: if it is not PCM the method returns false,
                // even when a later audio stream is PCM.
                if (pItem->GetStreamAttribute(i, MF_MT_SUBTYPE, &Value) < 0)
                    return false;
                Format = *Value.puuid == MFAudioFormat_PCM ? TDAudioFormatType.PCM : TDAudioFormatType.None;
                PropVariantClear(&Value);
                return Format != TDAudioFormatType.None;
            }
            // Reached when no stream is audio, including when Count is 0.
            return false;
        }

        private unsafe bool SetAudioPosition(long Position)
        {
            return SetPlayerPosition(pPlayer, Position);
        }

        public unsafe void Release()
        {
            // Player, item and source are released before the callback block is freed, so the
            // player is gone before the memory it was handed.
            ReleasePlayer(ref pPlayer, ref pItem, ref pSource);
            if (pCallback != null)
            {
                CRuntime.free(pCallback);
                pCallback = null;
            }
            MyDuration = 0;
            MyMemory = default(TDMemoryPointer);
            MyState = TDPlayerState.Stop;
        }

        //=============================================================================
        // The MFPlay steps TDSoundPlayer and TDVideoPlayer share.

        internal static unsafe bool CreatePlayer(Player.IMFMediaSource* Source, void* Callback, ref Player.IMFPMediaPlayer* pPlayer, ref Player.IMFPMediaItem* pItem)
        {
            Player.IMFPMediaPlayer* NewPlayer;
            Player.IMFPMediaItem* Item;
            // No URL is given, playback is not started and no window is attached; the player gets
            // Callback as its callback pointer.
            if (Player.MFPCreateMediaPlayer(null, false, 0, Callback, IntPtr.Zero, &NewPlayer) < 0)
                return false;
            // pPlayer is set before the item is made, so when a later step fails the caller's
            // Release still shuts this player down.
            pPlayer = NewPlayer;
            if (pPlayer->CreateMediaItemFromObject(Source, true, 0, &Item) < 0)
                return false;
            pItem = Item;
            return pPlayer->SetMediaItem(pItem) >= 0;
        }

        internal static unsafe bool SetPlayerPosition(Player.IMFPMediaPlayer* pPlayer, long Position)
        {
            PROPVARIANT Value = default(PROPVARIANT);
            // Without a player, such as a video with no audio, the seek reports false.
            if (pPlayer == null)
                return false;
            // Positions are 64-bit integers in 100-nanosecond units, matching
            // MFP_POSITIONTYPE_100NS; 15000000 seeks to 1.5 seconds.
            Value.vt = VT_I8;
            Value.hVal = Position;
            return pPlayer->SetPosition(Player.MFP_POSITIONTYPE_100NS, Value) >= 0;
        }

        internal static unsafe void ReleasePlayer(ref Player.IMFPMediaPlayer* pPlayer, ref Player.IMFPMediaItem* pItem, ref Player.IMFMediaSource* pSource)
        {
            if (pPlayer != null)
            {
                // Shutdown comes before the last Release; each pointer is nulled, so a second call
                // does nothing.
                pPlayer->Shutdown();
                pPlayer->Release();
                pPlayer = null;
            }
            if (pItem != null)
            {
                pItem->Release();
                pItem = null;
            }
            if (pSource != null)
            {
                pSource->Release();
                pSource = null;
            }
        }
    }
}
