// Stand-in for Direct2D, a renderer: no drawing device here. Its types are unmanaged structs
// over managed objects (see NativeObject.cs), with only the members the library calls. A render
// target draws into a WIC bitmap's 32-bit pixels (see WIC.cs).
using System;
using System.Runtime.InteropServices;

namespace ZendeLor
{
    /// <summary>
    /// A Direct2D bitmap: a 32-bit pixel buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct ID2D1Bitmap
    {
        private IntPtr Handle;

        public uint Release()
        {
            fixed (ID2D1Bitmap* p = &this)
            {
                return NativeObject.Release(p);
            }
        }
    }

    /// <summary>
    /// The factory's creating function.
    /// </summary>
    internal static unsafe class D2D1
    {
        /// <summary>
        /// A render target that draws into the pixels of pTarget.
        /// </summary>
        internal static int CreateWicBitmapRenderTarget(IWICBitmap* pTarget, ID2D1RenderTarget** ppRenderTarget)
        {
            *ppRenderTarget = NativeObject.Create<ID2D1RenderTarget>(new D2D1RenderTarget { Target = NativeObject.Get<WICPixels>(pTarget) });
            return 0;
        }
    }

    internal sealed class D2D1RenderTarget
    {
        internal WICPixels Target;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct ID2D1RenderTarget
    {
        private IntPtr Handle;

        private D2D1RenderTarget Self
        {
            get { return (D2D1RenderTarget)GCHandle.FromIntPtr(Handle).Target; }
        }

        /// <summary>
        /// Sets every pixel to Color, 0xAARRGGBB (the real call takes a D2D1_COLOR_F).
        /// </summary>
        public void Clear(uint Color)
        {
            uint[] pixels = Self.Target.Pixels;
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = Color;
            }
        }

        public uint Release()
        {
            fixed (ID2D1RenderTarget* p = &this)
            {
                return NativeObject.Release(p);
            }
        }
    }
}
