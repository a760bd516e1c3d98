using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ZendeLor
{
    public class TDRenderTarget : IDisposable
    {
        internal unsafe ID2D1RenderTarget* pRenderTarget;
        internal unsafe IWICBitmap* pBitmap;
        internal Int32 MyWidth;
        internal Int32 MyHeight;

        public Int32 Width
        {
            get
            {
                return MyWidth;
            }
        }
        public Int32 Height
        {
            get
            {
                return MyHeight;
            }
        }

        /// <summary>
        /// Width and height are set only through Resize; the parameterless constructor leaves both
        /// pointers unset and both sizes at 0.
        /// </summary>
        public TDRenderTarget(Int32 Width, Int32 Height)
        {
            Resize(Width, Height);
        }
        public TDRenderTarget()
        {
        }
        private void ReleaseOnDispose()
        {
            Release();
        }
        private void ReleaseOnFinalize()
        {
            Release();
        }

        /// <summary>
        /// Both branches call Release, so disposal and finalization behave the same way.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Release();

            }
            else
            {
                Release();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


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

        /// <summary>
        /// Draws a decoded frame over the canvas at Rect (source-over); false without a canvas.
        /// </summary>
        internal unsafe bool DrawFrame(IWICBitmapFrameDecode* pFrame, RectangleF Rect)
        {
            ID2D1Bitmap* bitmap;
            if (pRenderTarget == null || pRenderTarget->CreateBitmapFromWicBitmap(pFrame, &bitmap) < 0)
            {
                return false;
            }
            pRenderTarget->DrawBitmap(bitmap, Rect);
            bitmap->Release();
            return true;
        }

        /// <summary>
        /// Draws SourceRectF of the canvas into DestRectF of a caller's 32-bit buffer through
        /// ZendeLorGraphics.DrawImageQuality; false without a canvas.
        /// </summary>
        internal unsafe bool MakeFrameImage(TDVideoPosition Position, IntPtr Memory, int MemoryWidth, int MemoryHeight, RectangleF DestRectF, RectangleF SourceRectF)
        {
            IWICBitmapLock* pLock;
            uint size;
            byte* pData;
            if (pBitmap == null || pBitmap->Lock(&pLock) < 0)
            {
                return false;
            }
            pLock->GetDataPointer(&size, &pData);
            ZendeLorGraphics.DrawImageQuality(Position, new IntPtr(pData), MyWidth, MyWidth, MyHeight, SourceRectF, Memory, MemoryWidth, MemoryHeight, DestRectF);
            pLock->Release();
            return true;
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
