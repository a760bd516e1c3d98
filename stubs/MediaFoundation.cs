// Stand-in for Media Foundation's platform and source reader (mfplat, mfreadwrite), which Linux
// lacks. It reads two containers for real: RIFF AVI with uncompressed YUY2 or NV12 video and an
// optional PCM audio stream, and RIFF WAVE (PCM). A media source is the parsed container; the
// source reader reports the duration, the streams and their media types (major type, subtype,
// frame size, frame rate, stride), selects streams, seeks, and reads each stream's chunks as
// samples with one contiguous buffer. Nothing is decoded. The native pointers are structs over
// managed objects (NativeObject.cs), with only the members the library calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace ZendeLor
{
    internal static unsafe class ZendeLorMediaFoundation
    {
        internal const int S_OK = 0;
        internal const int E_INVALIDARG = unchecked((int)0x80070057);
        internal const int E_ABORT = unchecked((int)0x80004004);
        internal const int MF_E_INVALIDREQUEST = unchecked((int)0xC00D36B2);
        internal const int MF_E_INVALIDSTREAMNUMBER = unchecked((int)0xC00D36B3);
        internal const int MF_E_NO_MORE_TYPES = unchecked((int)0xC00D36B9);
        internal const int MF_E_PLATFORM_NOT_INITIALIZED = unchecked((int)0xC00D36BB);
        internal const int MF_E_UNSUPPORTED_BYTESTREAM_TYPE = unchecked((int)0xC00D36C4);
        internal const int MF_E_ATTRIBUTENOTFOUND = unchecked((int)0xC00D36E6);

        internal const uint MF_SOURCE_READER_FIRST_VIDEO_STREAM = 0xFFFFFFFC;
        internal const uint MF_SOURCE_READER_FIRST_AUDIO_STREAM = 0xFFFFFFFD;
        internal const uint MF_SOURCE_READER_ALL_STREAMS = 0xFFFFFFFE;
        internal const uint MF_SOURCE_READER_MEDIASOURCE = 0xFFFFFFFF;
        internal const uint MF_SOURCE_READERF_ENDOFSTREAM = 2;

        internal const ushort VT_I8 = 20, VT_UI8 = 21, VT_CLSID = 72;

        internal static readonly Guid MF_MT_MAJOR_TYPE = new Guid("48eba18e-f8c9-4687-bf11-0a74c9f96a8f");
        internal static readonly Guid MF_MT_SUBTYPE = new Guid("f7e34c9a-42e8-4714-b74b-cb29d72c35e5");
        internal static readonly Guid MF_MT_FRAME_SIZE = new Guid("1652c33d-d6b2-4012-b834-72030849a37d");
        internal static readonly Guid MF_MT_FRAME_RATE = new Guid("c459a2e8-3d2c-4e44-b132-fee5156c7bb0");
        internal static readonly Guid MF_MT_DEFAULT_STRIDE = new Guid("644b4e48-1e02-4516-b0eb-c01ca9d49ac6");
        internal static readonly Guid MF_PD_DURATION = new Guid("6c990d33-bb8e-477a-8598-0d5d96fcd88a");
        internal static readonly Guid MFMediaType_Video = FourCC("vids");
        internal static readonly Guid MFMediaType_Audio = FourCC("auds");
        internal static readonly Guid MFVideoFormat_YUY2 = FourCC("YUY2");
        internal static readonly Guid MFVideoFormat_NV12 = FourCC("NV12");
        internal static readonly Guid MFAudioFormat_PCM = new Guid(1, 0, 0x10, 0x80, 0, 0, 0xAA, 0, 0x38, 0x9B, 0x71);

        private static Guid FourCC(string Code)
        {
            return new Guid(BitConverter.ToInt32(Encoding.ASCII.GetBytes(Code), 0), 0, 0x10, 0x80, 0, 0, 0xAA, 0, 0x38, 0x9B, 0x71);
        }

        /// <summary>
        /// A PROPVARIANT holding the kinds the stand-in uses: VT_I8/VT_UI8 in hVal, VT_CLSID in puuid.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 24)]
        internal struct PROPVARIANT
        {
            [FieldOffset(0)] public ushort vt;
            [FieldOffset(8)] public long hVal;
            [FieldOffset(8)] public Guid* puuid;
        }

        /// <summary>
        /// Only a VT_CLSID's GUID memory is freed before the variant is zeroed; the real
        /// PropVariantClear also frees the strings, arrays and interface pointers that other kinds
        /// hold.
        /// </summary>
        internal static int PropVariantClear(PROPVARIANT* pvar)
        {
            if (pvar->vt == VT_CLSID)
                Marshal.FreeCoTaskMem((IntPtr)pvar->puuid);
            *pvar = default(PROPVARIANT);
            return S_OK;
        }

        /// <summary>
        /// Reads the whole file at a local path into memory and ignores pAttributes; the real
        /// function also takes URLs with schemes such as http, and it honours the attributes.
        /// </summary>
        internal static int MFCreateSourceReaderFromURL(char* pwszURL, void* pAttributes, IMFSourceReader** ppSourceReader)
        {
            byte[] Data;
            try
            {
                Data = File.ReadAllBytes(new string(pwszURL));
            }
            catch (Exception e)
            {
                return e.HResult;
            }
            int hr = MFMediaSource.Create(Data, out MFMediaSource Source);
            if (hr >= 0)
                *ppSourceReader = NativeObject.Create<IMFSourceReader>(new MFSourceReader(Source));
            return hr;
        }

        /// <summary>
        /// pAttributes is ignored here, while the real function reads its attributes.
        /// </summary>
        internal static int MFCreateSourceReaderFromMediaSource(Player.IMFMediaSource* pMediaSource, void* pAttributes, IMFSourceReader** ppSourceReader)
        {
            if (Player.StartCount <= 0)
                return MF_E_PLATFORM_NOT_INITIALIZED;
            *ppSourceReader = NativeObject.Create<IMFSourceReader>(new MFSourceReader(NativeObject.Get<MFMediaSource>(pMediaSource)));
            return S_OK;
        }

        /// <summary>
        /// The parsed container: its streams and its duration (100-ns units).
        /// </summary>
        internal sealed class MFMediaSource
        {
            internal readonly List<MFStream> Streams = new List<MFStream>();
            internal byte[] Data;
            internal long Duration;

            /// <summary>
            /// Parses RIFF AVI or WAVE; anything else, or a stream it does not carry, is refused.
            /// </summary>
            internal static int Create(byte[] Data, out MFMediaSource Source)
            {
                Source = null;
                if (Player.StartCount <= 0)
                    return MF_E_PLATFORM_NOT_INITIALIZED;
                if (Data.Length < 12 || Tag(Data, 0) != "RIFF" || (Tag(Data, 8) != "AVI " && Tag(Data, 8) != "WAVE"))
                    return MF_E_UNSUPPORTED_BYTESTREAM_TYPE;
                var s = new MFMediaSource { Data = Data };
                s.Walk(12, Math.Min(Data.Length, 8 + (long)BitConverter.ToUInt32(Data, 4)));
                if (s.Streams.Count == 0)
                    return MF_E_UNSUPPORTED_BYTESTREAM_TYPE;
                foreach (MFStream t in s.Streams)
                {
                    if (!t.Complete())
                        return MF_E_UNSUPPORTED_BYTESTREAM_TYPE;
                    s.Duration = Math.Max(s.Duration, t.Times[t.Offsets.Count]);
                }
                Source = s;
                return S_OK;
            }

            private static string Tag(byte[] d, long o)
            {
                return Encoding.ASCII.GetString(d, (int)o, 4);
            }

            private void Walk(long o, long End)
            {
                while (o + 8 <= End)
                {
                    string Id = Tag(Data, o);
                    long Body = o + 8, Size = Math.Min(BitConverter.ToUInt32(Data, (int)o + 4), End - Body);
                    if (Id == "LIST" && Size >= 4)
                        Walk(Body + 4, Body + Size);
                    else if (Id == "strh" && Size >= 28)
                        Streams.Add(new MFStream { Video = Tag(Data, Body) == "vids", Audio = Tag(Data, Body) == "auds",
                            Scale = BitConverter.ToUInt32(Data, (int)Body + 20), Rate = BitConverter.ToUInt32(Data, (int)Body + 24) });
                    else if (Id == "fmt " && Streams.Count == 0)
                        Streams.Add(new MFStream { Audio = true });
                    if ((Id == "strf" || Id == "fmt ") && Streams.Count > 0)
                        Streams[Streams.Count - 1].SetFormat(Data, Body, Size);
                    else if (Id == "data" && Streams.Count > 0)
                        Streams[0].AddChunk(Body, Size);
                    else if (Id[0] >= '0' && Id[0] <= '9' && Id[1] >= '0' && Id[1] <= '9')
                    {
                        int Number = (Id[0] - '0') * 10 + Id[1] - '0';
                        if (Number < Streams.Count)
                            Streams[Number].AddChunk(Body, Size);
                    }
                    o = Body + Size + (Size & 1);
                }
            }
        }

        /// <summary>
        /// One stream of the container: its media type and the place of each chunk (sample).
        /// It is also the target of the IMFMediaType the reader hands out.
        /// </summary>
        internal sealed class MFStream
        {
            internal bool Video, Audio;
            internal Guid Subtype;
            internal int Width, Height, Stride, FrameBytes, FormatTag, AvgBytes;
            internal uint Scale, Rate;
            internal readonly List<long> Offsets = new List<long>(), Sizes = new List<long>();
            /// <summary>Start time of each chunk, and the stream's end time last.</summary>
            internal long[] Times;

            internal void SetFormat(byte[] d, long o, long Size)
            {
                if (Video && Size >= 40)
                {
                    // BITMAPINFOHEADER: width, height, bit count and the compression FOURCC.
                    Width = BitConverter.ToInt32(d, (int)o + 4);
                    Height = Math.Abs(BitConverter.ToInt32(d, (int)o + 8));
                    string Code = Encoding.ASCII.GetString(d, (int)o + 16, 4);
                    Subtype = Code == "YUY2" ? MFVideoFormat_YUY2 : Code == "NV12" ? MFVideoFormat_NV12 : Guid.Empty;
                    Stride = Code == "NV12" ? Width : Width * 2;
                    FrameBytes = Code == "NV12" ? Stride * (Height + (Height + 1) / 2) : Stride * Height;
                }
                else if (Audio && Size >= 16)
                {
                    // WAVEFORMATEX: format tag, channels, sample rate, bytes per second, ...
                    FormatTag = BitConverter.ToUInt16(d, (int)o);
                    AvgBytes = BitConverter.ToInt32(d, (int)o + 8);
                    Subtype = FormatTag == 1 ? MFAudioFormat_PCM : Guid.Empty;
                }
            }

            /// <summary>
            /// The major type and subtype attributes, for a media type and for a player's item.
            /// </summary>
            internal int GetGUID(Guid Key, Guid* Value)
            {
                if (Key == MF_MT_MAJOR_TYPE)
                    *Value = Video ? MFMediaType_Video : MFMediaType_Audio;
                else if (Key == MF_MT_SUBTYPE)
                    *Value = Subtype;
                else
                    return MF_E_ATTRIBUTENOTFOUND;
                return S_OK;
            }

            internal void AddChunk(long Offset, long Size)
            {
                Offsets.Add(Offset);
                Sizes.Add(Size);
            }

            /// <summary>
            /// Checks what the stand-in carries and computes the chunk times.
            /// </summary>
            internal bool Complete()
            {
                if (Subtype == Guid.Empty || (Video && (Width <= 0 || Height <= 0 || Scale == 0 || Rate == 0)) || (Audio && AvgBytes <= 0))
                    return false;
                Times = new long[Offsets.Count + 1];
                long Bytes = 0;
                for (int i = 0; i < Offsets.Count; i++)
                {
                    if (Video && Sizes[i] < FrameBytes)
                        return false;
                    Bytes += Sizes[i];
                    Times[i + 1] = Video ? (i + 1) * 10000000L * Scale / Rate : Bytes * 10000000L / AvgBytes;
                }
                return true;
            }

            /// <summary>
            /// The chunk playing at Position (100 ns), or the chunk count when it is past the end.
            /// </summary>
            internal int ChunkAt(long Position)
            {
                int i = Array.BinarySearch(Times, Position);
                if (i < 0)
                    i = ~i - 1;
                return Math.Min(i, Offsets.Count);
            }
        }

        internal sealed class MFSourceReader
        {
            internal readonly MFMediaSource Source;
            internal readonly bool[] Selected;
            internal readonly int[] Next;

            internal MFSourceReader(MFMediaSource Source)
            {
                this.Source = Source;
                Selected = new bool[Source.Streams.Count];
                Next = new int[Source.Streams.Count];
                for (int i = 0; i < Selected.Length; i++)
                    Selected[i] = true;
            }

            /// <summary>
            /// The stream a reader index names (a number or FIRST_VIDEO/FIRST_AUDIO), or -1.
            /// </summary>
            internal int Find(uint Index)
            {
                var s = Source.Streams;
                for (int i = 0; i < s.Count; i++)
                    if (Index == i || (Index == MF_SOURCE_READER_FIRST_VIDEO_STREAM && s[i].Video) || (Index == MF_SOURCE_READER_FIRST_AUDIO_STREAM && s[i].Audio))
                        return i;
                return -1;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct IMFSourceReader
        {
            private IntPtr Handle;

            private MFSourceReader Self()
            {
                fixed (IMFSourceReader* p = &this) return NativeObject.Get<MFSourceReader>(p);
            }

            public int GetNativeMediaType(uint dwStreamIndex, uint dwMediaTypeIndex, IMFMediaType** ppMediaType)
            {
                MFSourceReader r = Self();
                int i = r.Find(dwStreamIndex);
                if (i < 0)
                    return MF_E_INVALIDSTREAMNUMBER;
                if (dwMediaTypeIndex != 0)
                    return MF_E_NO_MORE_TYPES;
                *ppMediaType = NativeObject.Create<IMFMediaType>(r.Source.Streams[i]);
                return S_OK;
            }

            /// <summary>
            /// Nothing is decoded, so the current type is the native one.
            /// </summary>
            public int GetCurrentMediaType(uint dwStreamIndex, IMFMediaType** ppMediaType)
            {
                return GetNativeMediaType(dwStreamIndex, 0, ppMediaType);
            }

            public int SetStreamSelection(uint dwStreamIndex, bool fSelected)
            {
                MFSourceReader r = Self();
                int i = r.Find(dwStreamIndex);
                if (dwStreamIndex == MF_SOURCE_READER_ALL_STREAMS)
                    for (int k = 0; k < r.Selected.Length; k++)
                        r.Selected[k] = fSelected;
                else if (i < 0)
                    return MF_E_INVALIDSTREAMNUMBER;
                else
                    r.Selected[i] = fSelected;
                return S_OK;
            }

            /// <summary>
            /// Only the source's MF_PD_DURATION is answered, and any other attribute or stream
            /// index gives MF_E_ATTRIBUTENOTFOUND; the real reader also reports the presentation
            /// descriptor's other attributes and each stream's attributes.
            /// </summary>
            public int GetPresentationAttribute(uint dwStreamIndex, in Guid guidAttribute, PROPVARIANT* pvarAttribute)
            {
                if (dwStreamIndex != MF_SOURCE_READER_MEDIASOURCE || guidAttribute != MF_PD_DURATION)
                    return MF_E_ATTRIBUTENOTFOUND;
                pvarAttribute->vt = VT_UI8;
                pvarAttribute->hVal = Self().Source.Duration;
                return S_OK;
            }

            /// <summary>
            /// Every frame is a key frame, so each stream goes to the chunk that plays at the position.
            /// </summary>
            public int SetCurrentPosition(in Guid guidTimeFormat, in PROPVARIANT varPosition)
            {
                if (guidTimeFormat != Guid.Empty || varPosition.vt != VT_I8 || varPosition.hVal < 0)
                    return E_INVALIDARG;
                MFSourceReader r = Self();
                for (int i = 0; i < r.Next.Length; i++)
                    r.Next[i] = r.Source.Streams[i].ChunkAt(varPosition.hVal);
                return S_OK;
            }

            /// <summary>
            /// dwControlFlags is ignored and every read is synchronous; the real reader acts on
            /// MF_SOURCE_READER_CONTROLF_DRAIN, and when a callback is set it returns at once and
            /// delivers the sample through OnReadSample.
            /// </summary>
            public int ReadSample(uint dwStreamIndex, uint dwControlFlags, uint* pdwActualStreamIndex, uint* pdwStreamFlags, long* pllTimestamp, IMFSample** ppSample)
            {
                MFSourceReader r = Self();
                int i = r.Find(dwStreamIndex);
                if (i < 0)
                    return MF_E_INVALIDSTREAMNUMBER;
                if (!r.Selected[i])
                    return MF_E_INVALIDREQUEST;
                MFStream s = r.Source.Streams[i];
                int n = r.Next[i];
                if (pdwActualStreamIndex != null)
                    *pdwActualStreamIndex = (uint)i;
                if (pdwStreamFlags != null)
                    *pdwStreamFlags = n < s.Offsets.Count ? 0 : MF_SOURCE_READERF_ENDOFSTREAM;
                *ppSample = null;
                if (n >= s.Offsets.Count)
                    return S_OK;
                var Sample = new MFSample { Data = new byte[s.Sizes[n]], Time = s.Times[n], Duration = s.Times[n + 1] - s.Times[n] };
                Buffer.BlockCopy(r.Source.Data, (int)s.Offsets[n], Sample.Data, 0, Sample.Data.Length);
                if (pllTimestamp != null)
                    *pllTimestamp = Sample.Time;
                *ppSample = NativeObject.Create<IMFSample>(Sample);
                r.Next[i] = n + 1;
                return S_OK;
            }

            public uint Release()
            {
                fixed (IMFSourceReader* p = &this) return NativeObject.Release(p);
            }
        }

        /// <summary>
        /// A media type: the attributes of one stream.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct IMFMediaType
        {
            private IntPtr Handle;

            private MFStream Self()
            {
                fixed (IMFMediaType* p = &this) return NativeObject.Get<MFStream>(p);
            }

            public int GetGUID(in Guid guidKey, Guid* pguidValue)
            {
                return Self().GetGUID(guidKey, pguidValue);
            }

            /// <summary>
            /// MF_MT_FRAME_SIZE is width in the high half and height in the low; MF_MT_FRAME_RATE is
            /// numerator high and denominator low.
            /// </summary>
            public int GetUINT64(in Guid guidKey, ulong* punValue)
            {
                MFStream s = Self();
                if (s.Video && guidKey == MF_MT_FRAME_SIZE)
                    *punValue = (ulong)s.Width << 32 | (uint)s.Height;
                else if (s.Video && guidKey == MF_MT_FRAME_RATE)
                    *punValue = (ulong)s.Rate << 32 | s.Scale;
                else
                    return MF_E_ATTRIBUTENOTFOUND;
                return S_OK;
            }

            public int GetUINT32(in Guid guidKey, uint* punValue)
            {
                MFStream s = Self();
                if (!s.Video || guidKey != MF_MT_DEFAULT_STRIDE)
                    return MF_E_ATTRIBUTENOTFOUND;
                *punValue = (uint)s.Stride;
                return S_OK;
            }

            public uint Release()
            {
                fixed (IMFMediaType* p = &this) return NativeObject.Release(p);
            }
        }

        internal sealed class MFSample
        {
            internal byte[] Data;
            internal long Time, Duration;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct IMFSample
        {
            private IntPtr Handle;

            private MFSample Self()
            {
                fixed (IMFSample* p = &this) return NativeObject.Get<MFSample>(p);
            }

            public int GetSampleDuration(long* phnsSampleDuration)
            {
                *phnsSampleDuration = Self().Duration;
                return S_OK;
            }

            /// <summary>
            /// A sample holds one buffer, so that buffer is handed out.
            /// </summary>
            public int ConvertToContiguousBuffer(IMFMediaBuffer** ppBuffer)
            {
                *ppBuffer = NativeObject.Create<IMFMediaBuffer>(new MFMediaBuffer { Data = Self().Data });
                return S_OK;
            }

            public uint Release()
            {
                fixed (IMFSample* p = &this) return NativeObject.Release(p);
            }
        }

        /// <summary>
        /// The sample's bytes; Lock pins them until Unlock.
        /// </summary>
        internal sealed class MFMediaBuffer : IDisposable
        {
            internal byte[] Data;
            internal GCHandle Pin;

            public void Dispose()
            {
                if (Pin.IsAllocated)
                    Pin.Free();
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct IMFMediaBuffer
        {
            private IntPtr Handle;

            private MFMediaBuffer Self()
            {
                fixed (IMFMediaBuffer* p = &this) return NativeObject.Get<MFMediaBuffer>(p);
            }

            public int Lock(byte** ppbBuffer, uint* pcbMaxLength, uint* pcbCurrentLength)
            {
                MFMediaBuffer b = Self();
                if (!b.Pin.IsAllocated)
                    b.Pin = GCHandle.Alloc(b.Data, GCHandleType.Pinned);
                *ppbBuffer = (byte*)b.Pin.AddrOfPinnedObject();
                if (pcbMaxLength != null)
                    *pcbMaxLength = (uint)b.Data.Length;
                if (pcbCurrentLength != null)
                    *pcbCurrentLength = (uint)b.Data.Length;
                return S_OK;
            }

            public int Unlock()
            {
                Self().Dispose();
                return S_OK;
            }

            public uint Release()
            {
                fixed (IMFMediaBuffer* p = &this) return NativeObject.Release(p);
            }
        }

        /// <summary>
        /// An asynchronous operation's result: its status, and a signal raised when it is handed
        /// back through MFInvokeCallback (the stand-in has no work queue to run a callback on).
        /// </summary>
        internal sealed class MFAsyncResult : IDisposable
        {
            internal int Status;
            internal readonly ManualResetEvent Invoked = new ManualResetEvent(false);

            public void Dispose()
            {
                Invoked.Close();
            }
        }

        /// <summary>
        /// punkObject, pCallback and punkState are not kept; a real result stores them, so its
        /// GetObject and GetState return them.
        /// </summary>
        internal static int MFCreateAsyncResult(void* punkObject, void* pCallback, void* punkState, IMFAsyncResult** ppAsyncResult)
        {
            *ppAsyncResult = NativeObject.Create<IMFAsyncResult>(new MFAsyncResult());
            return S_OK;
        }

        internal static int MFInvokeCallback(IMFAsyncResult* pAsyncResult)
        {
            NativeObject.Get<MFAsyncResult>(pAsyncResult).Invoked.Set();
            return S_OK;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct IMFAsyncResult
        {
            private IntPtr Handle;

            private MFAsyncResult Self()
            {
                fixed (IMFAsyncResult* p = &this) return NativeObject.Get<MFAsyncResult>(p);
            }

            public int SetStatus(int hrStatus)
            {
                Self().Status = hrStatus;
                return S_OK;
            }

            public uint Release()
            {
                fixed (IMFAsyncResult* p = &this) return NativeObject.Release(p);
            }
        }
    }
}
