/*
 * Scales a source region of 32-bit pixels into the clipped part of a destination buffer. Each
 * destination pixel maps to a half-open block of source columns and rows and gets the truncated
 * mean of each byte over that block. The general scalers instead copy the block's first pixel when
 * the block holds at most one. The public DrawImage methods skip null buffers, send same-size
 * draws to unscaled copiers, and otherwise pick a routine by the integer size ratios, then by the
 * clip's right edge MyXe. The workers compute each column's source span once, then each row's span
 * per destination row, and keep no state between calls.
 */
namespace ZendeLor
{
    public partial class ZendeLorStretch
    {
        /// <summary>
        /// Box-averages the source region into the clip when both integer ratios, ImageWidth /
        /// Width and ImageHeight / Height, are 4 or more, which is the only case in which
        /// DrawImageARGB calls it. (PosX, PosY, Width, Height) is the destination rectangle and
        /// (ImageX, ImageY, ImageWidth, ImageHeight) the source region. A destination column inside
        /// the rectangle therefore reads source columns from about ImageX to ImageX + ImageWidth.
        /// All four bytes, alpha included, are averaged and written, so the destination pixel is
        /// replaced. Only clip pixels are touched, and nothing checks that the blocks lie inside
        /// the source buffer.
        /// </summary>
        public static unsafe void CompressWidth4XToxXHeight4XToxXARGBArray(ZendeLorClip Clip,
            int PosX, int PosY, int Width, int Height,
            ZendeLorImage Image, int ImageX, int ImageY, int ImageWidth, int ImageHeight)
        {
            int x; uint* pDst;
            // StrideSrc is the byte distance from one source row to the next; it steps all three
            // row pointers together.
            int StrideSrc;
            // x1 and x2 are a block's source columns and y1 and y2 its source rows, each
            // half-open: the start is included, the end is not. y and both strides are long, so
            // every row offset is computed in 64 bits.
            long x1, x2, y, y1, y2;
            uint* pImageStart;
            uint* pImageEnd;
            ulong ra, ga, ba, na;
            // pRow steps through the block's rows, pSrc and pSrcEnd are the block's first and
            // past-the-end pixels in the current row, and pSrcSub walks between them.
            uint* pSrc; uint* pSrcSub; uint* pSrcEnd; uint* pRow;
            // Xb and Xe bound the destination columns drawn, Xb included and Xe excluded; Yb and
            // Ye below do the same for rows.
            int Xb = Clip.MyXb; int Xe = Clip.MyXe;
            // xs[x] and xe[x] hold the source column span of destination column x, filled once
            // before any row is drawn.
            long[] xs;
            long[] xe;
            long PixelCount;
            // pSrcImage and pDstImage are the buffers' first pixels; every address is built from
            // them as base + row × stride × 4 + column × 4 bytes.
            uint* pSrcImage;
            uint* pDstImage;
            // px and py are a destination column and row counted from the scaled image's own
            // origin, so block boundaries fall on a grid that starts at source column 0 and row 0.
            long px, py, gx, gy;
            int Yb = Clip.MyYb; int Ye = Clip.MyYe;
            uint* pDstMemZero;
            long WidthSrc, WidthDst;


            // Both strides count 32-bit pixels per row; each address multiplies them by 4 to get
            // bytes.
            WidthSrc = Image.MyMemWidth; WidthDst = Clip.MyMemWidth;
            // The raw buffer pointers are taken once, and every read and write below goes through
            // them with no bounds checks, so the clip and the mapped source blocks must lie inside
            // their buffers.
            pDstImage = Clip.pMem;
            pSrcImage = Image.pMem;
            // Length Xe lets the tables be indexed by absolute column x; only Xb to Xe − 1 are
            // filled and read. A negative Xb would throw IndexOutOfRangeException on the first
            // store.
            xs = new long[Xe]; xe = new long[Xe];
            // gx is the source origin ImageX converted to destination units, truncated. With Width
            // 100, ImageWidth 400 and ImageX 40, gx = 4000 / 400 = 10.
            gx = (Width * ImageX) / ImageWidth;
            // gy does the same for rows: Height 50, ImageHeight 300 and ImageY 30 give gy = 1500 /
            // 300 = 5, and the first source row read is 300 × 5 / 50 = 30.
            gy = (Height * ImageY) / ImageHeight;
            // Column spans depend only on x, so they are computed once here and reused by every
            // destination row instead of being rebuilt Ye − Yb times.
            for (x = Xb; x < Xe; x++)
            {
                // With PosX 10 and gx 10 from the example above, column 10, the rectangle's left
                // edge, gives px 10.
                px = x - PosX + gx;
                // xs = 400 × 10 / 100 = 40, which is ImageX. The expression for xe at px equals
                // the one for xs at px + 1, so neighbouring spans meet exactly, with no source
                // column skipped or counted twice.
                xs[x] = (ImageWidth * px) / Width;
                // xe = 11 × 400 / 100 = 44, excluded, so column 10 averages source columns 40 to
                // 43.
                xe[x] = ((px + 1) * ImageWidth) / Width;
            }
            // No row table is kept, so each destination row gets its source row span computed
            // here.
            for (y = Yb; y < Ye; y++)
            {
                // Byte address of destination row y: the buffer start plus y × stride × 4.
                pDstMemZero = (uint*)(((long)pDstImage) + (y * WidthDst * 4));
                // py follows px: with PosY 5 and gy 0, destination row 7 gives py 2.
                py = y - PosY + gy;
                // With Height 50 and ImageHeight 300, py 2 gives y1 = 600 / 50 = 12 and y2 = 900 /
                // 50 = 18, so this destination row averages source rows 12 to 17.
                y1 = (ImageHeight * py) / Height;
                y2 = ((py + 1) * ImageHeight) / Height;
                // pImageStart and pImageEnd point at column 0 of rows y1 and y2. The row loop
                // moves pRow from pImageStart in whole strides and stops at pImageEnd, so it runs
                // exactly y2 − y1 times.
                pImageStart = (uint*)((long)pSrcImage + (y1 * WidthSrc * 4));
                pImageEnd = (uint*)((long)pSrcImage + (y2 * WidthSrc * 4));
                // The columns of this row reuse its pImageStart and pImageEnd; only x1 and x2
                // change from one pixel to the next.
                for (x = Xb; x < Xe; x++)
                {
                    // pDst is column x of the current destination row; the four byte stores after
                    // the sums write through it.
                    pDst = (uint*)((long)pDstMemZero + (x * 4));
                    // x1 and x2 come from the tables filled before the row loop.
                    x1 = xs[x];
                    x2 = xe[x];
                    // PixelCount is the number of source pixels in the block and the divisor of every
                    // average. Reached from DrawImageARGB, both ratios are 4 or more, and each
                    // span is at least the truncated ratio wide, so every span is at least 4
                    // columns by 4 rows and PixelCount is at least 16. A caller must keep spans
                    // non-empty here, since dividing by a PixelCount of 0 throws. StrideSrc is the
                    // source row stride in bytes narrowed to int, so MyMemWidth × 4 must fit in an
                    // int.
                    PixelCount = (x2 - x1) * (y2 - y1); StrideSrc = (int)(WidthSrc * 4);
                    // pRow only counts rows against pImageEnd; pixels are read through pSrcSub,
                    // which carries the column offset.
                    pRow = pImageStart;
                    // pSrcEnd is column x2 of row y1, the first pixel past the block in that row.
                    pSrcEnd = (uint*)((long)pImageStart + (x2 * 4));
                    // pSrc is column x1 of row y1, the block's top-left pixel.
                    pSrc = (uint*)((long)pImageStart + (x1 * 4));
                    // Each sum covers one byte index of the 32-bit pixel, 0 through 3, with byte 3
                    // the alpha byte of the ARGB layout. ulong adds at most 255 per pixel, so it
                    // cannot fill up for any real block. After the rows, each sum is divided by
                    // PixelCount with truncation: 10, 11, 11, 11 gives 43 / 4 = 10. The quotient never
                    // exceeds 255, so the sbyte cast in the default unchecked context stores the
                    // same bit pattern as the byte value.
                    ra = 0; ga = 0; ba = 0; na = 0;
                    // Each pass handles one block row: that row is summed, then pRow, pSrc and
                    // pSrcEnd all move down one stride, so the column span is the same in every
                    // row.
                    while ((ulong)pRow < (ulong)pImageEnd)
                    {
                        // pSrcSub restarts at the block's left column in each row.
                        pSrcSub = pSrc;
                        // The body takes up to four pixels per pass and tests for the end after
                        // each of the first three, so a span of any width is summed once per
                        // pixel. A span of 6 columns takes 4 pixels in the first pass, then 2 and
                        // the break.
                        while ((ulong)pSrcSub < (ulong)pSrcEnd)
                        {
                            na += ((byte*)pSrcSub)[3];
                            ra += ((byte*)pSrcSub)[2];
                            ga += ((byte*)pSrcSub)[1];
                            ba += ((byte*)pSrcSub)[0];
                            pSrcSub++;
                            // This break and the two like it stop exactly at pSrcEnd. Without
                            // them, a span whose width is not a multiple of 4 would also sum up to
                            // three pixels past the block.
                            if ((ulong)pSrcSub >= (ulong)pSrcEnd)
                            {
                                break;
                            }
                            na += ((byte*)pSrcSub)[3];
                            ra += ((byte*)pSrcSub)[2];
                            ga += ((byte*)pSrcSub)[1];
                            ba += ((byte*)pSrcSub)[0];
                            pSrcSub++;
                            if ((ulong)pSrcSub >= (ulong)pSrcEnd)
                            {
                                break;
                            }
                            na += ((byte*)pSrcSub)[3];
                            ra += ((byte*)pSrcSub)[2];
                            ga += ((byte*)pSrcSub)[1];
                            ba += ((byte*)pSrcSub)[0];
                            pSrcSub++;
                            if ((ulong)pSrcSub >= (ulong)pSrcEnd)
                            {
                                break;
                            }
                            na += ((byte*)pSrcSub)[3];
                            ra += ((byte*)pSrcSub)[2];
                            ga += ((byte*)pSrcSub)[1];
                            ba += ((byte*)pSrcSub)[0];
                            // After the fourth pixel, the while condition makes the end test
                            // before the next group.
                            pSrcSub++;
                        }
                        // StrideSrc is a byte count, so the pointers are moved through long
                        // arithmetic rather than by pointer increments, which count pixels.
                        pRow = (uint*)((long)pRow + StrideSrc);
                        pSrc = (uint*)((long)pSrc + StrideSrc);
                        pSrcEnd = (uint*)((long)pSrcEnd + StrideSrc);
                    }
                    ((sbyte*)pDst)[3] = (sbyte)(na / (ulong)PixelCount);
                    ((sbyte*)pDst)[2] = (sbyte)(ra / (ulong)PixelCount);
                    ((sbyte*)pDst)[1] = (sbyte)(ga / (ulong)PixelCount);
                    ((sbyte*)pDst)[0] = (sbyte)(ba / (ulong)PixelCount);
                }
            }
        }
        /// <summary>
        /// Uses the same block averaging as the ARGB version above, for ratios of 4 or more in both
        /// directions as DrawImageRGB selects, but sums only bytes 0 to 2. Byte 3 of the source is
        /// never read, and byte 3 of every written destination pixel is set to 255 before the
        /// averages are stored.
        /// </summary>
        public static unsafe void CompressWidth4XToxXHeight4XToxXRGBArray(ZendeLorClip Clip,
            int PosX, int PosY, int Width, int Height,
            ZendeLorImage Image, int ImageX, int ImageY, int ImageWidth, int ImageHeight)
        {
            int x; uint* pDst;
            int StrideSrc;
            long x1, x2, y, y1, y2;
            uint* pImageStart;
            uint* pImageEnd;
            // Three sums only, because byte 3 is not averaged.
            ulong ra, ga, ba;
            uint* pSrc; uint* pSrcSub; uint* pSrcEnd; uint* pRow;
            // The clip rectangle is read once into locals, and every loop below stays within it.
            int Xb = Clip.MyXb; int Xe = Clip.MyXe;
            long[] xs;
            long[] xe;
            long PixelCount;
            uint* pSrcImage;
            uint* pDstImage;
            long px, py, gx, gy;
            int Yb = Clip.MyYb; int Ye = Clip.MyYe;
            uint* pDstMemZero;
            long WidthSrc, WidthDst;


            // Strides in pixels; every offset multiplies them by 4 to reach bytes.
            WidthSrc = Image.MyMemWidth; WidthDst = Clip.MyMemWidth;
            pDstImage = Clip.pMem;
            pSrcImage = Image.pMem;
            // The tables are indexed by absolute column, so only entries Xb to Xe − 1 are filled
            // and read.
            xs = new long[Xe]; xe = new long[Xe];
            // When ImageX is not a multiple of the ratio, gx is truncated and the sampled area
            // starts at the block boundary below ImageX. With Width 100, ImageWidth 400 and ImageX
            // 42, gx = 4200 / 400 = 10, and the first column read is 40, not 42.
            gx = (Width * ImageX) / ImageWidth;
            gy = (Height * ImageY) / ImageHeight;
            // When the ratio is not whole, span widths differ by one column. With Width 2 and
            // ImageWidth 9, px 0 gives [0, 4) and px 1 gives [4, 9), widths 4 and 5, and together
            // they still cover all 9 columns.
            for (x = Xb; x < Xe; x++)
            {
                // Reads stay inside the source region only when px lies in gx to gx + Width − 1,
                // that is, when the clip columns lie within PosX to PosX + Width − 1.
                px = x - PosX + gx;
                xs[x] = (ImageWidth * px) / Width;
                xe[x] = ((px + 1) * ImageWidth) / Width;
            }
            // Rows use the same mapping, so rows outside PosY to PosY + Height − 1 would map
            // outside the source region.
            for (y = Yb; y < Ye; y++)
            {
                // Byte address of the current destination row.
                pDstMemZero = (uint*)(((long)pDstImage) + (y * WidthDst * 4));
                py = y - PosY + gy;
                // With Height 2 and ImageHeight 9, the two destination rows take 4 and 5 source
                // rows, so PixelCount can differ from one destination row to the next.
                y1 = (ImageHeight * py) / Height;
                y2 = ((py + 1) * ImageHeight) / Height;
                // Both row pointers depend only on y, so they stay fixed across this whole row of
                // destination pixels.
                pImageStart = (uint*)((long)pSrcImage + (y1 * WidthSrc * 4));
                pImageEnd = (uint*)((long)pSrcImage + (y2 * WidthSrc * 4));
                for (x = Xb; x < Xe; x++)
                {
                    // pDst is column x of this destination row.
                    pDst = (uint*)((long)pDstMemZero + (x * 4));
                    x1 = xs[x];
                    x2 = xe[x];
                    // The same PixelCount bound holds as in the ARGB version: from DrawImageRGB both
                    // ratios are 4 or more, so PixelCount is at least 16.
                    PixelCount = (x2 - x1) * (y2 - y1); StrideSrc = (int)(WidthSrc * 4);
                    // pRow only counts rows; pSrc and pSrcEnd carry the column span.
                    pRow = pImageStart;
                    pSrcEnd = (uint*)((long)pImageStart + (x2 * 4));
                    pSrc = (uint*)((long)pImageStart + (x1 * 4));
                    // The sums restart at zero for each destination pixel.
                    ra = 0; ga = 0; ba = 0;
                    // Rows are summed top to bottom, and each pass moves the three pointers down
                    // one stride together.
                    while ((ulong)pRow < (ulong)pImageEnd)
                    {
                        pSrcSub = pSrc;
                        // Uses the same four-pixel grouping as the ARGB loop: a span of 9 columns
                        // is taken in passes of 4, 4 and 1.
                        while ((ulong)pSrcSub < (ulong)pSrcEnd)
                        {
                            ra += ((byte*)pSrcSub)[2];
                            ga += ((byte*)pSrcSub)[1];
                            ba += ((byte*)pSrcSub)[0];
                            pSrcSub++;
                            // Each early break keeps the sum inside the block when the span width
                            // is not a multiple of 4.
                            if ((ulong)pSrcSub >= (ulong)pSrcEnd)
                            {
                                break;
                            }
                            ra += ((byte*)pSrcSub)[2];
                            ga += ((byte*)pSrcSub)[1];
                            ba += ((byte*)pSrcSub)[0];
                            pSrcSub++;
                            if ((ulong)pSrcSub >= (ulong)pSrcEnd)
                            {
                                break;
                            }
                            ra += ((byte*)pSrcSub)[2];
                            ga += ((byte*)pSrcSub)[1];
                            ba += ((byte*)pSrcSub)[0];
                            pSrcSub++;
                            if ((ulong)pSrcSub >= (ulong)pSrcEnd)
                            {
                                break;
                            }
                            ra += ((byte*)pSrcSub)[2];
                            ga += ((byte*)pSrcSub)[1];
                            ba += ((byte*)pSrcSub)[0];
                            pSrcSub++;
                        }
                        // The stride is in bytes, so long arithmetic is used instead of pointer
                        // increments.
                        pRow = (uint*)((long)pRow + StrideSrc);
                        pSrc = (uint*)((long)pSrc + StrideSrc);
                        pSrcEnd = (uint*)((long)pSrcEnd + StrideSrc);
                    }
                    ((byte*)pDst)[3] = 255;
                    ((sbyte*)pDst)[2] = (sbyte)(ra / (ulong)PixelCount);
                    ((sbyte*)pDst)[1] = (sbyte)(ga / (ulong)PixelCount);
                    ((sbyte*)pDst)[0] = (sbyte)(ba / (ulong)PixelCount);
                }
            }
        }

