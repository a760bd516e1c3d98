/*
 * Decodes an image with System.Drawing from a memory block, a TDMemoryPointer or a file path, and
 * records its size, its TDFileType (GIF as Animate, icon as Icon, otherwise Picture) and whether
 * its pixel format has alpha. Each OpenSource first calls Release, and an open that returns false
 * leaves no bitmap, so the MakeImage family returns false until an open succeeds. The draw methods
 * wrap the caller's memory in a temporary Bitmap, draw through a Graphics, dispose it, then lock
 * and unlock the bits so libgdiplus writes back. CopyImage needs no open image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ZendeLor
{
    public class TDImageThumbnail : IDisposable
    {
        /// <summary>
        /// The decoded image; null whenever nothing is open, which is the open-state test every
        /// MakeImage method makes.
        /// </summary>
        private Bitmap MyBitmap;

        /// <summary>
        /// Flags set during open: HasICON switches the drawing path in MakeImage and the
        /// rectangle-based MakeImageQuality, and HasAlpha picks the 32-bit or 24-bit routine in the
        /// factor-based MakeImageQuality.
        /// </summary>
        private bool MyHasGIF, MyHasICON, MyHasAlpha;
        private int MyWidth, MyHeight;
        private TDFileType MyFileType;

        public bool HasGIF { get { return MyHasGIF; } }
        public bool HasICON { get { return MyHasICON; } }
        public bool HasAlpha { get { return MyHasAlpha; } }

        public Int32 Width { get { return MyWidth; } }
        public Int32 Height { get { return MyHeight; } }
        public Size Size { get { Size SizeValue = new Size(MyWidth, MyHeight); return SizeValue; } }
        public TDFileType FileType { get { return MyFileType; } }

        //===============================================================================

        public TDImageThumbnail()
        {
        }

        /// <summary>
        /// Releases the bitmap when Dispose was never called.
        /// </summary>
        ~TDImageThumbnail()
        {
            Release();
        }
        //===============================================================================
        public void Release()
        {
            // Resets every field, so a repeated or failed open starts from an empty object.
            if (MyBitmap != null)
            {
                MyBitmap.Dispose();
                MyBitmap = null;
            }

            MyWidth = 0;
            MyHeight = 0;
            MyHasGIF = false;
            MyHasICON = false;
            MyHasAlpha = false;
            MyFileType = TDFileType.Unknown;
        }
        //===============================================================================
        unsafe public bool OpenSource(IntPtr Memory, long MemorySize)
        {
            Release();
            // A null pointer, or a size of 0 or less, returns false with the object still released
            // and no stream created.
            if (Memory != IntPtr.Zero && MemorySize > 0)
            {
                try
                {
                    // Any decode failure lands here. Release leaves MyBitmap null, so every
                    // MakeImage method then returns false.
                    MyBitmap = new Bitmap(new TDFileMemoryStream(Memory, MemorySize));
                    // libgdiplus reports a stream it can't decode only when the bitmap is first used.
                    MyWidth = MyBitmap.Width;
                }
                catch (Exception)
                {
                    Release();
                    return false;
                }
                MyHeight = MyBitmap.Height;
                // A zero width or height counts as a failure and releases the bitmap.
                if (MyWidth != 0 && MyHeight != 0)
                {
                    MyFileType = TDFileType.Picture;
                    // Any GIF, even one with a single frame, is typed Animate; the type comes from
                    // the decoded RawFormat, not from a file name.
                    if (MyBitmap.RawFormat.Equals(ImageFormat.Gif))
                    {
                        MyHasGIF = true;
                        MyFileType = TDFileType.Animate;
                    }
                    else if (MyBitmap.RawFormat.Equals(ImageFormat.Icon))
                    {
                        MyHasICON = true;
                        MyFileType = TDFileType.Icon;
                    }

                    // Alpha is read from the pixel format flags: Format32bppArgb carries the Alpha
                    // bit and Format24bppRgb does not.
                    if ((MyBitmap.PixelFormat & PixelFormat.Alpha) == PixelFormat.Alpha)
                    {
                        MyHasAlpha = true;
                    }
                    return true;
                }
                else
                {
                    Release();
                    return false;
                }
            }
            return false;
        }
        //===============================================================================
        unsafe public bool OpenSource(TDMemoryPointer Memory)
        {
            Release();

            // Null memory returns false with everything already released.
            if (Memory.pMem == null)
                return false;


            try
            {
                MyBitmap = new Bitmap(new TDFileMemoryStream(Memory));
                // libgdiplus reports a stream it can't decode only when the bitmap is first used.
                MyWidth = MyBitmap.Width;
            }
            catch (Exception)
            {
                Release();
                return false;
            }
            MyHeight = MyBitmap.Height;
            // Classification matches the IntPtr overload: zero size releases, GIF becomes Animate,
            // icon becomes Icon, and alpha comes from the pixel format.
            if (MyWidth != 0 && MyHeight != 0)
            {
                MyFileType = TDFileType.Picture;
                if (MyBitmap.RawFormat.Equals(ImageFormat.Gif))
                {
                    MyHasGIF = true;
                    MyFileType = TDFileType.Animate;
                }
                else if (MyBitmap.RawFormat.Equals(ImageFormat.Icon))
                {
                    MyHasICON = true;
                    MyFileType = TDFileType.Icon;
                }

                if ((MyBitmap.PixelFormat & PixelFormat.Alpha) == PixelFormat.Alpha)
                {
                    MyHasAlpha = true;
                }
                return true;
            }
            else
            {
                Release();
                return false;
            }
        }
        //===============================================================================
        unsafe public bool OpenSource(string FilePath)
        {
            Release();
            try
            {
                // If the constructor throws, MyBitmap is still null from the Release above, so
                // returning false needs no cleanup.
                MyBitmap = new Bitmap(FilePath);
            }
            catch (Exception)
            {
                return false;
            }
            MyWidth = MyBitmap.Width;
            MyHeight = MyBitmap.Height;
            if (MyWidth != 0 && MyHeight != 0)
            {
                MyFileType = TDFileType.Picture;
                if (MyBitmap.RawFormat.Equals(ImageFormat.Gif))
                {
                    MyHasGIF = true;
                    MyFileType = TDFileType.Animate;
                }
                else if (MyBitmap.RawFormat.Equals(ImageFormat.Icon))
                {
                    MyHasICON = true;
                    MyFileType = TDFileType.Icon;
                }

                if ((MyBitmap.PixelFormat & PixelFormat.Alpha) == PixelFormat.Alpha)
                {
                    MyHasAlpha = true;
                }
                return true;
            }
            else
            {
                Release();
                return false;
            }
        }
        //===============================================================================
        unsafe public bool MakeImage(IntPtr Memory, int MemoryWidth, int MemoryHeight, RectangleF DestRectF, RectangleF SourceRectF)
        {
            // Copies SourceRectF of the image, in image pixels, into DestRectF of the caller
            // buffer with bicubic filtering.
            if (Memory == IntPtr.Zero)
                return false;

            if (MyBitmap == null)
                return false;

            // The caller's buffer is read as packed 32-bit ARGB rows of MemoryWidth * 4 bytes, so
            // it must hold MemoryWidth * MemoryHeight * 4 bytes; 320 by 240 needs 307200.
            var _Bitmap = new Bitmap(MemoryWidth, MemoryHeight, MemoryWidth << 2, PixelFormat.Format32bppArgb, Memory);
            var _Graphics = Graphics.FromImage(_Bitmap);
            _Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bicubic;
            _Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            // Icons are drawn from a copy made by GetThumbnailImage at the image's own size, so
            // the source coordinates keep their meaning.
            if (MyHasICON)
            {
                var CallBackPtr = new IntPtr();
                var _Image = MyBitmap.GetThumbnailImage(MyWidth, MyHeight, null, CallBackPtr);
                _Graphics.DrawImage(_Image, DestRectF, SourceRectF, GraphicsUnit.Pixel);
                if ((_Image != null))
                    _Image.Dispose();
            }
            else
            {
                _Graphics.DrawImage(MyBitmap, DestRectF, SourceRectF, GraphicsUnit.Pixel);
            }
            // The Graphics is disposed before the lock below, so the drawing is complete when it
            // is written back.
            if ((_Graphics != null))
                _Graphics.Dispose();
            // libgdiplus draws into a copy of caller memory behind a 32-bit ARGB bitmap; locking the
            // bits writes the drawing back into that memory.
            _Bitmap.UnlockBits(_Bitmap.LockBits(new Rectangle(0, 0, MemoryWidth, MemoryHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
            if ((_Bitmap != null))
                _Bitmap.Dispose();
            return true;
        }
        //===============================================================================
        unsafe public bool MakeImage(IntPtr Memory, int MemoryWidth, int MemoryHeight, Rectangle Rect)
        {
            // Stretches the whole image into Rect of the caller buffer with bicubic filtering;
            // icons take the same full-size copy path as the overload above.
            if (Memory == IntPtr.Zero)
                return false;

            if (MyBitmap == null)
                return false;

            var _Bitmap = new Bitmap(MemoryWidth, MemoryHeight, MemoryWidth << 2, PixelFormat.Format32bppArgb, Memory);
            var _Graphics = Graphics.FromImage(_Bitmap);
            _Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bicubic;
            _Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            if (MyHasICON)
            {
                var CallBackPtr = new IntPtr();
                Bitmap _Image = MyBitmap.GetThumbnailImage(MyWidth, MyHeight, null, CallBackPtr) as Bitmap;
                _Graphics.DrawImage(_Image, Rect);
                if ((_Image != null))
                    _Image.Dispose();
            }
            else
            {
                _Graphics.DrawImage(MyBitmap, Rect);
            }
            if ((_Graphics != null))
                _Graphics.Dispose();
            // Same lock-and-unlock write-back as in the overload above.
            _Bitmap.UnlockBits(_Bitmap.LockBits(new Rectangle(0, 0, MemoryWidth, MemoryHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
            if ((_Bitmap != null))
                _Bitmap.Dispose();
            return true;
        }
        //===============================================================================
        unsafe public bool MakeImageFast(IntPtr Memory, int MemoryWidth, int MemoryHeight, RectangleF DestRectF, RectangleF SourceRectF)
        {
            // Draws from a thumbnail the size of SourceRectF instead of the full bitmap, with
            // high-quality bilinear filtering and no separate icon path.
            if (Memory == IntPtr.Zero)
                return false;

            if (MyBitmap == null)
                return false;

            var _Bitmap = new Bitmap(MemoryWidth, MemoryHeight, MemoryWidth << 2, PixelFormat.Format32bppArgb, Memory);
            var _Graphics = Graphics.FromImage(_Bitmap);
            _Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            _Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

            var CallBackPtr = new IntPtr();
            // The casts truncate, so a source rectangle 99.7 pixels wide asks for a 99-pixel-wide
            // thumbnail.
            var _Image = MyBitmap.GetThumbnailImage((int)SourceRectF.Width, (int)SourceRectF.Height, null, CallBackPtr);
            // The thumbnail holds the whole image, so the source rectangle is scaled onto it.
            float ScaleX = (float)_Image.Width / MyBitmap.Width, ScaleY = (float)_Image.Height / MyBitmap.Height;
            // With a 1000 by 800 image, SourceRectF (100, 100, 500, 400) and a 500 by 400
            // thumbnail, both scales are 0.5 and the rectangle read becomes (50, 50, 250, 200).
            _Graphics.DrawImage(_Image, DestRectF, new RectangleF(SourceRectF.X * ScaleX, SourceRectF.Y * ScaleY, SourceRectF.Width * ScaleX, SourceRectF.Height * ScaleY), GraphicsUnit.Pixel);
            if ((_Image != null))
                _Image.Dispose();
            if ((_Graphics != null))
                _Graphics.Dispose();
            _Bitmap.UnlockBits(_Bitmap.LockBits(new Rectangle(0, 0, MemoryWidth, MemoryHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
            if ((_Bitmap != null))
                _Bitmap.Dispose();
            return true;
        }
        //===============================================================================
        unsafe public bool MakeImageFast(IntPtr Memory, int MemoryWidth, int MemoryHeight, Rectangle Rect)
        {
            // Makes a thumbnail of exactly Rect's size and draws it into Rect, so the draw itself
            // does no further scaling; filtering here is bicubic.
            if (Memory == IntPtr.Zero)
                return false;

            if (MyBitmap == null)
                return false;
            
            var _Bitmap = new Bitmap(MemoryWidth, MemoryHeight, MemoryWidth << 2, PixelFormat.Format32bppArgb, Memory);
            var _Graphics = Graphics.FromImage(_Bitmap);
            _Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bicubic;
            _Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

            var CallBackPtr = new IntPtr();
            var _Image = MyBitmap.GetThumbnailImage(Rect.Width, Rect.Height, null, CallBackPtr);
            _Graphics.DrawImage(_Image, Rect);
            if ((_Image != null))
                _Image.Dispose();
            if ((_Graphics != null))
                _Graphics.Dispose();
            // Same write-back step as in MakeImage.
            _Bitmap.UnlockBits(_Bitmap.LockBits(new Rectangle(0, 0, MemoryWidth, MemoryHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
            if ((_Bitmap != null))
                _Bitmap.Dispose();
            return true;
        }
        //===============================================================================
        unsafe public bool MakeImageQuality(IntPtr Memory, int MemoryWidth, int MemoryHeight, RectangleF DestRectF, RectangleF SourceRectF)
        {
            // Same steps as the RectangleF MakeImage, with high-quality bilinear filtering in
            // place of bicubic.
            if (Memory == IntPtr.Zero)
                return false;

            if (MyBitmap == null)
                return false;

            var _Bitmap = new Bitmap(MemoryWidth, MemoryHeight, MemoryWidth << 2, PixelFormat.Format32bppArgb, Memory);
            var _Graphics = Graphics.FromImage(_Bitmap);
            _Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            _Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            if (MyHasICON)
            {
                IntPtr CallBackPtr = new IntPtr();
                var _Image = MyBitmap.GetThumbnailImage(MyWidth, MyHeight, null, CallBackPtr);
                _Graphics.DrawImage(_Image, DestRectF, SourceRectF, GraphicsUnit.Pixel);
                if ((_Image != null))
                    _Image.Dispose();
            }
            else
            {
                _Graphics.DrawImage(MyBitmap, DestRectF, SourceRectF, GraphicsUnit.Pixel);
            }
            if ((_Graphics != null))
                _Graphics.Dispose();
            _Bitmap.UnlockBits(_Bitmap.LockBits(new Rectangle(0, 0, MemoryWidth, MemoryHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
            if ((_Bitmap != null))
                _Bitmap.Dispose();
            return true;
        }
        //===============================================================================
        unsafe public bool MakeImageQuality(double QualityFactor, int MaxFactor, IntPtr Memory, int MemoryWidth, int MemoryHeight, Rectangle Rect)
        {
            if (Memory == IntPtr.Zero)
                return false;

            if (MyBitmap == null)
                return false;

            // Scaling is handed to ZendeLorGraphics: images with alpha use the 32-bit routine,
            // others the 24-bit one. Once both checks pass, true is returned whatever the routine
            // did.
            if (MyHasAlpha)
            {
                ZendeLorGraphics.DrawImageQualityStretch32Bit(QualityFactor, MaxFactor, MyBitmap, Memory, MemoryWidth, MemoryHeight, Rect);
            }
            else
            {
                ZendeLorGraphics.DrawImageQualityStretch24Bit(QualityFactor, MaxFactor, MyBitmap, Memory, MemoryWidth, MemoryHeight, Rect);
            }
            return true;
        }
        //===============================================================================
        unsafe public bool MakeImageQuality(double QualityFactor, int MaxFactor, IntPtr Memory, int MemoryWidth, int MemoryHeight)
        {
            if (Memory == IntPtr.Zero)
                return false;

            if (MyBitmap == null)
                return false;

            // Same choice as the overload above, with no destination rectangle passed on.
            if (MyHasAlpha)
            {
                ZendeLorGraphics.DrawImageQualityStretch32Bit(QualityFactor, MaxFactor, MyBitmap, Memory, MemoryWidth, MemoryHeight);
            }
            else
            {
                ZendeLorGraphics.DrawImageQualityStretch24Bit(QualityFactor, MaxFactor, MyBitmap, Memory, MemoryWidth, MemoryHeight);
            }
            return true;
        }
        //===============================================================================
        unsafe public bool CopyImage(IntPtr DestMemory, int DestWidth, int DestHeight, IntPtr SourceMemory, int SourceWidth, int SourceHeight)
        {
            // Works only on the two caller buffers and never reads the opened image, so it can run
            // with nothing open.
            if (DestMemory == IntPtr.Zero)
                return false;

            if (SourceMemory == IntPtr.Zero)
                return false;

            // Both buffers are read as packed 32-bit ARGB at width * 4 bytes per row.
            var _DestBitmap = new Bitmap(DestWidth, DestHeight, DestWidth << 2, PixelFormat.Format32bppArgb, DestMemory);
            var _SourceBitmap = new Bitmap(SourceWidth, SourceHeight, SourceWidth << 2, PixelFormat.Format32bppArgb, SourceMemory);
            var _Graphics = Graphics.FromImage(_DestBitmap);
            // The whole source is stretched over the whole destination with default filtering; 200
            // by 100 into 100 by 50 halves each axis.
            _Graphics.DrawImage(_SourceBitmap, 0, 0, DestWidth, DestHeight);
            if ((_Graphics != null))
                _Graphics.Dispose();
            // Only the destination is written back; the source bitmap is only read.
            _DestBitmap.UnlockBits(_DestBitmap.LockBits(new Rectangle(0, 0, DestWidth, DestHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
            if ((_DestBitmap != null))
                _DestBitmap.Dispose();
            if ((_SourceBitmap != null))
                _SourceBitmap.Dispose();
            return true;
        }

        #region "IDisposable Support"

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptionsAttribute]
        protected virtual void Dispose(bool disposing)
        {
            // Both branches release the bitmap; Dispose also suppresses the finalizer, so Release
            // is not repeated from there.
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
