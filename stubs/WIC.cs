// Stand-in for WIC, the Windows Imaging Component. It decodes GIF for real: the logical screen, the
// pixel aspect byte, the NETSCAPE2.0 loop count, and per frame the graphic control extension's
// delay, disposal and transparency, the image descriptor's rectangle, palettes, LZW and
// interlacing, into 32-bit BGRA frames. Any other single picture is handed on to System.Drawing.
// A WIC bitmap is a 32-bit pixel buffer. Its types are unmanaged structs over managed objects (see
// NativeObject.cs), with only the members the library calls; they return HRESULTs as ints.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ZendeLor
{
    /// <summary>
    /// 32-bit BGRA pixels (0xAARRGGBB values), with the metadata of a decoded frame or decoder.
    /// </summary>
    internal sealed class WICPixels
    {
        internal readonly int Width, Height;
        internal readonly uint[] Pixels;
        internal readonly Dictionary<string, int> Metadata = new Dictionary<string, int>();

        internal WICPixels(int Width, int Height)
        {
            this.Width = Width;
            this.Height = Height;
            Pixels = new uint[Width * Height];
        }
    }

    /// <summary>
    /// A decoder's frames, and its own metadata (logical screen and loop count) in Metadata.
    /// </summary>
    internal sealed class WICDecoder
    {
        internal readonly List<WICPixels> Frames = new List<WICPixels>();
        internal readonly Dictionary<string, int> Metadata = new Dictionary<string, int>();
    }

    /// <summary>
    /// The imaging factory's creating functions.
    /// </summary>
    internal static unsafe class WICImagingFactory
    {
        internal const int E_INVALIDARG = unchecked((int)0x80070057);
        internal const int WINCODEC_ERR_BADIMAGE = unchecked((int)0x88982F60);
        internal const int WINCODEC_ERR_PROPERTYNOTFOUND = unchecked((int)0x88982F40);

        /// <summary>
        /// A decoder over Size bytes at pMemory (the real call takes an IStream).
        /// </summary>
        internal static int CreateDecoderFromStream(byte* pMemory, long Size, IWICBitmapDecoder** ppDecoder)
        {
            *ppDecoder = null;
            if (pMemory == null || Size < 1 || Size > int.MaxValue)
            {
                return E_INVALIDARG;
            }
            byte[] data = new byte[Size];
            Marshal.Copy(new IntPtr(pMemory), data, 0, (int)Size);
            return CreateDecoder(data, ppDecoder);
        }

        internal static int CreateDecoderFromFilename(char* Path, IWICBitmapDecoder** ppDecoder)
        {
            *ppDecoder = null;
            byte[] data;
            try
            {
                data = File.ReadAllBytes(new string(Path));
            }
            catch (Exception e)
            {
                return e.HResult;
            }
            return CreateDecoder(data, ppDecoder);
        }

        private static int CreateDecoder(byte[] Data, IWICBitmapDecoder** ppDecoder)
        {
            WICDecoder decoder = new WICDecoder();
            try
            {
                string signature = Encoding.ASCII.GetString(Data, 0, Math.Min(6, Data.Length));
                if (signature == "GIF87a" || signature == "GIF89a")
                {
                    ReadGif(Data, decoder);
                }
                else
                {
                    decoder.Frames.Add(ReadPicture(Data));
                }
            }
            catch (Exception)
            {
                return WINCODEC_ERR_BADIMAGE;
            }
            if (decoder.Frames.Count == 0)
            {
                return WINCODEC_ERR_BADIMAGE;
            }
            *ppDecoder = NativeObject.Create<IWICBitmapDecoder>(decoder);
            return 0;
        }

        private static WICPixels ReadPicture(byte[] Data)
        {
            using (Bitmap bitmap = new Bitmap(new MemoryStream(Data)))
            {
                WICPixels frame = new WICPixels(bitmap.Width, bitmap.Height);
                BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, frame.Width, frame.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                fixed (uint* p = frame.Pixels)
                {
                    long size = frame.Pixels.LongLength * 4;
                    Buffer.MemoryCopy(bits.Scan0.ToPointer(), p, size, size);
                }
                bitmap.UnlockBits(bits);
                return frame;
            }
        }

        private static uint[] ReadPalette(byte[] d, ref int p, int Flags)
        {
            uint[] palette = new uint[256];
            int count = 2 << (Flags & 7);
            for (int i = 0; i < count; i++, p += 3)
            {
                palette[i] = 0xFF000000u | (uint)(d[p] << 16 | d[p + 1] << 8 | d[p + 2]);
            }
            return palette;
        }

        /// <summary>
        /// The data sub-blocks from p to their zero terminator, joined; p ends past the terminator.
        /// </summary>
        private static byte[] ReadBlocks(byte[] d, ref int p)
        {
            MemoryStream blocks = new MemoryStream();
            while (d[p] != 0)
            {
                blocks.Write(d, p + 1, d[p]);
                p += d[p] + 1;
            }
            p++;
            return blocks.ToArray();
        }

        private static void ReadGif(byte[] d, WICDecoder Decoder)
        {
            Decoder.Metadata["/logscrdesc/Width"] = d[6] | d[7] << 8;
            Decoder.Metadata["/logscrdesc/Height"] = d[8] | d[9] << 8;
            Decoder.Metadata["/logscrdesc/PixelAspectRatio"] = d[12];
            int p = 13;
            uint[] global = (d[10] & 0x80) != 0 ? ReadPalette(d, ref p, d[10]) : new uint[256];
            int delay = 0, disposal = 0, transparent = -1;
            while (p < d.Length && d[p] != 0x3B)
            {
                if (d[p] == 0x21)
                {
                    int label = d[p + 1];
                    p += 2;
                    byte[] data = ReadBlocks(d, ref p);
                    if (label == 0xF9 && data.Length >= 4)
                    { // graphic control extension, for the next image
                        disposal = (data[0] >> 2) & 7;
                        delay = data[1] | data[2] << 8;
                        transparent = (data[0] & 1) != 0 ? data[3] : -1;
                    }
                    else if (label == 0xFF && data.Length >= 14 && Encoding.ASCII.GetString(data, 0, 11) == "NETSCAPE2.0" && data[11] == 1)
                    {
                        Decoder.Metadata["/appext/Data"] = data[12] | data[13] << 8;
                    }
                    continue;
                }
                if (d[p] != 0x2C)
                {
                    throw new InvalidDataException();
                }
                WICPixels frame = new WICPixels(d[p + 5] | d[p + 6] << 8, d[p + 7] | d[p + 8] << 8);
                frame.Metadata["/imgdesc/Left"] = d[p + 1] | d[p + 2] << 8;
                frame.Metadata["/imgdesc/Top"] = d[p + 3] | d[p + 4] << 8;
                frame.Metadata["/grctlext/Delay"] = delay;
                frame.Metadata["/grctlext/Disposal"] = disposal;
                int flags = d[p + 9];
                p += 10;
                uint[] palette = (flags & 0x80) != 0 ? ReadPalette(d, ref p, flags) : global;
                int minimum = d[p++];
                byte[] index = DecodeLzw(ReadBlocks(d, ref p), minimum, frame.Pixels.Length);
                // Interlaced rows come in four passes: every 8th from 0, every 8th from 4, every
                // 4th from 2, every 2nd from 1.
                bool interlaced = (flags & 0x40) != 0;
                int[] start = { 0, 4, 2, 1 }, step = { 8, 8, 4, 2 };
                int n = 0;
                for (int pass = 0; pass < (interlaced ? 4 : 1); pass++)
                {
                    for (int y = interlaced ? start[pass] : 0; y < frame.Height; y += interlaced ? step[pass] : 1)
                    {
                        for (int x = 0; x < frame.Width; x++, n++)
                        {
                            frame.Pixels[y * frame.Width + x] = index[n] == transparent ? 0u : palette[index[n]];
                        }
                    }
                }
                Decoder.Frames.Add(frame);
                delay = 0;
                disposal = 0;
                transparent = -1;
            }
        }

        /// <summary>
        /// GIF's variable-length LZW: Count colour indices (0 past the end of the data).
        /// </summary>
        private static byte[] DecodeLzw(byte[] Data, int Minimum, int Count)
        {
            byte[] output = new byte[Count];
            short[] prefix = new short[4096];
            byte[] suffix = new byte[4096];
            byte[] stack = new byte[4097];
            int clear = 1 << Minimum, size = Minimum + 1, next = clear + 2, old = -1, n = 0, bits = 0, buffer = 0;
            byte first = 0;
            for (int i = 0; i < Data.Length && n < Count; i++)
            {
                buffer |= Data[i] << bits;
                for (bits += 8; bits >= size && n < Count; )
                {
                    int code = buffer & ((1 << size) - 1);
                    buffer >>= size;
                    bits -= size;
                    if (code == clear)
                    {
                        size = Minimum + 1;
                        next = clear + 2;
                        old = -1;
                        continue;
                    }
                    if (code == clear + 1)
                    {
                        return output;
                    }
                    if (old < 0)
                    {
                        output[n++] = first = (byte)code;
                        old = code;
                        continue;
                    }
                    int top = 0, c = code;
                    if (code >= next)
                    { // the code being defined: the old string and its own first index
                        stack[top++] = first;
                        c = old;
                    }
                    for (; c >= clear; c = prefix[c])
                    {
                        stack[top++] = suffix[c];
                    }
                    stack[top++] = first = (byte)c;
                    while (top > 0 && n < Count)
                    {
                        output[n++] = stack[--top];
                    }
                    if (next < 4096)
                    {
                        prefix[next] = (short)old;
                        suffix[next] = first;
                        if (++next == 1 << size && size < 12)
                        {
                            size++;
                        }
                    }
                    old = code;
                }
            }
            return output;
        }

        /// <summary>
        /// A Width x Height 32-bit bitmap, cleared to 0.
        /// </summary>
        internal static int CreateBitmap(uint Width, uint Height, IWICBitmap** ppBitmap)
        {
            *ppBitmap = null;
            if (Width == 0 || Height == 0)
            {
                return E_INVALIDARG;
            }
            *ppBitmap = NativeObject.Create<IWICBitmap>(new WICPixels((int)Width, (int)Height));
            return 0;
        }

        /// <summary>
        /// Reads a metadata item as an int (the real call gives a PROPVARIANT); a missing item
        /// leaves *pValue as it was.
        /// </summary>
        internal static int GetMetadataByName(Dictionary<string, int> Metadata, string Name, int* pValue)
        {
            int value;
            if (!Metadata.TryGetValue(Name, out value))
            {
                return WINCODEC_ERR_PROPERTYNOTFOUND;
            }
            *pValue = value;
            return 0;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct IWICBitmapDecoder
    {
        private IntPtr Handle;

        private WICDecoder Self
        {
            get { return (WICDecoder)GCHandle.FromIntPtr(Handle).Target; }
        }

        public int GetFrameCount(uint* pCount)
        {
            *pCount = (uint)Self.Frames.Count;
            return 0;
        }

        public int GetFrame(uint Index, IWICBitmapFrameDecode** ppFrame)
        {
            *ppFrame = null;
            if (Index >= Self.Frames.Count)
            {
                return WICImagingFactory.E_INVALIDARG;
            }
            *ppFrame = NativeObject.Create<IWICBitmapFrameDecode>(Self.Frames[(int)Index]);
            return 0;
        }

        /// <summary>
        /// Names: /logscrdesc/Width, /logscrdesc/Height, /logscrdesc/PixelAspectRatio and, with a
        /// NETSCAPE2.0 block, /appext/Data (here its loop count).
        /// </summary>
        public int GetMetadataByName(string Name, int* pValue)
        {
            return WICImagingFactory.GetMetadataByName(Self.Metadata, Name, pValue);
        }

        public uint Release()
        {
            fixed (IWICBitmapDecoder* p = &this)
            {
                return NativeObject.Release(p);
            }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct IWICBitmapFrameDecode
    {
        private IntPtr Handle;

        internal WICPixels Self
        {
            get { return (WICPixels)GCHandle.FromIntPtr(Handle).Target; }
        }

        public int GetSize(uint* pWidth, uint* pHeight)
        {
            *pWidth = (uint)Self.Width;
            *pHeight = (uint)Self.Height;
            return 0;
        }

        /// <summary>
        /// Names (GIF frames only): /imgdesc/Left, /imgdesc/Top, /grctlext/Delay (1/100 s) and
        /// /grctlext/Disposal. The real call goes through a metadata query reader.
        /// </summary>
        public int GetMetadataByName(string Name, int* pValue)
        {
            return WICImagingFactory.GetMetadataByName(Self.Metadata, Name, pValue);
        }

        /// <summary>
        /// Copies the whole frame, rows Stride bytes apart, into pBuffer.
        /// </summary>
        public int CopyPixels(uint Stride, uint BufferSize, byte* pBuffer)
        {
            WICPixels frame = Self;
            if (Stride < frame.Width * 4 || BufferSize < (long)Stride * (frame.Height - 1) + frame.Width * 4)
            {
                return WICImagingFactory.E_INVALIDARG;
            }
            fixed (uint* p = frame.Pixels)
            {
                for (int y = 0; y < frame.Height; y++)
                {
                    Buffer.MemoryCopy(p + y * frame.Width, pBuffer + y * Stride, frame.Width * 4, frame.Width * 4);
                }
            }
            return 0;
        }

        public uint Release()
        {
            fixed (IWICBitmapFrameDecode* p = &this)
            {
                return NativeObject.Release(p);
            }
        }
    }

    /// <summary>
    /// A WIC bitmap: a 32-bit pixel buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct IWICBitmap
    {
        private IntPtr Handle;

        /// <summary>
        /// Locks the whole bitmap; the lock's GetDataPointer gives its pixels until it is released.
        /// </summary>
        public int Lock(IWICBitmapLock** ppLock)
        {
            *ppLock = NativeObject.Create<IWICBitmapLock>(new WICBitmapLock(GCHandle.Alloc(((WICPixels)GCHandle.FromIntPtr(Handle).Target).Pixels, GCHandleType.Pinned)));
            return 0;
        }

        public uint Release()
        {
            fixed (IWICBitmap* p = &this)
            {
                return NativeObject.Release(p);
            }
        }
    }

    /// <summary>
    /// Keeps a bitmap's pixels pinned while locked.
    /// </summary>
    internal sealed class WICBitmapLock : IDisposable
    {
        internal GCHandle Pin;

        internal WICBitmapLock(GCHandle Pin)
        {
            this.Pin = Pin;
        }

        public void Dispose()
        {
            Pin.Free();
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct IWICBitmapLock
    {
        private IntPtr Handle;

        public int GetDataPointer(uint* pSize, byte** ppData)
        {
            GCHandle pin = ((WICBitmapLock)GCHandle.FromIntPtr(Handle).Target).Pin;
            *pSize = (uint)((uint[])pin.Target).Length * 4;
            *ppData = (byte*)pin.AddrOfPinnedObject();
            return 0;
        }

        public uint Release()
        {
            fixed (IWICBitmapLock* p = &this)
            {
                return NativeObject.Release(p);
            }
        }
    }
}