        public static void StretchWidthHeight2XARGB()
        {
        }

        /// <summary>
        /// Scales RGB image
        /// </summary>
        public static unsafe void DrawImageRGBArray(ZendeLorClip Clip,
            int PosX,
            int PosY,
            int Width,
            int Height,
            ZendeLorImage Image,
            int ImageX,
            int ImageY, int ImageWidth, int ImageHeight)
        {
            // Any pair of ratios can reach this general RGB scaler, including enlargement in
            // either direction, so a block may be empty, a single pixel, or larger. Blocks of at
            // most one pixel copy the source pixel at (x1, y1) whole, all four bytes. Larger
            // blocks store the truncated means of bytes 0 to 2, and byte 3 is not written on that
            // path.
            int x; uint* pDst;
            int StrideSrc;
            long x1, x2, y, y1, y2;
            uint* pImageStart;
            uint* pImageEnd;
            // Only the three colour sums are kept, since byte 3 is not averaged.
            ulong ra, ga, ba;
            uint* pSrc; uint* pSrcSub; uint* pSrcEnd; uint* pRow;
            // Clip bounds are held in locals; Xe also sizes the span tables.
            int Xb = Clip.MyXb; int Xe = Clip.MyXe;
            long[] xs;
            long[] xe;
            long PixelCount;
            uint* pSrcImage;
            uint* pDstImage;
            long px, py, gx, gy;
            int Yb = Clip.MyYb; int Ye = Clip.MyYe;
            uint* pDstMemZero;
            long WidthSrc, WidthDst;


            // Strides in pixels, multiplied by 4 in every address.
            WidthSrc = Image.MyMemWidth; WidthDst = Clip.MyMemWidth;
            pDstImage = Clip.pMem;
            pSrcImage = Image.pMem;
            // One entry per absolute column; only Xb to Xe − 1 are used.
            xs = new long[Xe]; xe = new long[Xe];
            // For an enlargement the ratio runs the other way: Width 300, ImageWidth 100 and
            // ImageX 5 give gx = 1500 / 100 = 15 destination columns.
            gx = (Width * ImageX) / ImageWidth;
            gy = (Height * ImageY) / ImageHeight;
            for (x = Xb; x < Xe; x++)
            {
                px = x - PosX + gx;
                // With Width 6 and ImageWidth 3, px 0 to 5 give spans [0,0), [0,1), [1,1), [1,2),
                // [2,2), [2,3). Each source column therefore shows in two destination columns,
                // once through an empty span and once through a one-column span.
                xs[x] = (ImageWidth * px) / Width;
                xe[x] = ((px + 1) * ImageWidth) / Width;
            }
            // Row spans use the same mapping and can also be empty when the height is enlarged.
            for (y = Yb; y < Ye; y++)
            {
                pDstMemZero = (uint*)(((long)pDstImage) + (y * WidthDst * 4));
                py = y - PosY + gy;
                // With Height 2 and ImageHeight 1, row py 0 gets [0,0) and py 1 gets [0,1), so
                // both read source row 0.
                y1 = (ImageHeight * py) / Height;
                y2 = ((py + 1) * ImageHeight) / Height;
                // pImageStart is column 0 of row y1. The copy path also reads from this row,
                // because pSrc is built from it.
                pImageStart = (uint*)((long)pSrcImage + (y1 * WidthSrc * 4));
                pImageEnd = (uint*)((long)pSrcImage + (y2 * WidthSrc * 4));
                for (x = Xb; x < Xe; x++)
                {
                    // pDst is column x of this destination row.
                    pDst = (uint*)((long)pDstMemZero + (x * 4));
                    x1 = xs[x];
                    x2 = xe[x];
                    // PixelCount can be 0 here when either span is empty, so the branch below is what
                    // keeps the division valid.
                    PixelCount = (x2 - x1) * (y2 - y1); StrideSrc = (int)(WidthSrc * 4);
                    // pSrc and pSrcEnd are set before the branch because the copy path reads *pSrc
                    // as well.
                    pSrcEnd = (uint*)((long)pImageStart + (x2 * 4));
                    pSrc = (uint*)((long)pImageStart + (x1 * 4));
                    // The product of the two span widths decides the path. With a width ratio of
                    // 1/2 and a height ratio of 3, a column with an empty span copies (x1, y1)
                    // alone, while a column with a one-column span averages 3 source rows.
                    if (PixelCount <= 1) { *pDst = *pSrc; } else { ra = 0; ga = 0; ba = 0; pRow = pImageStart;
                    // These loops take one pixel per step, since blocks here can be as narrow as
                    // one column.
                    while ((ulong)pRow < (ulong)pImageEnd)
                    {
                        pSrcSub = pSrc;
                        // pSrcSub runs from x1 to x2 − 1 of the current row.
                        while ((ulong)pSrcSub < (ulong)pSrcEnd)
                        {
                            ra += ((byte*)pSrcSub)[2];
                            ga += ((byte*)pSrcSub)[1];
                            ba += ((byte*)pSrcSub)[0];
                            pSrcSub++;
                        }
                        // All three pointers move down one source row.
                        pRow = (uint*)((long)pRow + StrideSrc);
                        pSrc = (uint*)((long)pSrc + StrideSrc);
                        pSrcEnd = (uint*)((long)pSrcEnd + StrideSrc);
                    }
                    ((sbyte*)pDst)[2] = (sbyte)(ra / (ulong)PixelCount);
                    ((sbyte*)pDst)[1] = (sbyte)(ga / (ulong)PixelCount);
                    ((sbyte*)pDst)[0] = (sbyte)(ba / (ulong)PixelCount);
                    }
                }
            }
        }

