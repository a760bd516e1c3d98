// Stand-in for MFPlay, Media Foundation's player, with MFStartup/MFShutdown and the media source
// over memory. The player is a device, so it plays nothing: it holds its media item's parsed
// source (see MediaFoundation.cs), reports the duration and each stream's major type and subtype,
// and takes positions. MFStartup and MFShutdown count; the creating functions need a start.
// The native pointers are structs over managed objects (NativeObject.cs), only the members the
// library calls.
using System;
using System.Runtime.InteropServices;
using static ZendeLor.ZendeLorMediaFoundation;

namespace ZendeLor
{
    internal static unsafe class Player
    {
        internal static readonly Guid MFP_POSITIONTYPE_100NS = Guid.Empty;
        internal static int StartCount;
        private static readonly object StartLock = new object();

        internal static int MFStartup(uint Version, uint dwFlags)
        {
            lock (StartLock) StartCount++;
            return S_OK;
        }

        internal static int MFShutdown()
        {
            lock (StartLock)
            {
                if (StartCount == 0)
                    return MF_E_PLATFORM_NOT_INITIALIZED;
                StartCount--;
            }
            return S_OK;
        }

        /// <summary>
        /// A media source over a copy of Size bytes at pMemory (the library's native half wrapped
        /// its memory in a byte stream of its own; the stand-in takes the memory directly).
        /// </summary>
        internal static int CreateMediaSourceFromMemory(void* pMemory, long Size, IMFMediaSource** ppMediaSource)
        {
            if (pMemory == null || Size <= 0 || Size > int.MaxValue)
                return E_INVALIDARG;
            var Data = new byte[Size];
            Marshal.Copy((IntPtr)pMemory, Data, 0, (int)Size);
            int hr = MFMediaSource.Create(Data, out MFMediaSource Source);
            if (hr >= 0)
                *ppMediaSource = NativeObject.Create<IMFMediaSource>(Source);
            return hr;
        }

        /// <summary>
        /// Items are made with CreateMediaItemFromObject, so no URL is taken. A device that plays
        /// nothing sends no events to pCallback.
        /// </summary>
        internal static int MFPCreateMediaPlayer(char* pwszURL, bool fStartPlayback, uint creationOptions, void* pCallback, IntPtr hWnd, IMFPMediaPlayer** ppMediaPlayer)
        {
            if (pwszURL != null)
                return E_INVALIDARG;
            if (StartCount <= 0)
                return MF_E_PLATFORM_NOT_INITIALIZED;
            *ppMediaPlayer = NativeObject.Create<IMFPMediaPlayer>(new MFPlayer());
            return S_OK;
        }

        internal sealed class MFPlayer
        {
            internal MFMediaSource Source;
            internal long Position;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct IMFMediaSource
        {
            private IntPtr Handle;

            public uint Release()
            {
                fixed (IMFMediaSource* p = &this) return NativeObject.Release(p);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct IMFPMediaPlayer
        {
            private IntPtr Handle;

            private MFPlayer Self()
            {
                fixed (IMFPMediaPlayer* p = &this) return NativeObject.Get<MFPlayer>(p);
            }

            /// <summary>
            /// The object is a media source (IMFMediaSource*); the item holds its parsed container.
            /// </summary>
            public int CreateMediaItemFromObject(void* pIUnknownObj, bool fSync, ulong dwUserData, IMFPMediaItem** ppMediaItem)
            {
                *ppMediaItem = NativeObject.Create<IMFPMediaItem>(NativeObject.Get<MFMediaSource>(pIUnknownObj));
                return S_OK;
            }

            public int SetMediaItem(IMFPMediaItem* pIMFPMediaItem)
            {
                MFPlayer Player = Self();
                Player.Source = NativeObject.Get<MFMediaSource>(pIMFPMediaItem);
                Player.Position = 0;
                return S_OK;
            }

            public int GetDuration(in Guid guidPositionType, PROPVARIANT* pvDurationValue)
            {
                MFPlayer Player = Self();
                if (Player.Source == null)
                    return MF_E_INVALIDREQUEST;
                if (guidPositionType != MFP_POSITIONTYPE_100NS)
                    return E_INVALIDARG;
                pvDurationValue->vt = VT_UI8;
                pvDurationValue->hVal = Player.Source.Duration;
                return S_OK;
            }

            public int SetPosition(in Guid guidPositionType, in PROPVARIANT pvPositionValue)
            {
                MFPlayer Player = Self();
                if (Player.Source == null)
                    return MF_E_INVALIDREQUEST;
                if (guidPositionType != MFP_POSITIONTYPE_100NS || pvPositionValue.vt != VT_I8 ||
                    pvPositionValue.hVal < 0 || pvPositionValue.hVal > Player.Source.Duration)
                    return E_INVALIDARG;
                Player.Position = pvPositionValue.hVal;
                return S_OK;
            }

            public int Shutdown()
            {
                Self().Source = null;
                return S_OK;
            }

            public uint Release()
            {
                fixed (IMFPMediaPlayer* p = &this) return NativeObject.Release(p);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct IMFPMediaItem
        {
            private IntPtr Handle;

            private MFMediaSource Self()
            {
                fixed (IMFPMediaItem* p = &this) return NativeObject.Get<MFMediaSource>(p);
            }

            public int GetNumberOfStreams(uint* pdwStreamCount)
            {
                *pdwStreamCount = (uint)Self().Streams.Count;
                return S_OK;
            }

            /// <summary>
            /// MF_MT_MAJOR_TYPE or MF_MT_SUBTYPE of a stream, as a VT_CLSID that PropVariantClear frees.
            /// </summary>
            public int GetStreamAttribute(uint dwStreamIndex, in Guid guidMFAttribute, PROPVARIANT* pvValue)
            {
                MFMediaSource s = Self();
                if (dwStreamIndex >= s.Streams.Count)
                    return MF_E_INVALIDSTREAMNUMBER;
                Guid Value;
                int hr = s.Streams[(int)dwStreamIndex].GetGUID(guidMFAttribute, &Value);
                if (hr >= 0)
                {
                    pvValue->vt = VT_CLSID;
                    pvValue->puuid = (Guid*)Marshal.AllocCoTaskMem(sizeof(Guid));
                    *pvValue->puuid = Value;
                }
                return hr;
            }

            public uint Release()
            {
                fixed (IMFPMediaItem* p = &this) return NativeObject.Release(p);
            }
        }
    }
}
