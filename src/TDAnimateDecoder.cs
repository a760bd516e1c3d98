using System.Drawing;

namespace ZendeLor
{
    /// <summary>
    /// What TDGifPlayer, TDAnimatePlayer and TDAnimateThumbnail share: a WIC decoder opened over
    /// memory or a file, its frame count, sizes, loop count and aspect, and each frame's metadata.
    /// </summary>
    internal static unsafe class TDAnimateDecoder
    {
        /// <summary>
        /// A decoder over the memory, or null when it holds no picture.
        /// </summary>
        internal static IWICBitmapDecoder* Open(TDMemoryPointer Memory)
        {
            IWICBitmapDecoder* pDecoder;
            if (WICImagingFactory.CreateDecoderFromStream(Memory.pMem, Memory.MyByteSize, &pDecoder) < 0)
            {
                return null;
            }
            return pDecoder;
        }

        internal static IWICBitmapDecoder* Open(char* Path)
        {
            IWICBitmapDecoder* pDecoder;
            if (WICImagingFactory.CreateDecoderFromFilename(Path, &pDecoder) < 0)
            {
                return null;
            }
            return pDecoder;
        }

        internal static bool GetFrameCount(IWICBitmapDecoder* pDecoder, out int FrameCount)
        {
            uint count = 0;
            bool result = pDecoder->GetFrameCount(&count) >= 0 && count > 0;
            FrameCount = (int)count;
            return result;
        }

        /// <summary>
        /// The size of the first frame, for a still picture.
        /// </summary>
        internal static bool GetFrameSize(IWICBitmapDecoder* pDecoder, out int Width, out int Height)
        {
            Rectangle rect;
            TDAnimateDisposal disposal;
            long delay;
            IWICBitmapFrameDecode* pFrame = GetFrame(pDecoder, 0, out rect, out disposal, out delay);
            Width = rect.Width;
            Height = rect.Height;
            if (pFrame == null)
            {
                return false;
            }
            pFrame->Release();
            return true;
        }

        /// <summary>
        /// The logical screen size, the loop count (1, played once, without a NETSCAPE2.0 block)
        /// and the pixel aspect byte.
        /// </summary>
        internal static bool GetFrameInfo(IWICBitmapDecoder* pDecoder, out int Width, out int Height, out int LoopCount, out int PixelAspectRatio)
        {
            int width = 0, height = 0, loop = 1, aspect = 0;
            bool result = pDecoder->GetMetadataByName("/logscrdesc/Width", &width) >= 0 &&
                pDecoder->GetMetadataByName("/logscrdesc/Height", &height) >= 0 && width > 0 && height > 0;
            pDecoder->GetMetadataByName("/logscrdesc/PixelAspectRatio", &aspect);
            pDecoder->GetMetadataByName("/appext/Data", &loop);
            Width = width;
            Height = height;
            LoopCount = loop;
            PixelAspectRatio = aspect;
            return result;
        }

        /// <summary>
        /// Rect moved from the logical screen onto a Width x Height canvas, which the pixel aspect
        /// may have stretched; a picture without a logical screen keeps its rectangle.
        /// </summary>
        internal static RectangleF ToCanvas(IWICBitmapDecoder* pDecoder, Rectangle Rect, int Width, int Height)
        {
            int width, height, loop, aspect;
            if (!GetFrameInfo(pDecoder, out width, out height, out loop, out aspect))
            {
                return Rect;
            }
            return Scale(Rect, new SizeF(width, height), new SizeF(Width, Height));
        }

        /// <summary>
        /// Rect on a From-sized area moved onto a To-sized one.
        /// </summary>
        internal static RectangleF Scale(RectangleF Rect, SizeF From, SizeF To)
        {
            float x = To.Width / From.Width, y = To.Height / From.Height;
            return new RectangleF(Rect.X * x, Rect.Y * y, Rect.Width * x, Rect.Height * y);
        }

        /// <summary>
        /// Frame Index, with its rectangle on the logical screen, its disposal and its delay in
        /// ticks (1/100 s in the file); null when it can't be had. The caller releases it.
        /// </summary>
        internal static IWICBitmapFrameDecode* GetFrame(IWICBitmapDecoder* pDecoder, int Index, out Rectangle Rect, out TDAnimateDisposal Disposal, out long Delay)
        {
            IWICBitmapFrameDecode* pFrame;
            uint width = 0, height = 0;
            int left = 0, top = 0, disposal = 0, delay = 0;
            if (pDecoder->GetFrame((uint)Index, &pFrame) < 0)
            {
                pFrame = null;
            }
            else
            { // a picture that is no GIF has no metadata
                pFrame->GetSize(&width, &height);
                pFrame->GetMetadataByName("/imgdesc/Left", &left);
                pFrame->GetMetadataByName("/imgdesc/Top", &top);
                pFrame->GetMetadataByName("/grctlext/Disposal", &disposal);
                pFrame->GetMetadataByName("/grctlext/Delay", &delay);
            }
            Rect = new Rectangle(left, top, (int)width, (int)height);
            Disposal = (TDAnimateDisposal)disposal;
            Delay = delay * 100000L;
            return pFrame;
        }
    }
}