        /// <summary>
        /// Scales ARGB image
        /// </summary>
        public static unsafe void DrawImageARGBArray(ZendeLorClip Clip,
            int PosX,
            int PosY,
            int Width,
            int Height,
            ZendeLorImage Image,
            int ImageX,
            int ImageY, int ImageWidth, int ImageHeight) => DrawImageARGBArray(Clip, PosX, PosY, Width, Height, Image, ImageX, ImageY, ImageWidth, ImageHeight, 0);

        /// <summary>
        /// Mode is 0 when called from the public overload above. Any non-zero Mode sends every
        /// result through Blend instead of a plain store, whether the pixel was copied from a
        /// single-pixel block or averaged.
        /// </summary>
        static unsafe void DrawImageARGBArray(ZendeLorClip Clip,
            int PosX,
            int PosY,
            int Width,
            int Height,
            ZendeLorImage Image,
            int ImageX,
            int ImageY, int ImageWidth, int ImageHeight, int Mode)
        {
            // This general ARGB scaler averages all four bytes over each block, or copies the
            // nearest pixel when the block is empty or a single pixel. Mode 0 writes that pixel;
            // Mode 1 (Alpha) and 2 (AlphaBG) blend it over the destination (see Blend).
            int x; uint* pDst;
            // StrideSrc is the byte distance between source rows.
            int StrideSrc;
            long x1, x2, y, y1, y2;
            uint* pImageStart;
            uint* pImageEnd;
            // Four sums: na collects byte 3, so alpha is averaged like the colour bytes.
            ulong ra, na, ga, ba;
            uint* pSrc; uint* pSrcSub; uint* pSrcEnd; uint* pRow;
            int Xb = Clip.MyXb; int Xe = Clip.MyXe;
            long[] xs;
            long[] xe;
            long PixelCount;
            uint* pSrcImage;
            uint* pDstImage;
            long px, py, gx, gy;
            int Yb = Clip.MyYb; int Ye = Clip.MyYe;
            uint* pDstMemZero;
            long WidthSrc, WidthDst;


            // Strides in pixels; each address multiplies them by 4.
            WidthSrc = Image.MyMemWidth; WidthDst = Clip.MyMemWidth;
            pDstImage = Clip.pMem;
            pSrcImage = Image.pMem;
            // The tables are indexed by absolute column; only Xb to Xe − 1 are filled.
            xs = new long[Xe]; xe = new long[Xe];
            // For an enlargement, Width 400, ImageWidth 100 and ImageX 10 give gx = 4000 / 100 =
            // 40, so destination px 40 maps back to source column 100 × 40 / 400 = 10.
            gx = (Width * ImageX) / ImageWidth;
            gy = (Height * ImageY) / ImageHeight;
            for (x = Xb; x < Xe; x++)
            {
                px = x - PosX + gx;
                // With Width 3 and ImageWidth 1, px 0, 1 and 2 give spans [0,0), [0,0) and [0,1).
                // The first two are empty and copy source column 0; the third is a one-column
                // span, so all three show column 0.
                xs[x] = (ImageWidth * px) / Width;
                xe[x] = ((px + 1) * ImageWidth) / Width;
            }
            // Rows are mapped like columns, once per destination row.
            for (y = Yb; y < Ye; y++)
            {
                pDstMemZero = (uint*)(((long)pDstImage) + (y * WidthDst * 4));
                py = y - PosY + gy;
                // With Height 3 and ImageHeight 1, every destination row gets y1 0, so all of them
                // read source row 0.
                y1 = (ImageHeight * py) / Height;
                y2 = ((py + 1) * ImageHeight) / Height;
                // These row pointers belong to this destination row and are shared by all its
                // columns.
                pImageStart = (uint*)((long)pSrcImage + (y1 * WidthSrc * 4));
                pImageEnd = (uint*)((long)pSrcImage + (y2 * WidthSrc * 4));
                for (x = Xb; x < Xe; x++)
                {
                    // pDst is column x of this destination row, used both by the plain stores and
                    // by Blend.
                    pDst = (uint*)((long)pDstMemZero + (x * 4));
                    x1 = xs[x];
                    x2 = xe[x];
                    // Unlike the compress routines, this one accepts any ratio, including 0, so
                    // PixelCount may be 0 or 1 and is tested before any division.
                    PixelCount = (x2 - x1) * (y2 - y1); StrideSrc = (int)(WidthSrc * 4);
                    // Set before the branch, since the copy path reads *pSrc as well.
                    pSrcEnd = (uint*)((long)pImageStart + (x2 * 4));
                    pSrc = (uint*)((long)pImageStart + (x1 * 4));
                    // PixelCount is 0 whenever a span is empty, which happens when the destination is
                    // wider or taller than the source region. With ImageWidth 2 and Width 4 the
                    // column spans are [0,0), [0,1), [1,1), [1,2), so columns 0 and 2 take this
                    // branch. Such pixels, and one-pixel blocks, copy the pixel at (x1, y1) whole.
                    // That gives nearest-pixel enlargement and keeps the averaging below from
                    // dividing by zero.
                    if (PixelCount <= 1) { if (Mode == 0) *pDst = *pSrc; else Blend(pDst, *pSrc, Mode);
                    } else
                    {
                        // The sums restart for each destination pixel. pRow is set only on this
                        // path, because the copy path needs no row walk.
                        ra = 0; na = 0; ga = 0; ba = 0; pRow = pImageStart;
                        // Each block row is summed left to right, then all three pointers move
                        // down one stride.
                        while ((ulong)pRow < (ulong)pImageEnd)
                        {
                            pSrcSub = pSrc;
                            // One pixel per step, because spans here may be a single column wide.
                            while ((ulong)pSrcSub < (ulong)pSrcEnd)
                            {
                                na += ((byte*)pSrcSub)[3];
                                ra += ((byte*)pSrcSub)[2];
                                ga += ((byte*)pSrcSub)[1];
                                ba += ((byte*)pSrcSub)[0];
                                pSrcSub++;
                            }
                            pRow = (uint*)((long)pRow + StrideSrc);
                            pSrc = (uint*)((long)pSrc + StrideSrc);
                            pSrcEnd = (uint*)((long)pSrcEnd + StrideSrc);
                        }
                    // The four truncated means are packed into one value with byte 3 in bits 24 to
                    // 31 and byte 0 in bits 0 to 7, then passed to Blend with the destination
                    // pointer. continue then skips the plain stores. Each mean is at most 255, so
                    // the fields never overlap: means 128, 10, 20, 30 pack to 0x800A141E.
                    if (Mode != 0) { Blend(pDst, (uint)(na / (ulong)PixelCount) << 24 | (uint)(ra / (ulong)PixelCount) << 16 | (uint)(ga / (ulong)PixelCount) << 8 | (uint)(ba / (ulong)PixelCount), Mode); continue; }
                    ((sbyte*)pDst)[3] = (sbyte)(na / (ulong)PixelCount);
                    ((sbyte*)pDst)[2] = (sbyte)(ra / (ulong)PixelCount);
                    ((sbyte*)pDst)[1] = (sbyte)(ga / (ulong)PixelCount);
                    ((sbyte*)pDst)[0] = (sbyte)(ba / (ulong)PixelCount);
                    }
                }
            }
        }
        /// <summary>
        /// Scales ARGB image, skipping pixels of the transparent colour
        /// </summary>
        public static unsafe void DrawImageTransparentARGBArray(ZendeLorClip Clip,
            int PosX,
            int PosY,
            int Width,
            int Height,
            ZendeLorImage Image,
            int ImageX,
            int ImageY, int ImageWidth, int ImageHeight, uint Color)
        {
            // Color is compared with whole 32-bit pixels, so a pixel is skipped only when all four
            // bytes match, alpha included. Skipped pixels never reach the destination: they are
            // neither copied nor averaged.
            int x; uint* pDst;
            int StrideSrc;
            long x1, x2, y, y1, y2;
            uint* pImageStart;
            uint* pImageEnd;
            // SrcPixel lets the single-pixel path read the source once for both the key test and
            // the store.
            ulong ra, ga, ba,na; uint SrcPixel;
            uint* pSrc; uint* pSrcSub; uint* pSrcEnd; uint* pRow;
            int Xb = Clip.MyXb; int Xe = Clip.MyXe;
            long[] xs;
            long[] xe;
            long PixelCount;
            uint* pSrcImage;
            uint* pDstImage;
            long px, py, gx, gy;
            int Yb = Clip.MyYb; int Ye = Clip.MyYe;
            uint* pDstMemZero;
            long WidthSrc, WidthDst;


            // Strides in pixels, multiplied by 4 in each address.
            WidthSrc = Image.MyMemWidth; WidthDst = Clip.MyMemWidth;
            pDstImage = Clip.pMem;
            pSrcImage = Image.pMem;
            xs = new long[Xe]; xe = new long[Xe];
            // gx and gy map the source origin into destination units as in the other scalers; the
            // key colour plays no part in the mapping.
            gx = (Width * ImageX) / ImageWidth;
            gy = (Height * ImageY) / ImageHeight;
            for (x = Xb; x < Xe; x++)
            {
                px = x - PosX + gx;
                // The spans tile the source exactly, so each key pixel falls in exactly one block.
                xs[x] = (ImageWidth * px) / Width;
                xe[x] = ((px + 1) * ImageWidth) / Width;
            }
            for (y = Yb; y < Ye; y++)
            {
                pDstMemZero = (uint*)(((long)pDstImage) + (y * WidthDst * 4));
                py = y - PosY + gy;
                y1 = (ImageHeight * py) / Height;
                y2 = ((py + 1) * ImageHeight) / Height;
                pImageStart = (uint*)((long)pSrcImage + (y1 * WidthSrc * 4));
                pImageEnd = (uint*)((long)pSrcImage + (y2 * WidthSrc * 4));
                for (x = Xb; x < Xe; x++)
                {
                    // pDst is column x of this destination row.
                    pDst = (uint*)((long)pDstMemZero + (x * 4));
                    x1 = xs[x];
                    x2 = xe[x];
                    // PixelCount starts as the block area, and the averaging branch below replaces it
                    // with a count.
                    PixelCount = (x2 - x1) * (y2 - y1); StrideSrc = (int)(WidthSrc * 4);
                    // Set before the branch, because the single-pixel path reads *pSrc.
                    pSrcEnd = (uint*)((long)pImageStart + (x2 * 4));
                    pSrc = (uint*)((long)pImageStart + (x1 * 4));
                    // A single-pixel or empty block copies (x1, y1) unless it equals Color
                    // exactly. With Color 0xFF00FF00, a source pixel of 0xFF00FF00 leaves the
                    // destination alone, while 0xFE00FF00 is copied.
                    if (PixelCount <= 1) { SrcPixel = *pSrc; if (SrcPixel != Color) { *pDst = SrcPixel; } }
                    else { ra = 0; ga = 0; ba = 0;na = 0; PixelCount = 0; pRow = pImageStart;
                            // PixelCount was reset to 0 just before this loop and is rebuilt below as
                            // the count of non-key pixels. Key pixels add nothing to the sums or
                            // to the divisor, so a 2×2 block holding one key pixel is averaged
                            // over 3 pixels, not 4.
                            while ((ulong)pRow < (ulong)pImageEnd)
                            {
                            // pSrcSub restarts at the block's left column in each row.
                            pSrcSub = pSrc;
                            while ((ulong)pSrcSub < (ulong)pSrcEnd)
                            {
                                // A pixel that differs from Color only in byte 3 is still summed
                                // and counted.
                                if (*pSrcSub != Color)
                                {
                                    na += ((byte*)pSrcSub)[3];
                                    ra += ((byte*)pSrcSub)[2];
                                    ga += ((byte*)pSrcSub)[1];
                                    ba += ((byte*)pSrcSub)[0];
                                        // Each summed pixel is counted, so the divisor matches the
                                        // sums. In a 2 × 2 block with two key pixels whose other
                                        // two pixels hold 100 and 50 in byte 0, byte 0 is written
                                        // as (100 + 50) / 2 = 75.
                                        PixelCount++;
                                }
                                pSrcSub++;
                            }
                            // The stride is in bytes, as in the other loops.
                            pRow = (uint*)((long)pRow + StrideSrc);
                            pSrc = (uint*)((long)pSrc + StrideSrc);
                            pSrcEnd = (uint*)((long)pSrcEnd + StrideSrc);
                        }
                    // PixelCount now counts only pixels that differ from Color. If the whole block is
                    // key-coloured it stays 0, the destination pixel keeps its old value, and this
                    // test keeps the division from using a zero divisor.
                    if (PixelCount > 0)
                    {
                            ((sbyte*)pDst)[3] = (sbyte)(na / (ulong)PixelCount);
                            ((sbyte*)pDst)[2] = (sbyte)(ra / (ulong)PixelCount);
                            ((sbyte*)pDst)[1] = (sbyte)(ga / (ulong)PixelCount);
                            ((sbyte*)pDst)[0] = (sbyte)(ba / (ulong)PixelCount);
                        }}
                }
            }
        }

