using System;

namespace ZendeLor
{
    public partial class TDRenderTarget
    {
        /// <summary>
        /// Makes a new Width x Height canvas, a WIC bitmap with a Direct2D render target over it,
        /// in place of the old one; false (and no canvas) when either can't be had.
        /// </summary>
        public unsafe bool Resize(Int32 Width, Int32 Height)
        {
            IWICBitmap* bitmap;
            ID2D1RenderTarget* target;
            Release();
            if (Width < 1 || Height < 1 || WICImagingFactory.CreateBitmap((uint)Width, (uint)Height, &bitmap) < 0)
            {
                return false;
            }
            pBitmap = bitmap;
            if (D2D1.CreateWicBitmapRenderTarget(bitmap, &target) < 0)
            {
                Release();
                return false;
            }
            pRenderTarget = target;
            MyWidth = Width;
            MyHeight = Height;
            return true;
        }

        /// <summary>
        /// Fills the canvas with Color (0xAARRGGBB).
        /// </summary>
        public unsafe void Clear(uint Color)
        {
            if (pRenderTarget != null)
            {
                pRenderTarget->Clear(Color);
            }
        }

        /// <summary>
        /// Removes everything drawn: the canvas becomes transparent.
        /// </summary>
        public void Remove()
        {
            Clear(0);
        }

        public unsafe void Release()
        {
            if (pRenderTarget != null)
            {
                pRenderTarget->Release();
                pRenderTarget = null;
            }
            if (pBitmap != null)
            {
                pBitmap->Release();
                pBitmap = null;
            }
            MyWidth = 0;
            MyHeight = 0;
        }
    }
}
