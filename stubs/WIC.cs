// Stand-in for WIC, the Windows Imaging Component. It decodes GIF for real: the logical screen, the
// pixel aspect byte, the NETSCAPE2.0 loop count, and per frame the graphic control extension's
// delay, disposal and transparency, the image descriptor's rectangle, palettes, LZW and
// interlacing, into 32-bit BGRA frames. Any other single picture is handed on to System.Drawing.
// A WIC bitmap is a 32-bit pixel buffer. Its types are unmanaged structs over managed objects (see
// NativeObject.cs), with only the members the library calls; they return HRESULTs as ints.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZendeLor
{
    /// <summary>
    /// 32-bit BGRA pixels (0xAARRGGBB values), with the metadata a decoded frame carries.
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
    /// The imaging factory's creating functions.
    /// </summary>
    internal static unsafe class WICImagingFactory
    {
        internal const int E_INVALIDARG = unchecked((int)0x80070057);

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
    }

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct IWICBitmap
    {
        private IntPtr Handle;

        public uint Release()
        {
            fixed (IWICBitmap* p = &this)
            {
                return NativeObject.Release(p);
            }
        }
    }
}