        /// <summary>
        /// Scales ARGB image
        /// </summary>
        public static unsafe void DrawImageARGB(ZendeLorClip Clip,
            int PosX,
            int PosY,
            int Width,
            int Height,
            ZendeLorImage Image,
            int ImageX,
            int ImageY, int ImageWidth, int ImageHeight)
        {
            // Nothing is drawn when the image, its buffer or the clip buffer is null. These checks
            // run before any division by Width or Height.
            if ((Image != null) && (Image.pMem != null)&&(Clip.pMem!=null)) {
                // Equal sizes need no scaling and go to the eight-argument DrawImageARGB overload,
                // which gets only positions and sizes.
                if ((ImageWidth == Width) && (ImageHeight == Height))
                {
                    DrawImageARGB(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY);
                }
                else
                {
                    // Both ratios use truncating integer division: Width 100 with ImageWidth 450
                    // gives gx 4, and ImageWidth 99 gives gx 0, meaning enlargement. A Width or
                    // Height of 0 that reaches this line throws DivideByZeroException.
                    int gx = ImageWidth / Width, gy = ImageHeight / Height;
                    // Both ratios are 4 or more here. For example, Width 100 with ImageWidth 800
                    // and Height 50 with ImageHeight 250 give gx 8 and gy 5.
                    if (((gx > 3) && (gy > 3)))
                    {
                        // The tier is chosen by the clip's right edge MyXe, and the guards are
                        // tested in order, so a value above 16000 never reaches the 1000 case.
                        // MyXe 20000 picks Array, 1920 picks Large and 800 picks Small.
                        switch (Clip.MyXe)
                        {
                            // A right edge above 16000 selects the Array routine above, which
                            // allocates its two span tables with new, one long per column up to
                            // MyXe.
                            case int value when value > 16000:
                                CompressWidth4XToxXHeight4XToxXARGBArray(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY, ImageWidth, ImageHeight); break;
                            // A right edge from 1001 to 16000 selects this tier.
                            case int value when value > 1000:
                                CompressWidth4XToxXHeight4XToxXARGBLarge(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY, ImageWidth, ImageHeight); break;
                            // A right edge of 1000 or less, including 0 and negative values,
                            // selects this tier.
                            default:
                                CompressWidth4XToxXHeight4XToxXARGBSmall(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY, ImageWidth, ImageHeight); break;
                        }
                    }else if ((gx != 0) && (gy != 0) && (((gx>0)&&(gx<=3)) || ((gy>0)&&(gy<=3)))) {
                        // This branch is reached when both ratios are non-zero and not both above
                        // 3; for positive sizes that means both are at least 1 and at least one is
                        // 3 or less. The nested tests choose by ratio band: exactly 1, 2, 3, or 4
                        // and above. Here gy is 1, so ImageHeight is from Height up to just under
                        // 2 × Height.
                        if (gy == 1)
                        {
                            // 800 × 600 drawn at 500 × 400 gives gx 1 and gy 1.
                            if (gx == 1)
                            {
                                // This switch, like every switch in this method, uses the same
                                // three MyXe tiers.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth1XTo2XHeight1XTo2XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth1XTo2XHeight1XTo2XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth1XTo2XHeight1XTo2XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }else if (gx == 2)
                            {
                                // 800 × 600 drawn at 300 × 400 gives gx 2 and gy 1.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth2XTo3XHeight1XTo2XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth2XTo3XHeight1XTo2XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth2XTo3XHeight1XTo2XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }else if (gx == 3)
                            {
                                // 800 × 600 drawn at 250 × 400 gives gx 3 and gy 1.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth3XTo4XHeight1XTo2XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth3XTo4XHeight1XTo2XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth3XTo4XHeight1XTo2XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }else
                            {
                                // gx is 4 or more here for positive sizes while gy is 1: 800 × 600
                                // drawn at 100 × 400 gives gx 8 and gy 1.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth4XToxXHeight1XTo2XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth4XToxXHeight1XTo2XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth4XToxXHeight1XTo2XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                        }else if (gy == 2)
                        {
                            // 800 × 600 drawn at 500 × 250 gives gx 1 and gy 2.
                            if (gx == 1)
                            {
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth1XTo2XHeight2XTo3XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth1XTo2XHeight2XTo3XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth1XTo2XHeight2XTo3XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }else if (gx == 2)
                            {
                                // 800 × 600 drawn at 300 × 250 gives gx 2 and gy 2.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth2XTo3XHeight2XTo3XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth2XTo3XHeight2XTo3XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth2XTo3XHeight2XTo3XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }else if (gx == 3)
                            {
                                // 800 × 600 drawn at 250 × 250 gives gx 3 and gy 2.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth3XTo4XHeight2XTo3XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth3XTo4XHeight2XTo3XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth3XTo4XHeight2XTo3XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }else
                            {
                                // 800 × 600 drawn at 100 × 250 gives gx 8 and gy 2.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth4XToxXHeight2XTo3XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth4XToxXHeight2XTo3XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth4XToxXHeight2XTo3XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                        }else if (gx == 1)
                        {
                            // gy is 3 or more here, since gy 1 and 2 were handled above. 800 × 600
                            // drawn at 500 × 200 gives gx 1 and gy 3.
                            if (gy == 3)
                            {
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth1XTo2XHeight3XTo4XARGBArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth1XTo2XHeight3XTo4XARGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth1XTo2XHeight3XTo4XARGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }else
                            {
                                // gx 1 with gy 4 or more: 800 × 600 drawn at 500 × 100 gives gx 1
                                // and gy 6.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth1XTo2XHeight4XToxXARGBArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth1XTo2XHeight4XToxXARGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth1XTo2XHeight4XToxXARGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                        }else if (gx == 2)
                        {
                            // 800 × 600 drawn at 300 × 200 gives gx 2 and gy 3.
                            if (gy == 3)
                            {
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth2XTo3XHeight3XTo4XARGBArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth2XTo3XHeight3XTo4XARGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth2XTo3XHeight3XTo4XARGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }else
                            {
                                // gx 2 with gy 4 or more: 800 × 600 drawn at 300 × 100 gives gx 2
                                // and gy 6.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth2XTo3XHeight4XToxXARGBArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth2XTo3XHeight4XToxXARGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth2XTo3XHeight4XToxXARGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                        }else if (((gx == 3) && (gy == 3)))
                        {
                            // Both ratios are exactly 3: 800 × 600 drawn at 250 × 200.
                            switch (Clip.MyXe)
                            {
                                case int value when value > 16000:
                                    CompressWidth3XTo4XHeight3XTo4XARGBArray(Clip,
    PosX,
    PosY,
    Width,
    Height,
    Image,
    ImageX,
    ImageY, ImageWidth, ImageHeight); break;
                                case int value when value > 1000:
                                    CompressWidth3XTo4XHeight3XTo4XARGBLarge(Clip,
    PosX,
    PosY,
    Width,
    Height,
    Image,
    ImageX,
    ImageY, ImageWidth, ImageHeight); break;
                                default:
                                    CompressWidth3XTo4XHeight3XTo4XARGBSmall(Clip,
    PosX,
    PosY,
    Width,
    Height,
    Image,
    ImageX,
    ImageY, ImageWidth, ImageHeight); break;
                            }
                        }else
                        switch (Clip.MyXe)
                        {
                            // This default is reached only when one ratio is 3 and the other is 4
                            // or more, for example 800 × 600 drawn at 250 × 100 (gx 3, gy 6) or at
                            // 100 × 200 (gx 8, gy 3). These pairs go to the general scaler, not a
                            // compress routine.
                            case int value when value > 16000:
                                DrawImageARGBArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                            case int value when value > 1000:
                                DrawImageARGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                            default:
                                DrawImageARGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                        }
                    }
                    else
                    {
                        // Reached when either ratio is 0, meaning enlargement in that direction,
                        // such as 800 × 600 drawn at 1600 × 300 (gx 0, gy 2). It also catches
                        // negative ratios.
                        switch (Clip.MyXe)
                        {
                            // The Array tier here is DrawImageARGBArray above, whose single-pixel
                            // and empty-block copy gives nearest-pixel enlargement.
                            case int value when value > 16000:
                                DrawImageARGBArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                            case int value when value > 1000:
                                DrawImageARGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                            default:
                                DrawImageARGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scales ARGB image, skipping pixels of the transparent colour
        /// </summary>
        public static unsafe void DrawImageTransparentARGB(ZendeLorClip Clip,
            int PosX,
            int PosY,
            int Width,
            int Height,
            ZendeLorImage Image,
            int ImageX,
            int ImageY, int ImageWidth, int ImageHeight,
            uint Color)
        {
            // Nothing is drawn when the image or either buffer is null.
            if ((Image != null) && (Image.pMem != null) && (Clip.pMem != null))
            {
                // Equal sizes go to the unscaled overload below, which takes the key colour but no
                // region sizes.
                if ((ImageWidth == Width) && (ImageHeight == Height))
                {
                    DrawImageTransparentARGB(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY, Color);
                }
                else
                {
                    // Transparent draws have no ratio split: every scaled draw, enlarging or
                    // reducing, uses the general key-skipping scaler, chosen by MyXe alone.
                    switch (Clip.MyXe)
                    {
                        // A right edge above 16000 selects DrawImageTransparentARGBArray above.
                        case int value when value > 16000:
                            DrawImageTransparentARGBArray(Clip,
    PosX,
    PosY,
    Width,
    Height,
    Image,
    ImageX,
    ImageY, ImageWidth, ImageHeight, Color); break;
                        // A right edge from 1001 to 16000 selects this tier.
                        case int value when value > 1000:
                            DrawImageTransparentARGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight, Color); break;
                        // A right edge of 1000 or less selects this tier.
                        default:
                            DrawImageTransparentARGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight, Color); break;
                    }
                }
            }
        }
        /// <summary>
        /// Draws image unscaled, skipping pixels of the transparent colour.
        /// </summary>
        public static unsafe void DrawImageTransparentARGB(ZendeLorClip Clip,
            int X,
            int Y,
            int Width,
            int Height,
            ZendeLorImage Image,
            int PosX,
            int PosY,
            uint Color)
        {
            // Copies source pixels one to one into the clip, skipping those equal to Color. Here X
            // and Y place the image in the destination and PosX and PosY choose the source pixel
            // that lands there, so destination (x, y) reads source (x + PosX − X, y + PosY − Y).
            int x, y;
            uint* pDImage;
            uint SrcPixel;
            uint* pSImage, pSImageZero, pDImageZero;
            long WidthSrc, WidthDst;
            long yShift;
            // Clip bounds are held in locals; every destination pixel written lies inside them.
            int Xb = Clip.MyXb, Xe = Clip.MyXe,Yb=Clip.MyYb,Ye=Clip.MyYe;
            pDImageZero = Clip.pMem;
            WidthDst = Clip.MyMemWidth;
            // Pointer arithmetic on uint* counts pixels, so adding PosX − X shifts the row start
            // by that many pixels, and indexing with the destination column x then reads source
            // column x + PosX − X. With X 100 and PosX 0, destination column 100 reads source
            // column 0.
            pSImageZero = Image.pMem + (PosX - X);
            WidthSrc = Image.MyMemWidth;
            // yShift is the row shift from destination to source. With Y 20 and PosY 0, destination
            // row 20 reads source row 0.
            yShift = PosY - Y;
            for (y = Yb; y < Ye; y++)
            {
                // Byte address of destination row y, built in ulong.
                pDImage = (uint*)((ulong)pDImageZero + (((ulong)y * (ulong)WidthDst)*4));
                // The ulong products wrap around, so when y + yShift is negative the address still
                // equals what signed arithmetic gives, in an unchecked context.
                pSImage = (uint*)((ulong)pSImageZero + (((ulong)(y+yShift) * (ulong)WidthSrc) * 4));
                // Only clip columns are read, so every source row read must hold columns Xb + PosX
                // − X to Xe − 1 + PosX − X.
                for (x = Xb; x < Xe; x++)
                {
                    // The whole-pixel compare means key pixels leave the destination untouched,
                    // and every other pixel is copied as is, alpha included, with no blending.
                    SrcPixel = pSImage[x];
                    if (SrcPixel != Color) { pDImage[x] = SrcPixel; }
                }
            }
        }
        /// <summary>
        /// Scales image with alpha
        /// </summary>
        public static unsafe void DrawImageAlpha(ZendeLorClip Clip,
            int PosX,
            int PosY,
            int Width,
            int Height,
            ZendeLorImage Image,
            int ImageX,
            int ImageY, int ImageWidth, int ImageHeight)
        {
            // Nothing is drawn when the image or either buffer is null; the checks run before the
            // ratios are divided out.
            if ((Image != null) && (Image.pMem != null) && (Clip.pMem != null))
            {
                // Same-size alpha draws go to the eight-argument DrawImageAlpha overload.
                if ((ImageWidth == Width) && (ImageHeight == Height))
                {
                    DrawImageAlpha(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY);
                }
                else
                {
                    // The ratios truncate: ImageWidth 640 over Width 200 gives gx 3, and
                    // ImageHeight 480 over Height 200 gives gy 2. A Width or Height of 0 that
                    // reaches this line throws DivideByZeroException.
                    int gx = ImageWidth / Width, gy = ImageHeight / Height;
                    // 640 × 480 drawn at 100 × 100 gives gx 6 and gy 4, both above 3.
                    if (((gx > 3) && (gy > 3)))
                    {
                        // The tier follows MyXe, the clip's right edge, tested from the largest
                        // threshold down.
                        switch (Clip.MyXe)
                        {
                            case int value when value > 16000:
                                CompressAlphaWidth4XToxXHeight4XToxXARGBArray(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY, ImageWidth, ImageHeight); break;
                            case int value when value > 1000:
                                CompressAlphaWidth4XToxXHeight4XToxXARGBLarge(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY, ImageWidth, ImageHeight); break;
                            default:
                                CompressAlphaWidth4XToxXHeight4XToxXARGBSmall(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY, ImageWidth, ImageHeight); break;
                        }
                    }
                    else if ((gx != 0) && (gy != 0) && (((gx > 0) && (gx <= 3)) || ((gy > 0) && (gy <= 3))))
                    {
                        // Both ratios are at least 1 and not both above 3; gy 1 means the
                        // destination is more than half the source height.
                        if (gy == 1)
                        {
                            // 640 × 480 drawn at 400 × 300 gives gx 1 and gy 1.
                            if (gx == 1)
                            {
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaWidth1XTo2XHeight1XTo2XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaWidth1XTo2XHeight1XTo2XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaWidth1XTo2XHeight1XTo2XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else if (gx == 2)
                            {
                                // 640 × 480 drawn at 300 × 300 gives gx 2 and gy 1.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaWidth2XTo3XHeight1XTo2XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaWidth2XTo3XHeight1XTo2XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaWidth2XTo3XHeight1XTo2XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else if (gx == 3)
                            {
                                // 640 × 480 drawn at 200 × 300 gives gx 3 and gy 1.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaWidth3XTo4XHeight1XTo2XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaWidth3XTo4XHeight1XTo2XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaWidth3XTo4XHeight1XTo2XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else
                            {
                                // gx is 4 or more with gy 1, as with 640 × 480 drawn at 150 × 300.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaWidth4XToxXHeight1XTo2XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaWidth4XToxXHeight1XTo2XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaWidth4XToxXHeight1XTo2XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                        }
                        else if (gy == 2)
                        {
                            // 640 × 480 drawn at 400 × 200 gives gx 1 and gy 2.
                            if (gx == 1)
                            {
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaWidth1XTo2XHeight2XTo3XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaWidth1XTo2XHeight2XTo3XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaWidth1XTo2XHeight2XTo3XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else if (gx == 2)
                            {
                                // 640 × 480 drawn at 300 × 200 gives gx 2 and gy 2.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaWidth2XTo3XHeight2XTo3XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaWidth2XTo3XHeight2XTo3XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaWidth2XTo3XHeight2XTo3XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else if (gx == 3)
                            {
                                // 640 × 480 drawn at 200 × 200 gives gx 3 and gy 2.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaWidth3XTo4XHeight2XTo3XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaWidth3XTo4XHeight2XTo3XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaWidth3XTo4XHeight2XTo3XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else
                            {
                                // 640 × 480 drawn at 150 × 200 gives gx 4 and gy 2.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaWidth4XToxXHeight2XTo3XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaWidth4XToxXHeight2XTo3XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaWidth4XToxXHeight2XTo3XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                        }
                        else if (gx == 1)
                        {
                            // gy is 3 or more here; 640 × 480 drawn at 400 × 150 gives gx 1 and gy
                            // 3.
                            if (gy == 3)
                            {
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaWidth1XTo2XHeight3XTo4XARGBArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaWidth1XTo2XHeight3XTo4XARGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaWidth1XTo2XHeight3XTo4XARGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else
                            {
                                // 640 × 480 drawn at 400 × 100 gives gx 1 and gy 4.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaWidth1XTo2XHeight4XToxXARGBArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaWidth1XTo2XHeight4XToxXARGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaWidth1XTo2XHeight4XToxXARGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                        }
                        else if (gx == 2)
                        {
                            // 640 × 480 drawn at 300 × 150 gives gx 2 and gy 3.
                            if (gy == 3)
                            {
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaWidth2XTo3XHeight3XTo4XARGBArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaWidth2XTo3XHeight3XTo4XARGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaWidth2XTo3XHeight3XTo4XARGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else
                            {
                                // 640 × 480 drawn at 300 × 100 gives gx 2 and gy 4.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaWidth2XTo3XHeight4XToxXARGBArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaWidth2XTo3XHeight4XToxXARGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaWidth2XTo3XHeight4XToxXARGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                        }
                        else if (((gx == 3) && (gy == 3)))
                        {
                            // 640 × 480 drawn at 200 × 150 gives gx 3 and gy 3.
                            switch (Clip.MyXe)
                            {
                                case int value when value > 16000:
                                    CompressAlphaWidth3XTo4XHeight3XTo4XARGBArray(Clip,
    PosX,
    PosY,
    Width,
    Height,
    Image,
    ImageX,
    ImageY, ImageWidth, ImageHeight); break;
                                case int value when value > 1000:
                                    CompressAlphaWidth3XTo4XHeight3XTo4XARGBLarge(Clip,
    PosX,
    PosY,
    Width,
    Height,
    Image,
    ImageX,
    ImageY, ImageWidth, ImageHeight); break;
                                default:
                                    CompressAlphaWidth3XTo4XHeight3XTo4XARGBSmall(Clip,
    PosX,
    PosY,
    Width,
    Height,
    Image,
    ImageX,
    ImageY, ImageWidth, ImageHeight); break;
                            }
                        }
                        else
                        switch (Clip.MyXe)
                        {
                            // Reached when a ratio of 3 is paired with one of 4 or more, such as
                            // 640 × 480 drawn at 200 × 100 (gx 3, gy 4) or at 150 × 150 (gx 4, gy
                            // 3). These draws use the general alpha scaler.
                            case int value when value > 16000:
                                DrawImageAlphaArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                            case int value when value > 1000:
                                DrawImageAlphaLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                            default:
                                DrawImageAlphaSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                        }
                    }
                    else
                    {
                        // Any draw with a ratio of 0, such as 640 × 480 drawn at 1280 × 240 (gx 0,
                        // gy 2), uses the general alpha scaler in the tier MyXe selects.
                        switch (Clip.MyXe)
                        {
                            case int value when value > 16000:
                                DrawImageAlphaArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                            case int value when value > 1000:
                                DrawImageAlphaLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                            default:
                                DrawImageAlphaSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scales image with alpha over the background
        /// </summary>
        public static unsafe void DrawImageAlphaBG(ZendeLorClip Clip,
            int PosX,
            int PosY,
            int Width,
            int Height,
            ZendeLorImage Image,
            int ImageX,
            int ImageY, int ImageWidth, int ImageHeight)
        {
            // Any missing image or buffer makes the call return without drawing.
            if ((Image != null) && (Image.pMem != null) && (Clip.pMem != null))
            {
                // Equal sizes take the unscaled DrawImageAlphaBG overload.
                if ((ImageWidth == Width) && (ImageHeight == Height))
                {
                    DrawImageAlphaBG(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY);
                }
                else
                {
                    // 1024 × 768 drawn at 300 × 300 gives gx 3 and gy 2.
                    int gx = ImageWidth / Width, gy = ImageHeight / Height;
                    // 1024 × 768 drawn at 200 × 150 gives gx 5 and gy 5, which selects the
                    // 4X-by-4X routine.
                    if (((gx > 3) && (gy > 3)))
                    {
                        // MyXe of exactly 16000 falls to the second tier, because the first guard
                        // is strict.
                        switch (Clip.MyXe)
                        {
                            case int value when value > 16000:
                                CompressAlphaBGWidth4XToxXHeight4XToxXARGBArray(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY, ImageWidth, ImageHeight); break;
                            case int value when value > 1000:
                                CompressAlphaBGWidth4XToxXHeight4XToxXARGBLarge(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY, ImageWidth, ImageHeight); break;
                            default:
                                CompressAlphaBGWidth4XToxXHeight4XToxXARGBSmall(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY, ImageWidth, ImageHeight); break;
                        }
                    }
                    else if ((gx != 0) && (gy != 0) && (((gx > 0) && (gx <= 3)) || ((gy > 0) && (gy <= 3))))
                    {
                        // 1024 × 768 drawn at 600 × 500 gives gx 1 and gy 1.
                        if (gy == 1)
                        {
                            if (gx == 1)
                            {
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaBGWidth1XTo2XHeight1XTo2XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaBGWidth1XTo2XHeight1XTo2XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaBGWidth1XTo2XHeight1XTo2XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else if (gx == 2)
                            {
                                // 1024 × 768 drawn at 400 × 500 gives gx 2 and gy 1.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaBGWidth2XTo3XHeight1XTo2XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaBGWidth2XTo3XHeight1XTo2XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaBGWidth2XTo3XHeight1XTo2XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else if (gx == 3)
                            {
                                // 1024 × 768 drawn at 300 × 500 gives gx 3 and gy 1.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaBGWidth3XTo4XHeight1XTo2XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaBGWidth3XTo4XHeight1XTo2XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaBGWidth3XTo4XHeight1XTo2XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else
                            {
                                // 1024 × 768 drawn at 200 × 500 gives gx 5 and gy 1.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaBGWidth4XToxXHeight1XTo2XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaBGWidth4XToxXHeight1XTo2XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaBGWidth4XToxXHeight1XTo2XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                        }
                        else if (gy == 2)
                        {
                            // 1024 × 768 drawn at 600 × 300 gives gx 1 and gy 2.
                            if (gx == 1)
                            {
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaBGWidth1XTo2XHeight2XTo3XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaBGWidth1XTo2XHeight2XTo3XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaBGWidth1XTo2XHeight2XTo3XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else if (gx == 2)
                            {
                                // 1024 × 768 drawn at 400 × 300 gives gx 2 and gy 2.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaBGWidth2XTo3XHeight2XTo3XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaBGWidth2XTo3XHeight2XTo3XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaBGWidth2XTo3XHeight2XTo3XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else if (gx == 3)
                            {
                                // 1024 × 768 drawn at 300 × 300 gives gx 3 and gy 2.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaBGWidth3XTo4XHeight2XTo3XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaBGWidth3XTo4XHeight2XTo3XARGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaBGWidth3XTo4XHeight2XTo3XARGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else
                            {
                                // 1024 × 768 drawn at 200 × 300 gives gx 5 and gy 2.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaBGWidth4XToxXHeight2XTo3XARGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaBGWidth4XToxXHeight2XTo3XARGBLarge(Clip,
    PosX,
    PosY,
    Width,
    Height,
    Image,
    ImageX,
    ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaBGWidth4XToxXHeight2XTo3XARGBSmall(Clip,
    PosX,
    PosY,
    Width,
    Height,
    Image,
    ImageX,
    ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                        }
                        else if (gx == 1)
                        {
                            // 1024 × 768 drawn at 600 × 200 gives gx 1 and gy 3.
                            if (gy == 3)
                            {
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaBGWidth1XTo2XHeight3XTo4XARGBArray(Clip,
  PosX,
  PosY,
  Width,
  Height,
  Image,
  ImageX,
  ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaBGWidth1XTo2XHeight3XTo4XARGBLarge(Clip,
  PosX,
  PosY,
  Width,
  Height,
  Image,
  ImageX,
  ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaBGWidth1XTo2XHeight3XTo4XARGBSmall(Clip,
  PosX,
  PosY,
  Width,
  Height,
  Image,
  ImageX,
  ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else
                            {
                                // 1024 × 768 drawn at 600 × 100 gives gx 1 and gy 7.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaBGWidth1XTo2XHeight4XToxXARGBArray(Clip,
  PosX,
  PosY,
  Width,
  Height,
  Image,
  ImageX,
  ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaBGWidth1XTo2XHeight4XToxXARGBLarge(Clip,
  PosX,
  PosY,
  Width,
  Height,
  Image,
  ImageX,
  ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaBGWidth1XTo2XHeight4XToxXARGBSmall(Clip,
  PosX,
  PosY,
  Width,
  Height,
  Image,
  ImageX,
  ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                        }
                        else if (gx == 2)
                        {
                            // 1024 × 768 drawn at 400 × 200 gives gx 2 and gy 3.
                            if (gy == 3)
                            {
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaBGWidth2XTo3XHeight3XTo4XARGBArray(Clip,
  PosX,
  PosY,
  Width,
  Height,
  Image,
  ImageX,
  ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaBGWidth2XTo3XHeight3XTo4XARGBLarge(Clip,
  PosX,
  PosY,
  Width,
  Height,
  Image,
  ImageX,
  ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaBGWidth2XTo3XHeight3XTo4XARGBSmall(Clip,
  PosX,
  PosY,
  Width,
  Height,
  Image,
  ImageX,
  ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else
                            {
                                // 1024 × 768 drawn at 400 × 100 gives gx 2 and gy 7.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressAlphaBGWidth2XTo3XHeight4XToxXARGBArray(Clip,
  PosX,
  PosY,
  Width,
  Height,
  Image,
  ImageX,
  ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressAlphaBGWidth2XTo3XHeight4XToxXARGBLarge(Clip,
  PosX,
  PosY,
  Width,
  Height,
  Image,
  ImageX,
  ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressAlphaBGWidth2XTo3XHeight4XToxXARGBSmall(Clip,
  PosX,
  PosY,
  Width,
  Height,
  Image,
  ImageX,
  ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                        }
                        else if (((gx == 3) && (gy == 3)))
                        {
                            // 1024 × 768 drawn at 300 × 200 gives gx 3 and gy 3.
                            switch (Clip.MyXe)
                            {
                                case int value when value > 16000:
                                    CompressAlphaBGWidth3XTo4XHeight3XTo4XARGBArray(Clip,
PosX,
PosY,
Width,
Height,
Image,
ImageX,
ImageY, ImageWidth, ImageHeight); break;
                                case int value when value > 1000:
                                    CompressAlphaBGWidth3XTo4XHeight3XTo4XARGBLarge(Clip,
PosX,
PosY,
Width,
Height,
Image,
ImageX,
ImageY, ImageWidth, ImageHeight); break;
                                default:
                                    CompressAlphaBGWidth3XTo4XHeight3XTo4XARGBSmall(Clip,
PosX,
PosY,
Width,
Height,
Image,
ImageX,
ImageY, ImageWidth, ImageHeight); break;
                            }
                        }
                        else
                        switch (Clip.MyXe)
                        {
                            // 1024 × 768 drawn at 300 × 100 (gx 3, gy 7) lands here, in the
                            // general routine.
                            case int value when value > 16000:
                                DrawImageAlphaBGArray(Clip,
PosX,
PosY,
Width,
Height,
Image,
ImageX,
ImageY, ImageWidth, ImageHeight); break;
                            case int value when value > 1000:
                                DrawImageAlphaBGLarge(Clip,
PosX,
PosY,
Width,
Height,
Image,
ImageX,
ImageY, ImageWidth, ImageHeight); break;
                            default:
                                DrawImageAlphaBGSmall(Clip,
PosX,
PosY,
Width,
Height,
Image,
ImageX,
ImageY, ImageWidth, ImageHeight); break;
                        }
                    }
                    else
                    {
                        // 1024 × 768 drawn at 2048 × 1536 gives gx 0 and gy 0, so the general
                        // routine is used.
                        switch (Clip.MyXe)
                        {
                            case int value when value > 16000:
                                DrawImageAlphaBGArray(Clip,
PosX,
PosY,
Width,
Height,
Image,
ImageX,
ImageY, ImageWidth, ImageHeight); break;
                            case int value when value > 1000:
                                DrawImageAlphaBGLarge(Clip,
PosX,
PosY,
Width,
Height,
Image,
ImageX,
ImageY, ImageWidth, ImageHeight); break;
                            default:
                                DrawImageAlphaBGSmall(Clip,
PosX,
PosY,
Width,
Height,
Image,
ImageX,
ImageY, ImageWidth, ImageHeight); break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scales RGB image
        /// </summary>
        public static unsafe void DrawImageRGB(ZendeLorClip Clip,
            int PosX,
            int PosY,
            int Width,
            int Height,
            ZendeLorImage Image,
            int ImageX,
            int ImageY, int ImageWidth, int ImageHeight)
        {
            // Nothing is drawn when the image or either buffer is null.
            if ((Image != null) && (Image.pMem != null) && (Clip.pMem != null))
            {
                if ((ImageWidth == Width) && (ImageHeight == Height))
                {
                    // Same-size RGB draws call the unscaled DrawImageARGB overload, the same one
                    // DrawImageARGB uses; only scaled draws take the RGB routines.
                    DrawImageARGB(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY);
                }
                else
                {
                    // 1920 × 1080 drawn at 960 × 540 gives gx 2 and gy 2. A Width or Height of 0
                    // that reaches this line throws DivideByZeroException.
                    int gx = ImageWidth / Width, gy = ImageHeight / Height;
                    // 1920 × 1080 drawn at 480 × 270 gives gx 4 and gy 4, which selects the 4X RGB
                    // routine shown above; it writes byte 3 as 255.
                    if (((gx > 3) && (gy > 3)))
                    {
                        // MyXe of exactly 1000 selects the last tier, and 1001 selects the middle
                        // one.
                        switch (Clip.MyXe)
                        {
                            case int value when value > 16000:
                                CompressWidth4XToxXHeight4XToxXRGBArray(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY, ImageWidth, ImageHeight); break;
                            case int value when value > 1000:
                                CompressWidth4XToxXHeight4XToxXRGBLarge(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY, ImageWidth, ImageHeight); break;
                            default:
                                CompressWidth4XToxXHeight4XToxXRGBSmall(Clip,
            PosX,
            PosY,
            Width,
            Height,
            Image,
            ImageX,
            ImageY, ImageWidth, ImageHeight); break;
                        }
                    }
                    else if ((gx != 0) && (gy != 0) && (((gx > 0) && (gx <= 3)) || ((gy > 0) && (gy <= 3))))
                    {
                        if (gy == 1)
                        {
                            // 1920 × 1080 drawn at 1280 × 720 gives gx 1 and gy 1.
                            if (gx == 1)
                            {
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth1XTo2XHeight1XTo2XRGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth1XTo2XHeight1XTo2XRGBLarge(Clip,
                            PosX,
                            PosY,
                            Width,
                            Height,
                            Image,
                            ImageX,
                            ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth1XTo2XHeight1XTo2XRGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else if (gx == 2)
                            {
                                // 1920 × 1080 drawn at 800 × 720 gives gx 2 and gy 1.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth2XTo3XHeight1XTo2XRGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth2XTo3XHeight1XTo2XRGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth2XTo3XHeight1XTo2XRGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else if (gx == 3)
                            {
                                // 1920 × 1080 drawn at 600 × 720 gives gx 3 and gy 1.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth3XTo4XHeight1XTo2XRGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth3XTo4XHeight1XTo2XRGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth3XTo4XHeight1XTo2XRGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else
                            {
                                // 1920 × 1080 drawn at 400 × 720 gives gx 4 and gy 1.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth4XToxXHeight1XTo2XRGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth4XToxXHeight1XTo2XRGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth4XToxXHeight1XTo2XRGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                        }
                        else if (gy == 2)
                        {
                            // 1920 × 1080 drawn at 1280 × 500 gives gx 1 and gy 2.
                            if (gx == 1)
                            {
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth1XTo2XHeight2XTo3XRGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth1XTo2XHeight2XTo3XRGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth1XTo2XHeight2XTo3XRGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else if (gx == 2)
                            {
                                // 1920 × 1080 drawn at 800 × 500 gives gx 2 and gy 2.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth2XTo3XHeight2XTo3XRGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth2XTo3XHeight2XTo3XRGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth2XTo3XHeight2XTo3XRGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else if (gx == 3)
                            {
                                // 1920 × 1080 drawn at 600 × 500 gives gx 3 and gy 2.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth3XTo4XHeight2XTo3XRGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth3XTo4XHeight2XTo3XRGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth3XTo4XHeight2XTo3XRGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else
                            {
                                // 1920 × 1080 drawn at 400 × 500 gives gx 4 and gy 2.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth4XToxXHeight2XTo3XRGBArray(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth4XToxXHeight2XTo3XRGBLarge(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth4XToxXHeight2XTo3XRGBSmall(Clip,
                        PosX,
                        PosY,
                        Width,
                        Height,
                        Image,
                        ImageX,
                        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                        }
                        else if (gx == 1)
                        {
                            // 1920 × 1080 drawn at 1280 × 300 gives gx 1 and gy 3.
                            if (gy == 3)
                            {
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth1XTo2XHeight3XTo4XRGBArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth1XTo2XHeight3XTo4XRGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth1XTo2XHeight3XTo4XRGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else
                            {
                                // 1920 × 1080 drawn at 1280 × 200 gives gx 1 and gy 5.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth1XTo2XHeight4XToxXRGBArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth1XTo2XHeight4XToxXRGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth1XTo2XHeight4XToxXRGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                        }
                        else if (gx == 2)
                        {
                            // 1920 × 1080 drawn at 800 × 300 gives gx 2 and gy 3.
                            if (gy == 3)
                            {
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth2XTo3XHeight3XTo4XRGBArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth2XTo3XHeight3XTo4XRGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth2XTo3XHeight3XTo4XRGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                            else
                            {
                                // 1920 × 1080 drawn at 800 × 200 gives gx 2 and gy 5.
                                switch (Clip.MyXe)
                                {
                                    case int value when value > 16000:
                                        CompressWidth2XTo3XHeight4XToxXRGBArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    case int value when value > 1000:
                                        CompressWidth2XTo3XHeight4XToxXRGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                    default:
                                        CompressWidth2XTo3XHeight4XToxXRGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                                }
                            }
                        }
                        else if (((gx == 3) && (gy == 3)))
                        {
                            // 1920 × 1080 drawn at 600 × 300 gives gx 3 and gy 3.
                            switch (Clip.MyXe)
                            {
                                case int value when value > 16000:
                                    CompressWidth3XTo4XHeight3XTo4XRGBArray(Clip,
PosX,
PosY,
Width,
Height,
Image,
ImageX,
ImageY, ImageWidth, ImageHeight); break;
                                case int value when value > 1000:
                                    CompressWidth3XTo4XHeight3XTo4XRGBLarge(Clip,
PosX,
PosY,
Width,
Height,
Image,
ImageX,
ImageY, ImageWidth, ImageHeight); break;
                                default:
                                    CompressWidth3XTo4XHeight3XTo4XRGBSmall(Clip,
PosX,
PosY,
Width,
Height,
Image,
ImageX,
ImageY, ImageWidth, ImageHeight); break;
                            }
                        }
                        else
                        switch (Clip.MyXe)
                        {
                            // For 1920 × 1080 drawn at 600 × 200 (gx 3, gy 5), the Array tier is
                            // DrawImageRGBArray above. It copies single-pixel blocks whole and
                            // averages bytes 0 to 2 of larger ones.
                            case int value when value > 16000:
                                DrawImageRGBArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                            case int value when value > 1000:
                                DrawImageRGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                            default:
                                DrawImageRGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                        }
                    }
                    else
                    {
                        // Enlargement in either direction lands here, such as 1920 × 1080 drawn at
                        // 3840 × 1000 (gx 0, gy 1).
                        switch (Clip.MyXe)
                        {
                            case int value when value > 16000:
                                DrawImageRGBArray(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                            case int value when value > 1000:
                                DrawImageRGBLarge(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                            default:
                                DrawImageRGBSmall(Clip,
        PosX,
        PosY,
        Width,
        Height,
        Image,
        ImageX,
        ImageY, ImageWidth, ImageHeight); break;
                        }
                    }
                }
            }
        }
    }
}
