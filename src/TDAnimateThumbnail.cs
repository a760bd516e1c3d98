/*
 * Wraps a WIC bitmap decoder in an open, measure, render and release cycle. OpenSource, from a
 * path or a TDMemoryPointer, first releases any earlier decoder. OpenDecoder then reads the frame
 * count, and either the single frame's size or the animation's logical size and pixel aspect; on
 * failure it resets everything. MakeFrameImage needs an open decoder: it sizes the shared
 * TDRenderTarget to that size, composes frame 0 over BackColor and copies the result into a caller
 * buffer. Release, the finalizer and Dispose each return the object to its empty state.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ZendeLor
{
    public partial class TDAnimateThumbnail : IDisposable
    {
        /// <summary>
        /// COM decoder pointer owned by this object; non-null only between a successful open and
        /// the next Release, and MakeFrameImage checks it before rendering.
        /// </summary>
        private unsafe IWICBitmapDecoder* pDecoder;
        private TDRenderTarget MyRenderTarget;

        private int MyFrameCount, MyWidth, MyHeight;
        private Single MyPixelAspectRatio;
        /// <summary>
        /// ARGB value used to clear the render target before frame 0 is drawn; Release leaves it
        /// unchanged, so it carries over to the next opened source.
        /// </summary>
        private uint MyBackColor;
        private TDFileType MyFileType;

        public Int32 FrameCount { get { return MyFrameCount; } }
        public Int32 Width { get { return MyWidth; } }
        public Int32 Height { get { return MyHeight; } }
        public Single PixelAspectRatio { get { return MyPixelAspectRatio; } }

        public uint BackColor { get { return MyBackColor; } set { MyBackColor = value; } }
        public TDFileType FileType { get { return MyFileType; } }

        //===============================================================================

        public TDAnimateThumbnail()
        {
            MyRenderTarget = new TDRenderTarget();
        }
        ~TDAnimateThumbnail()
        {
            Release();
        }
        //===============================================================================
        private unsafe void SetPixelAspectRatio(int PixelAspectRatio)
        {
            // Zero means no aspect information, so the ratio stays at the 0 set by Release and the
            // size is left untouched.
            if (PixelAspectRatio != 0)
            {
                float ratio, aspect;
                aspect = PixelAspectRatio;
                // The ratio is (value + 15) / 64: a stored value of 49 gives 1.0, and 33 gives
                // 0.75.
                ratio = System.Convert.ToSingle((aspect + 15) * 0.015625f);
                MyPixelAspectRatio = ratio;

                // The branch tests the stored value, not the ratio, so any value above 1 divides
                // the height. With 33 and a 300-pixel height, 300 / 0.75 gives 400. A value of 1
                // gives ratio 0.25 and scales the width to a quarter.
                if (aspect > 1.0f)
                    MyHeight = System.Convert.ToInt32(MyHeight / ratio);
                else
                    MyWidth = System.Convert.ToInt32(MyWidth * ratio);
            }
        }

        /// <summary>
        /// Opens a picture or an animation from a file, as TDAnimatePlayer does.
        /// </summary>
        public unsafe bool OpenSource(string FilePath)
        {
            Release();
            // The path is copied to unmanaged UTF-16 memory and freed as soon as Open returns.
            IntPtr path = Marshal.StringToHGlobalUni(FilePath);
            pDecoder = TDAnimateDecoder.Open((char*)path.ToPointer());
            Marshal.FreeHGlobal(path);
            return OpenDecoder();
        }

        public unsafe bool OpenSource(TDMemoryPointer Memory)
        {
            Release();
            if (Memory.pMem == null) return false;
            pDecoder = TDAnimateDecoder.Open(Memory);
            return OpenDecoder();
        }

        /// <summary>
        /// Reads the frame count, then the size of a still picture or the logical screen size and
        /// aspect of an animation; releases all on failure.
        /// </summary>
        private unsafe bool OpenDecoder()
        {
            int loop, aspect;
            if (pDecoder != null && TDAnimateDecoder.GetFrameCount(pDecoder, out MyFrameCount))
            {
                // A single frame is treated as a still picture and only its frame size is read; a
                // count of 0, or any failed query, falls through to Release.
                if (MyFrameCount == 1 && TDAnimateDecoder.GetFrameSize(pDecoder, out MyWidth, out MyHeight))
                {
                    MyFileType = TDFileType.Picture;
                    return true;
                }
                // The loop count is read but not kept; the aspect value then adjusts the logical
                // size just read.
                if (MyFrameCount > 1 && TDAnimateDecoder.GetFrameInfo(pDecoder, out MyWidth, out MyHeight, out loop, out aspect))
                {
                    SetPixelAspectRatio(aspect);
                    MyFileType = TDFileType.Animate;
                    return true;
                }
            }
            Release();
            return false;
        }

        /// <summary>
        /// Draws the first frame over BackColor, scaled into DestRectF of a 32-bit buffer.
        /// </summary>
        public unsafe bool MakeFrameImage(IntPtr Memory, int MemoryWidth, int MemoryHeight, RectangleF DestRectF)
        {
            Rectangle rect;
            TDAnimateDisposal disposal;
            long delay;
            // Resizing on every call matches the render target to the current source's logical
            // size; no open decoder or a failed resize returns false.
            if (pDecoder == null || !MyRenderTarget.Resize(MyWidth, MyHeight))
            {
                return false;
            }
            // Only frame 0 is rendered. Of its offset rectangle, disposal and delay, only the
            // rectangle is used, mapped onto the canvas by ToCanvas.
            IWICBitmapFrameDecode* pFrame = TDAnimateDecoder.GetFrame(pDecoder, 0, out rect, out disposal, out delay);
            if (pFrame == null)
            {
                return false;
            }
            MyRenderTarget.Clear(MyBackColor);
            bool result = MyRenderTarget.DrawFrame(pFrame, TDAnimateDecoder.ToCanvas(pDecoder, rect, MyWidth, MyHeight));
            // The frame is released as soon as it has been drawn, whether drawing succeeded or
            // not.
            pFrame->Release();
            using (TDVideoPosition position = new TDVideoPosition(2560))
            {
                // A failed draw short-circuits, so nothing is copied into Memory; the source
                // rectangle is the whole logical canvas, scaled into DestRectF.
                return result && MyRenderTarget.MakeFrameImage(position, Memory, MemoryWidth, MemoryHeight, DestRectF, new RectangleF(0, 0, MyWidth, MyHeight));
            }
        }

        public unsafe void Release()
        {
            if (pDecoder != null)
            {
                pDecoder->Release();
                pDecoder = null;
            }
            MyRenderTarget.Release();
            MyFrameCount = 0;
            MyWidth = 0;
            MyHeight = 0;
            MyPixelAspectRatio = 0;
            MyFileType = TDFileType.Unknown;
        }

        #region "IDisposable Support"

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptionsAttribute]
        protected virtual void Dispose(bool disposing)
        {
            // Both branches release in the same way; GC.SuppressFinalize in Dispose stops the
            // finalizer from repeating it.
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
        #endregion
    }
}
