// Stand-in for Direct2D, a renderer: no drawing device here. Its types are unmanaged structs
// over managed objects (see NativeObject.cs), with only the members the library calls. A render
// target draws into a WIC bitmap's 32-bit pixels (see WIC.cs).
using System;
using System.Drawing;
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
            WICPixels target = NativeObject.Get<WICPixels>(pTarget);
            *ppRenderTarget = NativeObject.Create<ID2D1RenderTarget>(new D2D1RenderTarget { Target = target, Clip = new Rectangle(0, 0, target.Width, target.Height) });
            return 0;
        }
    }

    internal sealed class D2D1RenderTarget
    {
        internal WICPixels Target;
        /// <summary>
        /// The axis-aligned clip, or the whole target.
        /// </summary>
        internal Rectangle Clip;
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
        /// Sets every pixel inside the clip to Color, 0xAARRGGBB (the real call takes a
        /// D2D1_COLOR_F).
        /// </summary>
        public void Clear(uint Color)
        {
            D2D1RenderTarget target = Self;
            Rectangle clip = target.Clip;
            for (int y = clip.Top; y < clip.Bottom; y++)
            {
                for (int x = clip.Left; x < clip.Right; x++)
                {
                    target.Target.Pixels[y * target.Target.Width + x] = Color;
                }
            }
        }

        /// <summary>
        /// Clear and DrawBitmap touch only Rect until PopAxisAlignedClip.
        /// </summary>
        public void PushAxisAlignedClip(RectangleF Rect)
        {
            D2D1RenderTarget target = Self;
            target.Clip = Rectangle.Intersect(target.Clip, Rectangle.Round(Rect));
        }

        public void PopAxisAlignedClip()
        {
            D2D1RenderTarget target = Self;
            target.Clip = new Rectangle(0, 0, target.Target.Width, target.Target.Height);
        }

        /// <summary>
        /// A Direct2D bitmap holding a copy of the frame's pixels.
        /// </summary>
        public int CreateBitmapFromWicBitmap(IWICBitmapFrameDecode* pSource, ID2D1Bitmap** ppBitmap)
        {
            WICPixels source = pSource->Self;
            WICPixels bitmap = new WICPixels(source.Width, source.Height);
            Array.Copy(source.Pixels, bitmap.Pixels, source.Pixels.Length);
            *ppBitmap = NativeObject.Create<ID2D1Bitmap>(bitmap);
            return 0;
        }

        /// <summary>
        /// Draws the bitmap stretched (nearest pixel) into Dest, clipped, blending source-over by
        /// its alpha: colour (src * a + dst * (255 - a)) / 255, alpha a + dstA * (255 - a) / 255.
        /// </summary>
        public void DrawBitmap(ID2D1Bitmap* pBitmap, RectangleF Dest)
        {
            D2D1RenderTarget target = Self;
            WICPixels bitmap = NativeObject.Get<WICPixels>(pBitmap);
            Rectangle dest = Rectangle.Round(Dest);
            Rectangle clip = Rectangle.Intersect(target.Clip, dest);
            for (int y = clip.Top; y < clip.Bottom; y++)
            {
                for (int x = clip.Left; x < clip.Right; x++)
                {
                    uint src = bitmap.Pixels[(y - dest.Y) * bitmap.Height / dest.Height * bitmap.Width + (x - dest.X) * bitmap.Width / dest.Width];
                    uint a = src >> 24;
                    ref uint dst = ref target.Target.Pixels[y * target.Target.Width + x];
                    uint result = (a + (dst >> 24) * (255 - a) / 255) << 24;
                    for (int shift = 0; shift < 24; shift += 8)
                    {
                        result |= (((src >> shift) & 0xFF) * a + ((dst >> shift) & 0xFF) * (255 - a)) / 255 << shift;
                    }
                    dst = result;
                }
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
