/*
 * Reads an embedded preview bitmap out of a document held in memory or on disk, then draws it
 * scaled into pixel memory the caller owns. OpenSource first releases any earlier state, opens the
 * shared reader, reads a 32-bit signature and hands the rest of the header to one matching parser
 * method. Each parser walks its fixed header through the reader, checks a stored size or version,
 * and loads the bitmap when a flag or length says one exists. A parser can succeed without loading
 * a bitmap, which leaves the thumbnail open with HasImage false; any parser failure or unknown
 * signature runs Release and resets everything. The MakeImage and MakeImageQuality overloads
 * return false unless a bitmap was loaded.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Text;

namespace ZendeLor
{
    public class TDDocumentThumbnail : IDisposable
    {
        /// <summary>
        /// Set per format: read from the header for the two help formats, false for the text
        /// writer, true for both paint formats; it picks the 32-bit or 24-bit stretch routine in
        /// the quality-factor overloads.
        /// </summary>
        bool MyHasAlpha;

        /// <summary>
        /// Copied from the loaded preview bitmap; Release zeroes both.
        /// </summary>
        int MyWidth;
        int MyHeight;

        /// <summary>
        /// Owned by this object and disposed in Release, so callers must not keep it past the next
        /// OpenSource or Dispose.
        /// </summary>
        Bitmap MyBitmap;

        /// <summary>
        /// Created once in the constructor and reused for every open; Release only releases its
        /// current source.
        /// </summary>
        ZendeLorReader MyReader;
        TDFileType MyFileType;

        public bool HasAlpha { get { return MyHasAlpha; } }

        public bool HasImage { get { return (MyBitmap != null); } }

        public int Width { get { return MyWidth; } }
        public int Height { get { return MyHeight; } }
        public Size Size { get { return new Size(MyWidth, MyHeight); } }
        public TDFileType FileType { get { return MyFileType; } }

        public TDDocumentThumbnail()
        {
            MyReader = new ZendeLorReader();
        } // constructor

        /// <summary>
        /// Both teardown paths reduce to Release.
        /// </summary>
        void Destroy()
        {
            Release();
        } // Destroy

        void FinalDestroy()
        {
            Release();
        } // FinalDestroy

        /// <summary>
        /// Header after the signature: a skipped int32, two stored sizes, a skipped byte, 16-bit
        /// flags, an alpha byte, two skipped int32, four skipped bytes, then the preview length and
        /// the image bytes. Compared with MakeHelpReaderPreview, only the four single bytes differ.
        /// </summary>
        private bool MakeHelpWriterPreview()
        {
            MyReader.GetInt32();

            long StoredSize = MyReader.GetInt64();
            long StoredSizeAlt = MyReader.GetInt64();
            // Either stored size may match the reader's MySize; with MySize 2048, stored values
            // 2048 and 0 pass, while 1024 and 0 fail and make OpenSource release.
            if (MyReader.MySize != StoredSize && MyReader.MySize != StoredSizeAlt) return false;
            MyReader.GetUInt8();
            int Flags = MyReader.GetUInt16();
            // Bit 0 marks a preview; flags 6 has it clear, so the document opens with no image,
            // failing only if the reader has already flagged an error.
            if ((Flags & 1) == 0) { if (!MyReader.MyError) return true; else return false; }
            bool Alpha = (MyReader.GetUInt8() != 0);
            MyReader.GetInt32();
            MyReader.GetInt32();
            MyReader.GetUInt8();
            MyReader.GetUInt8();
            MyReader.GetUInt8();
            MyReader.GetUInt8();
            int PreviewSize = MyReader.GetInt32();
            // A zero or negative length means no preview and is not a failure.
            if (PreviewSize <= 0) { if (!MyReader.MyError) return true; else return false; }
            // Lengths outside 100 to 100000000 bytes reject the document; 50 fails here, while 100
            // goes on to GetBitmap.
            if (PreviewSize >= 100 && PreviewSize <= 100000000) { }
            else return false;
            Bitmap Preview = MyReader.GetBitmap(PreviewSize);
            // Stored before the null check, so a failed decode simply leaves HasImage false.
            MyBitmap = Preview;
            if (Preview == null) { if (!MyReader.MyError) return true; else return false; }
            MyHasAlpha = Alpha;
            MyWidth = Preview.Width;
            MyHeight = MyBitmap.Height;
            // The reader's error flag decides the result even after a bitmap loaded; on false,
            // OpenSource's Release disposes that bitmap.
            if (!MyReader.MyError) return true; else return false;
        } // MakeHelpWriterPreview

        /// <summary>
        /// Same layout as MakeHelpWriterPreview but with no four single bytes before the preview
        /// length.
        /// </summary>
        private bool MakeHelpReaderPreview()
        {
            MyReader.GetInt32();

            long StoredSize = MyReader.GetInt64();
            long StoredSizeAlt = MyReader.GetInt64();
            if (MyReader.MySize != StoredSize && MyReader.MySize != StoredSizeAlt) return false;
            MyReader.GetUInt8();
            int Flags = MyReader.GetUInt16();
            if ((Flags & 1) == 0) { if (!MyReader.MyError) return true; else return false; }
            bool Alpha = (MyReader.GetUInt8() != 0);
            MyReader.GetInt32();
            MyReader.GetInt32();
            // The length sits right after the two skipped int32 values, four bytes earlier than in
            // the writer layout.
            int PreviewSize = MyReader.GetInt32();
            if (PreviewSize <= 0) { if (!MyReader.MyError) return true; else return false; }
            if (PreviewSize >= 100 && PreviewSize <= 100000000) { }
            else return false;
            Bitmap Preview = MyReader.GetBitmap(PreviewSize);
            MyBitmap = Preview;
            if (Preview == null) { if (!MyReader.MyError) return true; else return false; }
            MyHasAlpha = Alpha;
            MyWidth = Preview.Width;
            MyHeight = MyBitmap.Height;
            if (!MyReader.MyError) return true; else return false;
        } // MakeHelpReaderPreview

        /// <summary>
        /// Header: one skipped byte, a version byte, a flags byte, then the preview length; this
        /// format never carries alpha.
        /// </summary>
        private bool MakeTextWriterPreview()
        {
            MyReader.GetUInt8();
            int Version = MyReader.GetUInt8();
            // Versions 0 to 3 are accepted; 4 and up reject the document.
            if (Version > 3) return false;
            int Flags = MyReader.GetUInt8();
            // Bit 3 marks a preview: flags 12 has it (12 & 8 = 8), flags 4 does not and opens
            // without an image.
            if ((Flags & 8) == 0) { if (!MyReader.MyError) return true; else return false; }
            int PreviewSize = MyReader.GetInt32();
            if (PreviewSize <= 0) { if (!MyReader.MyError) return true; else return false; }
            if (PreviewSize >= 100 && PreviewSize <= 100000000) { }
            else return false;
            Bitmap Preview = MyReader.GetBitmap(PreviewSize);
            MyBitmap = Preview;
            if (Preview == null) { if (!MyReader.MyError) return true; else return false; }
            MyHasAlpha = false;
            MyWidth = Preview.Width;
            MyHeight = MyBitmap.Height;
            if (!MyReader.MyError) return true; else return false;
        } // MakeTextWriterPreview

        /// <summary>
        /// The stored size must equal MySize exactly, with no alternate value, and the kind byte
        /// must be 1; the preview is always treated as having alpha.
        /// </summary>
        private bool MakePicturePaintProjectPreview()
        {
            Bitmap Preview;
            int PreviewSize;

            long StoredSize = MyReader.GetInt64();
            if (MyReader.MySize != StoredSize) return false;
            int PreviewKind = MyReader.GetUInt8();
            if (PreviewKind != 1) return false;
            PreviewSize = MyReader.GetInt32();
            if (PreviewSize <= 0) { if (!MyReader.MyError) return true; else return false; }
            if (PreviewSize >= 100 && PreviewSize <= 100000000) { }
            else return false;
            Preview = MyReader.GetBitmap(PreviewSize);
            MyBitmap = Preview;
            if (Preview == null) { if (!MyReader.MyError) return true; else return false; }
            MyHasAlpha = true;
            MyWidth = Preview.Width;
            MyHeight = MyBitmap.Height;
            if (!MyReader.MyError) return true; else return false;
        } // MakePicturePaintProjectPreview

        /// <summary>
        /// Walks to the first collection entry and uses only that entry's preview; the alpha flag
        /// is forced to true.
        /// </summary>
        private bool MakePicturePaintCollectionPreview()
        {
            Bitmap Preview;

            long StoredSize = MyReader.GetInt64();
            if (MyReader.MySize != StoredSize) return false;
            byte PreviewKind = MyReader.GetUInt8();
            if (PreviewKind != 1) return false;
            int Count = MyReader.GetInt32();
            // A negative count rejects the document, while zero opens it with no image and skips
            // the reader error check.
            if (Count < 0) return false;
            if (Count == 0) return true;
            byte EntryKind = MyReader.GetUInt8();
            // Only entry kind 0 carries the fields read below; any other kind opens without an
            // image.
            if (EntryKind != 0) return true;
            // Skips two strings, a byte, two int32 values and an int64 to reach the entry's
            // preview length.
            MyReader.GetString();
            MyReader.GetString();
            MyReader.GetUInt8();
            MyReader.GetInt32();
            MyReader.GetInt32();
            MyReader.GetInt64();
            int PreviewSize = MyReader.GetInt32();
            // The error flag is checked before the length is trusted, so a truncated entry header
            // fails here rather than being read as "no preview".
            if (MyReader.MyError) return false;
            if (PreviewSize <= 0) return true;
            if (PreviewSize >= 100 && PreviewSize <= 100000000) { }
            else return false;
            Preview = MyReader.GetBitmap(PreviewSize);
            MyBitmap = Preview;
            if (Preview == null) { if (!MyReader.MyError) return true; else return false; }
            MyHasAlpha = true;
            MyWidth = Preview.Width;
            MyHeight = MyBitmap.Height;
            if (!MyReader.MyError) return true; else return false;
        } // MakePicturePaintCollectionPreview

        /// <summary>
        /// Leaves the object ready for another OpenSource: the bitmap is disposed and cleared, size
        /// and file type reset, and the reader's source released.
        /// </summary>
        public void Release()
        {
            if (MyBitmap != null)
            {
                MyBitmap.Dispose();
                MyBitmap = null;
            }

            MyWidth = 0;
            MyHeight = 0;
            MyFileType = TDFileType.Unknown;
            MyReader.Release();
        } // Release

        /// <summary>
        /// Wraps the raw address and size and uses the TDMemoryPointer overload.
        /// </summary>
        public bool OpenSource(IntPtr Memory, long MemorySize)
        {
            return OpenSource(new TDMemoryPointer(Memory, MemorySize));
        } // OpenSource

        public bool OpenSource(TDMemoryPointer Memory)
        {
            // Releasing first means a failed open never leaves an earlier document's bitmap or
            // file type behind.
            Release();

            if (!MyReader.OpenSource(Memory)) return false;

            // The first four bytes pick the parser; each parser continues from the reader's
            // current position.
            uint Signature = MyReader.GetUInt32();
            switch (Signature)
            {
                case 1380467796u:
                    if (!MakeHelpReaderPreview()) { Release(); return false; }
                    // The file type is set only after the parser succeeds, so a failure leaves it
                    // Unknown through Release.
                    MyFileType = TDFileType.Document;
                    return true;

                case 1464353876u:
                    if (!MakeHelpWriterPreview()) { Release(); return false; }
                    MyFileType = TDFileType.Document;
                    return true;

                case 1465140308u:
                    if (!MakeTextWriterPreview()) { Release(); return false; }
                    MyFileType = TDFileType.Document;
                    return true;

                case 1347437652u:
                    if (!MakePicturePaintProjectPreview()) { Release(); return false; }
                    MyFileType = TDFileType.Document;
                    return true;

                case 1129333844u:
                    if (!MakePicturePaintCollectionPreview()) { Release(); return false; }
                    MyFileType = TDFileType.Document;
                    return true;

                default:
                    Release();
                    return false;
            }
        } // OpenSource

        /// <summary>
        /// Same signature dispatch as the memory overload, with the reader opened from a file path.
        /// </summary>
        public bool OpenSource(string FilePath)
        {
            Release();

            if (!MyReader.OpenSource(FilePath)) return false;

            uint Signature = MyReader.GetUInt32();
            switch (Signature)
            {
                case 1380467796u:
                    if (!MakeHelpReaderPreview()) { Release(); return false; }
                    MyFileType = TDFileType.Document;
                    return true;

                case 1464353876u:
                    if (!MakeHelpWriterPreview()) { Release(); return false; }
                    MyFileType = TDFileType.Document;
                    return true;

                case 1465140308u:
                    if (!MakeTextWriterPreview()) { Release(); return false; }
                    MyFileType = TDFileType.Document;
                    return true;

                case 1347437652u:
                    if (!MakePicturePaintProjectPreview()) { Release(); return false; }
                    MyFileType = TDFileType.Document;
                    return true;

                case 1129333844u:
                    if (!MakePicturePaintCollectionPreview()) { Release(); return false; }
                    MyFileType = TDFileType.Document;
                    return true;

                default:
                    Release();
                    return false;
            }
        } // OpenSource

        /// <summary>
        /// Wraps the caller's memory as a 32-bit ARGB bitmap with no padding, so the buffer must
        /// hold MemoryWidth × MemoryHeight × 4 bytes, and draws the SourceRectF part of the preview
        /// into DestRectF with bicubic sampling.
        /// </summary>
        public unsafe bool MakeImage(IntPtr Memory, int MemoryWidth, int MemoryHeight, RectangleF DestRectF, RectangleF SourceRectF)
        {
            byte* Pointer = (byte*)Memory.ToPointer();
            if (Pointer == null) return false;
            if (MyBitmap == null) return false;
            // Four bytes per pixel: a width of 640 gives a stride of 2560.
            int MemoryStride = MemoryWidth << 2;

            Graphics Canvas;
            Bitmap MemoryBitmap = new Bitmap(MemoryWidth, MemoryHeight, MemoryStride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, Memory);
            Canvas = Graphics.FromImage(MemoryBitmap);
            Canvas.InterpolationMode = InterpolationMode.Bicubic;
            Canvas.PixelOffsetMode = PixelOffsetMode.HighQuality;
            // SourceRectF is in preview pixels, DestRectF in pixels of the caller's buffer.
            Canvas.DrawImage(MyBitmap, DestRectF, SourceRectF, GraphicsUnit.Pixel);
            Canvas.Dispose(); Canvas = null;
            // libgdiplus draws into a copy of caller memory behind a 32-bit ARGB bitmap; locking the
            // bits writes the drawing back into that memory.
            MemoryBitmap.UnlockBits(MemoryBitmap.LockBits(new Rectangle(0, 0, MemoryWidth, MemoryHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
            MemoryBitmap.Dispose();
            MemoryBitmap = null;

            return true;
        } // MakeImage

        /// <summary>
        /// Draws the whole preview scaled into Rect, with the same buffer layout and bicubic
        /// sampling as the rectangle-pair overload.
        /// </summary>
        public unsafe bool MakeImage(IntPtr Memory, int MemoryWidth, int MemoryHeight, Rectangle Rect)
        {
            byte* Pointer = (byte*)Memory.ToPointer();
            if (Pointer == null) return false;
            if (MyBitmap == null) return false;
            int MemoryStride = MemoryWidth << 2;

            Graphics Canvas;
            Bitmap MemoryBitmap = new Bitmap(MemoryWidth, MemoryHeight, MemoryStride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, Memory);
            Canvas = Graphics.FromImage(MemoryBitmap);
            Canvas.InterpolationMode = InterpolationMode.Bicubic;
            Canvas.PixelOffsetMode = PixelOffsetMode.HighQuality;
            Canvas.DrawImage(MyBitmap, Rect);
            Canvas.Dispose(); Canvas = null;
            // Locking and unlocking pushes the drawing back into the caller's memory, as in the
            // overload above.
            MemoryBitmap.UnlockBits(MemoryBitmap.LockBits(new Rectangle(0, 0, MemoryWidth, MemoryHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
            MemoryBitmap.Dispose();
            MemoryBitmap = null;

            return true;
        } // MakeImage

        /// <summary>
        /// Same as the bicubic rectangle-pair MakeImage but with high-quality bilinear sampling.
        /// </summary>
        public unsafe bool MakeImageQuality(IntPtr Memory, int MemoryWidth, int MemoryHeight, RectangleF DestRectF, RectangleF SourceRectF)
        {
            byte* Pointer = (byte*)Memory.ToPointer();
            if (Pointer == null) return false;
            if (MyBitmap == null) return false;
            int MemoryStride = MemoryWidth << 2;

            Graphics Canvas;
            Bitmap MemoryBitmap = new Bitmap(MemoryWidth, MemoryHeight, MemoryStride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, Memory);
            Canvas = Graphics.FromImage(MemoryBitmap);
            Canvas.InterpolationMode = InterpolationMode.HighQualityBilinear;
            Canvas.PixelOffsetMode = PixelOffsetMode.HighQuality;
            Canvas.DrawImage(MyBitmap, DestRectF, SourceRectF, GraphicsUnit.Pixel);
            Canvas.Dispose(); Canvas = null;
            // Locking and unlocking pushes the drawing back into the caller's memory.
            MemoryBitmap.UnlockBits(MemoryBitmap.LockBits(new Rectangle(0, 0, MemoryWidth, MemoryHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
            MemoryBitmap.Dispose();
            MemoryBitmap = null;

            return true;
        } // MakeImageQuality

        /// <summary>
        /// Draws the whole preview into Rect with high-quality bicubic sampling.
        /// </summary>
        public unsafe bool MakeImageQuality(IntPtr Memory, int MemoryWidth, int MemoryHeight, Rectangle Rect)
        {
            byte* Pointer = (byte*)Memory.ToPointer();
            if (Pointer == null) return false;
            if (MyBitmap == null) return false;
            int MemoryStride = MemoryWidth << 2;

            Graphics Canvas;
            Bitmap MemoryBitmap = new Bitmap(MemoryWidth, MemoryHeight, MemoryStride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, Memory);
            Canvas = Graphics.FromImage(MemoryBitmap);
            Canvas.InterpolationMode = InterpolationMode.HighQualityBicubic;
            Canvas.PixelOffsetMode = PixelOffsetMode.HighQuality;
            Canvas.DrawImage(MyBitmap, Rect);
            Canvas.Dispose(); Canvas = null;
            // Locking and unlocking pushes the drawing back into the caller's memory.
            MemoryBitmap.UnlockBits(MemoryBitmap.LockBits(new Rectangle(0, 0, MemoryWidth, MemoryHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
            MemoryBitmap.Dispose();
            MemoryBitmap = null;

            return true;
        } // MakeImageQuality

        /// <summary>
        /// Skips GDI+ and passes the bitmap, buffer and Rect to a ZendeLorGraphics stretch routine,
        /// using the 32-bit routine when the preview has alpha and the 24-bit one otherwise.
        /// </summary>
        public unsafe bool MakeImageQuality(double QualityFactor, int MaxFactor, IntPtr Memory, int MemoryWidth, int MemoryHeight, Rectangle Rect)
        {
            byte* Pointer = (byte*)Memory.ToPointer();
            if (Pointer == null) return false;
            if (MyBitmap == null) return false;

            if (MyHasAlpha) ZendeLorGraphics.DrawImageQualityStretch32Bit(QualityFactor, MaxFactor, MyBitmap, Memory, MemoryWidth, MemoryHeight, Rect);
            else ZendeLorGraphics.DrawImageQualityStretch24Bit(QualityFactor, MaxFactor, MyBitmap, Memory, MemoryWidth, MemoryHeight, Rect);
            return true;
        } // MakeImageQuality

        /// <summary>
        /// Same routine choice as the Rect overload, with no target rectangle passed.
        /// </summary>
        public unsafe bool MakeImageQuality(double QualityFactor, int MaxFactor, IntPtr Memory, int MemoryWidth, int MemoryHeight)
        {
            byte* Pointer = (byte*)Memory.ToPointer();
            if (Pointer == null) return false;
            if (MyBitmap == null) return false;

            if (MyHasAlpha) ZendeLorGraphics.DrawImageQualityStretch32Bit(QualityFactor, MaxFactor, MyBitmap, Memory, MemoryWidth, MemoryHeight);
            else ZendeLorGraphics.DrawImageQualityStretch24Bit(QualityFactor, MaxFactor, MyBitmap, Memory, MemoryWidth, MemoryHeight);
            return true;
        } // MakeImageQuality

        protected virtual void Dispose(bool Disposing)
        {
            // Both branches run Release, which null-checks the bitmap before disposing it.
            if (Disposing) Release(); else Release();
        } // Dispose

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        } // Dispose
        #endregion
    } // class TDDocumentThumbnail
} // namespace ZendeLor
