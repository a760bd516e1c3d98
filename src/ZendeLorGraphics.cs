/*
 * Scales and converts images into 32-bit ARGB pixel buffers held as raw memory. The sources are
 * 32-bit and 24-bit RGB pixels, packed YUY2 and NV12 video frames, and GDI+ bitmaps. YUV pixels
 * become ARGB through one shared lookup table, which StartUp builds and every YUV path reads at
 * index (V * 256 + U) * 256 + Y. The public draw methods clip the target rectangle, then either
 * copy nearest pixels inline or pass the work on, by the size ratio of both axes, to routines that
 * fill blocks when enlarging or average samples when shrinking. Column positions come from tables
 * that each routine has a TDVideoPosition fill through a Set method before it reads the Memory
 * pointers, while rows are mapped inline. The bitmap methods pick a sample count per axis from a
 * quality factor and draw through LockBits, either over a whole buffer or through a scratch buffer
 * into a clipped rectangle.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace ZendeLor
{
    public partial class ZendeLorGraphics
    {
        #region 变量定义

        /// <summary>
        /// Lookup table of 256 * 256 * 256 ARGB values (64 MiB), allocated by CreateYUVMemory and
        /// null until then. Each YUV routine copies it into a local and reads entry (V * 256 + U) *
        /// 256 + Y, so StartUp must have run before any YUV draw.
        /// </summary>
        private static unsafe uint* pYUVMemory;
        /// <summary>
        /// Exposes the table address; before the table is built, the null pointer gives
        /// IntPtr.Zero.
        /// </summary>
        public static unsafe IntPtr YUVMemory
        {
            get
            {
                return new IntPtr(pYUVMemory);
            }
        }

        #endregion


        #region private method

        /// <summary>
        /// Picks how many source samples per axis a target pixel should average:
        /// ceil(((QualityFactor - 1) * DestValue + SrcValue) / (DestValue * QualityFactor)).
        /// QualityFactor is clamped to [1, 100], MaxFactor to [1, 200], and the result to [1,
        /// MaxFactor]. Example: SrcValue 1000 and DestValue 250 give ceil(1000 / 250) = 4 at
        /// QualityFactor 1, ceil(1250 / 500) = 3 at 2, and ceil(0.99 + 0.04) = 2 at 100. Any
        /// enlargement (SrcValue not above DestValue) gives 1.
        /// </summary>
        private static int GetStretchQuality(double QualityFactor, int MaxFactor, int SrcValue, int DestValue)
        {
            if (QualityFactor < 1)
            {
                QualityFactor = 1;
            }
            else if (QualityFactor > 100)
            {
                QualityFactor = 100;
            }

            if (MaxFactor < 1)
            {
                MaxFactor = 1;
            }
            else if (MaxFactor > 200)
            {
                MaxFactor = 200;
            }

            int ReturnValue;
            double DoubleDestValue = DestValue;
            ReturnValue = Convert.ToInt32(Math.Ceiling((
                (QualityFactor - 1.0) * DoubleDestValue + SrcValue) / (DoubleDestValue * QualityFactor)));

            // Guards against a zero or negative result when SrcValue is small or negative.
            if (ReturnValue < 1)
            {
                ReturnValue = 1;
            }

            if (ReturnValue > MaxFactor)
            {
                ReturnValue = MaxFactor;
            }

            return ReturnValue;
        }



        /// <summary>
        /// Nearest-pixel copy of a tightly packed 32-bit source, scaled to Width x Height with its
        /// top-left corner at (PosX, PosY) in the target. It writes only target columns [Xb, Xe)
        /// and rows [Yb, Ye), which the caller clips to the buffer. Source positions are measured
        /// from PosX and PosY, so a clipped start still lands on the right pixel. Example: Xb 0,
        /// PosX -10, SrcWidth 50, Width 100: the first column reads source column (10 * 50) / 100 =
        /// 5.
        /// </summary>
        private static unsafe void DrawImage32BitStretch1X(uint* pSrcMem, int SrcWidth, int SrcHeight,
            uint* pDestMem, int DestWidth, int DestHeight, int PosX, int PosY, int Width, int Height, int Xb, int Xe, int Yb, int Ye)
        {
            // An empty row range draws nothing; the do-while below needs at least one row.
            if (Yb < Ye)
            {
                int x;
                int tx;
                int xx;
                uint* pDestAddress;
                uint* pSrcLineMem;
                // Fixed-point row accumulator: the source row is yy / Height, and yy grows by
                // SrcHeight per target row. Example: SrcHeight 100, Height 200 maps target rows 0,
                // 1, 2, 3 to source rows 0, 0, 1, 1.
                int yy = (Yb - PosY) * SrcHeight;
                // Bytes per target row, so the target is taken as tightly packed with DestWidth
                // pixels per row.
                int DestWidthBytes = DestWidth * 4;

                // Pointers are cast to long for byte arithmetic.
                pDestAddress = (uint*)((Yb * DestWidth * 4) + (long)pDestMem);
                // Row count for the do-while; each pass moves the target pointer down one row.
                tx = Ye - Yb;

                do
                {
                    // The row stride is SrcWidth, so the source buffer must be tightly packed with
                    // no row padding.
                    pSrcLineMem = (uint*)((yy / Height * SrcWidth * 4) + (long)pSrcMem);

                    x = Xb;
                    if (Xb < Xe)
                    {
                        // Column accumulator built like yy: the source column is xx / Width, and
                        // xx grows by SrcWidth per target column.
                        xx = (Xb - PosX) * SrcWidth;
                        do
                        {
                            *(int*)(x * 4 + (long)pDestAddress) = *(int*)(xx / Width * 4 + (long)pSrcLineMem);
                            ++x;
                            xx += SrcWidth;
                        } while (x < Xe);
                    }

                    yy += SrcHeight;
                    pDestAddress = (uint*)(DestWidthBytes + (long)pDestAddress);
                    --tx;
                } while (tx > 0);
            }
        }

        /// <summary>
        /// Full-buffer nearest-pixel stretch. Target pixel (x, y) takes source pixel (x * SrcWidth
        /// / DestWidth, y * SrcHeight / DestHeight), computed with the accumulators xx and yy
        /// rather than by multiplying. Both buffers have tightly packed 32-bit rows. When
        /// shrinking, this simply skips source pixels; averaging is left to DrawImageBitsCompress.
        /// </summary>
        private static unsafe void DrawImage32BitStretch1X(uint* pSrcMem, int SrcWidth, int SrcHeight,
            uint* pDestMem, int DestWidth, int DestHeight)
        {
            if (0 < DestHeight)
            {
                int x;
                int tx;
                int xx;
                uint* pDestAddress;
                uint* pSrcLineMem;
                int yy = 0;
                int DestWidthBytes = DestWidth * 4;

                pDestAddress = pDestMem;
                tx = DestHeight;

                do
                {
                    // The source row is yy / DestHeight. Example: SrcHeight 3, DestHeight 6 gives
                    // rows 0, 0, 1, 1, 2, 2.
                    pSrcLineMem = (uint*)((yy / DestHeight * SrcWidth * 4) + (long)pSrcMem);

                    x = 0;
                    if (0 < DestWidth)
                    {
                        // Example: SrcWidth 5 and DestWidth 2 read columns 0 and 2 (xx 0 and 5,
                        // divided by 2).
                        xx = 0;
                        do
                        {
                            *(int*)(x * 4 + (long)pDestAddress) = *(int*)(xx / DestWidth * 4 + (long)pSrcLineMem);
                            ++x;
                            xx += SrcWidth;
                        } while (x < DestWidth);
                    }

                    pDestAddress = (uint*)(DestWidthBytes + (long)pDestAddress);
                    yy += SrcHeight;
                    --tx;
                } while (tx > 0);
            }
        }






        /// <summary>
        /// Chooses the averaging routine for a 24-bit source from the two per-axis steps, and the
        /// larger step decides. Step 1 gives a nearest-pixel stretch; steps 2 to 4 average that
        /// many samples per axis. Example: QualityX 1 and QualityY 3 fail the first two tests and
        /// take the 3X branch. A step above 4 returns false without drawing, so the caller averages
        /// with the larger step itself. SrcMemWidth is the byte stride of a source row.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private static unsafe bool DrawImage24BitStretch1XCompress4X(int QualityX, int QualityY, byte* pSrcMem, int SrcMemWidth, int SrcWidth, int SrcHeight,
            uint* pDestMem, int DestWidth, int DestHeight)
        {
            if (QualityX > 4 || QualityY > 4)
            {
                return false;
            }

            if (QualityX < 2 && QualityY < 2)
            {
                DrawImage24BitStretch1X(pSrcMem, SrcMemWidth, SrcWidth, SrcHeight, pDestMem, DestWidth, DestHeight);
            }
            else if (QualityX < 3 && QualityY < 3)
            {
                DrawImage24BitCompress2X(pSrcMem, SrcMemWidth, SrcWidth, SrcHeight, pDestMem, DestWidth, DestHeight);
            }
            else if (QualityX < 4 && QualityY < 4)
            {
                DrawImage24BitCompress3X(pSrcMem, SrcMemWidth, SrcWidth, SrcHeight, pDestMem, DestWidth, DestHeight);
            }
            else
            {
                DrawImage24BitCompress4X(pSrcMem, SrcMemWidth, SrcWidth, SrcHeight, pDestMem, DestWidth, DestHeight);
            }

            // True means one of the four routines has drawn the whole target.
            return true;
        }

        /// <summary>
        /// This is the 32-bit counterpart of the 24-bit dispatcher, with the same thresholds and
        /// the same false return for steps above 4. There is no SrcMemWidth here, so the source
        /// rows must be tightly packed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private static unsafe bool DrawImage32BitStretch1XCompress4X(int QualityX, int QualityY, uint* pSrcMem, int SrcWidth, int SrcHeight,
            uint* pDestMem, int DestWidth, int DestHeight)
        {
            if (QualityX > 4 || QualityY > 4)
            {
                return false;
            }

            if (QualityX < 2 && QualityY < 2)
            {
                DrawImage32BitStretch1X(pSrcMem, SrcWidth, SrcHeight, pDestMem, DestWidth, DestHeight);
            }
            else if (QualityX < 3 && QualityY < 3)
            {
                DrawImage32BitCompress2X(pSrcMem, SrcWidth, SrcHeight, pDestMem, DestWidth, DestHeight);
            }
            else if (QualityX < 4 && QualityY < 4)
            {
                DrawImage32BitCompress3X(pSrcMem, SrcWidth, SrcHeight, pDestMem, DestWidth, DestHeight);
            }
            else
            {
                DrawImage32BitCompress4X(pSrcMem, SrcWidth, SrcHeight, pDestMem, DestWidth, DestHeight);
            }

            return true;
        }


        /// <summary>
        /// Nearest-pixel NV12 draw with a floating-point row mapping. DrawImageNV12 uses it when
        /// either axis is enlarged less than twice or is shrunk. The target span is clipped to the
        /// buffer. SetNV12Stretch then fills three tables, indexed by target column, with the byte
        /// offsets of that column's Y sample in a luma row and of its U and V samples in a chroma
        /// row.
        /// </summary>
        private static unsafe void DrawImageNV12Stretch2X(TDVideoPosition Position, int SrcSampleMemWidth, 
            int SrcSampleHeight, IntPtr SrcMemory, int SrcWidth, int SrcHeight, RectangleF SrcRect, 
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            
            int WideValue = (int)(double)DestRect.Width;
            int HighValue = (int)(double)DestRect.Height;
            int SrcWideValue = (int)(double)SrcRect.Width;
            int SrcHighValue = (int)(double)SrcRect.Height;

            int DestX = (int)(double)DestRect.X;
            int DestY = (int)(double)DestRect.Y;
            int SrcX = (int)(double)SrcRect.X;
            int SrcY = (int)(double)SrcRect.Y;

            // Returns when the target rectangle misses the buffer or the source rectangle misses
            // the frame; both tests use truncated corners.
            if (DestX >= DestWidth || DestX + WideValue <= 0 || DestY >= DestHeight || DestY + HighValue <= 0 ||
                SrcX >= SrcWidth || SrcX + SrcWideValue <= 0 || SrcY >= SrcHeight || SrcY + SrcHighValue <= 0) return;


            int Xb;
            int Xbe;
            int Yb;
            int Ybe;

            // Clamps the target span to [0, DestWidth) x [0, DestHeight). The unclipped origin
            // DestX/DestY is kept so source mapping still measures from the real image edge.
            if (DestX < 0)
            {
                Xb = 0;
            }
            else
            {
                Xb = DestX;
            }

            if (DestX + WideValue > DestWidth)
            {
                Xbe = DestWidth;
            }
            else
            {
                Xbe = WideValue + DestX;
            }

            if (DestY < 0)
            {
                Yb = 0;
            }
            else
            {
                Yb = DestY;
            }

            if (DestY + HighValue > DestHeight)
            {
                Ybe = DestHeight;
            }
            else
            {
                Ybe = HighValue + DestY;
            }

            int* pYUVAddress;
            int py;
            int* pYAddress;
            int* pUAddress;
            int* pVAddress;
            byte* pSrcMemYY;
            long DestAddressDinc;
            int PY;
            long yInc;
            long xInc;
            byte* pSrcMemYC;
            byte* pSrcLineY;
            byte* pSrcLineC;
            int LastYOffset;
            int y;
            double Value1;
            double Value2;
            double Value3;
            int YOffset;
            byte* pUUAddress;
            byte* pVVAddress;
            byte* pY;
            uint* pDestAddress;
            // Cache of the last converted pixel. It starts as opaque black but is always written
            // before it is used, because LastYOffset starts at -1.
            uint UVPixel = 0xff000000;
            // Local copy of the shared table pointer for the loops below.
            uint* pYUVMemory = ZendeLorGraphics.pYUVMemory;
            int DestWidthBytes = DestWidth * 4;

            // This call gets the float rectangle values, where DrawImageNV12 passes truncated
            // integers.
            Position.SetNV12Stretch(Xb, Xbe, SrcRect.X, SrcRect.Width, DestRect.X, DestRect.Width);

            // Each table holds one 4-byte entry per target column, hence the Xb * 4 start of the
            // cursor below.
            pYAddress = (int*)(Position.MemoryY.ToPointer());
            pUAddress = (int*)(Position.MemoryU.ToPointer());
            pVAddress = (int*)(Position.MemoryV.ToPointer());

            pDestAddress = (uint*)(DestMemory.ToPointer());
            pSrcMemYY = (byte*)(SrcMemory.ToPointer());
            // Start of the interleaved UV plane, SrcSampleHeight luma rows after the luma start,
            // with one chroma row for each two luma rows.
            pSrcMemYC = (byte*)(SrcSampleMemWidth * SrcSampleHeight + (long)pSrcMemYY);

            y = Yb;
            if (Yb < Ybe)
            {
                // Target address biased against the Y table: adding a pointer to table entry x
                // gives target pixel x of the current row, so one cursor walks both the table and
                // the row. With pYUVAddress = pYAddress + Xb * 4, the sum is row Yb's address plus
                // Xb * 4.
                DestAddressDinc = (Yb * DestWidth * 4) - (long)pYAddress + (long)pDestAddress;
                

                do
                {
                    // The source row is SrcRect.Y + (y - DestRect.Y) * SrcRect.Height /
                    // DestRect.Height, truncated. Example: DestRect.Y 10, a 200-row target, a
                    // 100-row source and SrcRect.Y 0 map target row 15 to 2.5, so source row 2.
                    Value1 = y - (double)DestRect.Y;
                    Value2 = SrcRect.Height * Value1;
                    Value3 = Value2 / (double)DestRect.Height;

                    py = (int)(SrcRect.Y + Value3);

                    pSrcLineY = (byte*)(py * SrcSampleMemWidth + (long)pSrcMemYY);
                    // Chroma row py / 2. The U and V table offsets index this line and the Y
                    // offset indexes the luma line.
                    pSrcLineC = (byte*)(py / 2 * SrcSampleMemWidth + (long)pSrcMemYC);

                    // Reset on every row, so the first column of a row always does a fresh lookup;
                    // the cached pixel holds only within one source line.
                    LastYOffset = -1;

                    if (Xb < Xbe)
                    {
                        pYUVAddress = (int*)(Xb * 4 + (long)pYAddress);
                        // Byte distances from the Y table to the V table (xInc) and to the U table
                        // (yInc), so the same cursor reads all three entries for a column.
                        xInc = (long)pVAddress - (long)pYAddress;
                        yInc = (long)pUAddress - (long)pYAddress;
                        PY = Xbe - Xb;
                        do
                        {
                            YOffset = *pYUVAddress;
                            // A column with the same luma offset as the previous one reuses the
                            // cached pixel and skips the three reads and the lookup. This happens
                            // when several target columns map to one luma byte.
                            if (YOffset == LastYOffset)
                            {
                                *(int*)(DestAddressDinc + (long)pYUVAddress) = (int)UVPixel;
                            }
                            else
                            {
                                LastYOffset = YOffset;

                                pUUAddress = *(int*)(yInc + (long)pYUVAddress) + pSrcLineC;
                                pVVAddress = *(int*)(xInc + (long)pYUVAddress) + pSrcLineC;
                                pY = LastYOffset + pSrcLineY;

                                // Table index (V * 256 + U) * 256 + Y, times 4 bytes per entry.
                                UVPixel = (uint)*(int*)(((*pVVAddress * 256 + *pUUAddress) * 256 + *pY) * 4 + (long)pYUVMemory);
                                *(int*)(DestAddressDinc + (long)pYUVAddress) = (int)UVPixel;
                            }
                            // Advancing the table cursor also advances the target pixel through
                            // the bias.
                            pYUVAddress = (int*)((long)pYUVAddress + 4);
                            --PY;
                        } while (PY > 0);
                    }

                    ++y;
                    DestAddressDinc = DestWidthBytes + DestAddressDinc;
                } while (y < Ybe);
            }
        }

        /// <summary>
        /// Enlarging NV12 draw that walks source pixels instead of target pixels. Each source pixel
        /// in the covered part of SrcRect is converted once and written into a whole block of the
        /// target. The block's columns come from the BeginX and EndX tables that SetNV12StretchX2
        /// fills per source column, and its rows come from DestSrcHighScale. The NV12
        /// stretch-quality wrappers and DrawImageNV12, for ratios from 2 up to 5, land here.
        /// </summary>
        private static unsafe void DrawImageNV12Stretch5X(TDVideoPosition Position, int SrcSampleMemWidth,
            int SrcSampleHeight, IntPtr SrcMemory, int SrcWidth, int SrcHeight, RectangleF SrcRect,
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            float DestWide = DestRect.Width;
            float DestHigh = DestRect.Height;
            float SrcWide = SrcRect.Width;
            float SrcHigh = SrcRect.Height;

            float DestX = DestRect.X;
            float DestY = DestRect.Y;
            float SrcX = SrcRect.X;
            float SrcY = SrcRect.Y;

            // The same cull as the other routines, done in float and double without truncating
            // first.
            if (DestX >= DestWidth || (double)DestX + DestWide <= 0 || DestY >= DestHeight || (double)DestY + DestHigh <= 0 ||
                SrcX >= SrcWidth || (double)SrcX + SrcWide <= 0 || SrcY >= SrcHeight || (double)SrcY + SrcHigh <= 0)
                return;

            // This loop runs over source pixels, not target pixels. The end edges are rounded up so
            // a partly covered pixel is painted, and the clamp to SrcWidth/SrcHeight keeps the
            // reads inside the frame.
            int Xb = (int)(double)SrcX;
            // Example: SrcX 2.5 and SrcWide 3 give source columns 2 through 5 (the ceiling of 5.5
            // is 6, exclusive).
            int Xe = (int)Math.Ceiling((double)SrcX + SrcWide);

            int Yb = (int)(double)SrcY;
            int Ye = (int)Math.Ceiling((double)SrcY + SrcHigh);

            if (Xb < 0) Xb = 0;
            if (Xe > SrcWidth) Xe = SrcWidth;
            if (Yb < 0) Yb = 0;
            if (Ye > SrcHeight) Ye = SrcHeight;

            uint iSrcValue;
            int iSrcXbX;
            int iDestX;
            int iDestXe;
            int* pEndXAddress;
            int* pBeginX;
            int* pEndX;
            int x;
            int xx;
            int y;
            long xInc;
            int xxInc;
            int yHigh;
            double YSub;
            int iDestSrcYb;
            int iDestSrcYe;
            uint* pDestAddress;
            uint* pDestMemory = (uint*)(DestMemory.ToPointer());
            byte* pSrcMemYY = (byte*)(SrcMemory.ToPointer());
            byte* pSrcMemYC = (byte*)(SrcSampleMemWidth * SrcSampleHeight + (long)pSrcMemYY);
            byte* pSrcYAddress;
            byte* pSrcMemUU;
            byte* pSrcMemVV;
            uint* pYUVMemory = ZendeLorGraphics.pYUVMemory;

            // Target rows start at DestRect.Top, truncated.
            int DestYb = (int)(double)DestRect.Top;
            // Target row limit is rounded up the same way, clamped to the buffer.
            int DestYe = (int)Math.Ceiling(DestRect.Bottom);

            if (DestYb < 0) DestYb = 0;
            if (DestYe > DestHeight) DestYe = DestHeight;

            // Row scale widened by half a pixel. Example: SrcHigh 10 and DestHigh 50 give 5.05.
            // With SrcY and DestY 0, source row 3 then covers target rows 15 (from 15.15) through
            // 19 (20.2 truncates to 20, exclusive), and row 9 reaches 50.5, which is cut to
            // DestYe.
            float DestSrcHighScale = (float)((DestHigh + 0.5) / SrcHigh);

            // Fills the per-source-column spans: entries x of MemoryBeginX and MemoryEndX bound
            // the target columns that source column x paints.
            Position.SetNV12StretchX2(Xb, Xe, SrcX, SrcWide, DestX, DestWide, DestWidth);
            pBeginX = (int*)Position.MemoryBeginX.ToPointer();
            pEndX = (int*)Position.MemoryEndX.ToPointer();

            y = Yb;
            if (Yb < Ye)
            {
                // Luma row pointer, advanced one stride per source row at the bottom of the loop.
                pSrcYAddress = (byte*)(Yb * SrcSampleMemWidth + (long)pSrcMemYY);

                do
                {
                    // Chroma row y / 2, because NV12 has one UV row for two luma rows.
                    pSrcMemUU = (byte*)(y / 2 * SrcSampleMemWidth + (long)pSrcMemYC);

                    YSub = y - (double)SrcY;
                    // Target rows [iDestSrcYb, iDestSrcYe) for source row y, clipped next to
                    // [DestYb, DestYe). After clipping the range can be empty; the row then paints
                    // nothing, though its columns are still stepped through.
                    iDestSrcYb = (int)(DestSrcHighScale * YSub + DestY);
                    iDestSrcYe = (int)((YSub + 1) * DestSrcHighScale + DestY);

                    if (iDestSrcYb < DestYb) iDestSrcYb = DestYb;
                    if (iDestSrcYe > DestYe) iDestSrcYe = DestYe;

                    x = Xb;
                    if (Xb < Xe)
                    {
                        // V follows U in each interleaved pair.
                        pSrcMemVV = pSrcMemUU + 1;

                        pEndXAddress = (int*)(Xb * 4 + (long)pEndX);
                        // Byte distance from the EndX table to the BeginX table, so one cursor
                        // reads both ends of a span.
                        xInc = (long)pBeginX - (long)pEndX;

                        do
                        {
                            // Rounds x down to even, because each UV pair serves two luma columns.
                            // Example: x 5 gives 4, so U is byte 4 and V is byte 5 of the chroma
                            // row.
                            iSrcXbX = x / 2 * 2;

                            iSrcValue = (uint)(*(int*)(((*(pSrcMemVV + iSrcXbX) * 256 + *(pSrcMemUU + iSrcXbX)) * 256 + *(pSrcYAddress + x)) * 4 + (long)pYUVMemory));

                            // Target span [iDestX, iDestXe) for source column x.
                            iDestX = *(int*)(xInc + (long)pEndXAddress);
                            iDestXe = *pEndXAddress;

                            if (iDestSrcYb < iDestSrcYe)
                            {
                                xxInc = DestWidth * 4;
                                pDestAddress = (uint*)(iDestSrcYb * DestWidth * 4 + (long)pDestMemory);
                                yHigh = iDestSrcYe - iDestSrcYb;
                                // Fills the block row by row with the same pixel across [iDestX,
                                // iDestXe); an empty column span writes nothing.
                                do
                                {
                                    xx = iDestX;
                                    if (iDestX < iDestXe)
                                    {
                                        do
                                        {
                                            *(int*)(xx * 4 + (long)pDestAddress) = (int)iSrcValue;
                                            ++xx;
                                        } while (xx < iDestXe);
                                    }
                                    pDestAddress = (uint*)(xxInc + (long)pDestAddress);
                                    --yHigh;
                                } while (yHigh > 0);
                            }
                            ++x;
                            pEndXAddress = (int*)((long)pEndXAddress + 4);
                        } while (x < Xe);
                    }
                    ++y;
                    // The luma row advances one stride per source row, while the chroma row is
                    // recomputed from y on each pass.
                    pSrcYAddress = (byte*)(SrcSampleMemWidth + (long)pSrcYAddress);
                } while (y < Ye);
            }
        }



        /// <summary>
        /// The source layouts the general quality routines read: 32-bit pixels (row stride in
        /// bytes), packed YUY2, and NV12 (a Y plane followed by an interleaved UV plane).
        /// </summary>
        private enum SourceFormat { Bgra32, YUY2, NV12 }

        /// <summary>
        /// Builds the YUV lookup table behind pYUVMemory once: BT.601 limited range, entry
        /// [(V * 256 + U) * 256 + Y] = 0xFF000000 | R &lt;&lt; 16 | G &lt;&lt; 8 | B. The table is filled
        /// before it is published, so a reader never sees a half-built table.
        /// </summary>
        private static unsafe bool CreateYUVMemory()
        {
            // Returns at once when the table already exists, so repeated calls keep the one table.
            if (pYUVMemory != null) return true;
            // 256 * 256 * 256 entries of 4 bytes. A null result returns false and leaves
            // pYUVMemory null.
            uint* pTable = (uint*)CRuntime.malloc(256 * 256 * 256 * 4);
            if (pTable == null) return false;
            for (int v = 0; v < 256; v++)
            {
                for (int u = 0; u < 256; u++)
                {
                    // The run of 256 entries for this V and U, indexed by Y.
                    uint* pEntry = pTable + (v * 256 + u) * 256;
                    for (int y = 0; y < 256; y++)
                    {
                        // Fixed point with 8 fraction bits: c is the scaled luma plus 128 for
                        // rounding before the >> 8. Example: Y 235 with U and V at 128 gives c =
                        // 298 * 219 + 128 = 65390, and each channel is 65390 >> 8 = 255, white; Y
                        // 16 gives c = 128, black.
                        int c = 298 * (y - 16) + 128;
                        int r = (c + 409 * (v - 128)) >> 8;
                        int g = (c - 100 * (u - 128) - 208 * (v - 128)) >> 8;
                        int b = (c + 516 * (u - 128)) >> 8;
                        // Clamps each channel to 0..255, because out-of-range YUV combinations
                        // give values outside it.
                        r = r < 0 ? 0 : r > 255 ? 255 : r;
                        g = g < 0 ? 0 : g > 255 ? 255 : g;
                        b = b < 0 ? 0 : b > 255 ? 255 : b;
                        pEntry[y] = 0xFF000000u | (uint)(r << 16 | g << 8 | b);
                    }
                }
            }
            pYUVMemory = pTable;
            return true;
        }

        /// <summary>
        /// Reads one source pixel as 32-bit ARGB. For Bgra32 Y is the pixel index in the row; for
        /// YUY2 and NV12, Y, U and V are the byte offsets the Position tables hold, U and V taken
        /// from the row itself (YUY2) or from chroma row Row / 2 of the plane at pChroma (NV12).
        /// </summary>
        private static unsafe uint GetSample(SourceFormat Format, byte* pSrc, int SrcMemWidth, byte* pChroma, int Row, int Y, int U, int V)
        {
            // Every format uses SrcMemWidth as the row stride in bytes.
            byte* pLine = pSrc + (long)Row * SrcMemWidth;
            if (Format == SourceFormat.Bgra32) return ((uint*)pLine)[Y];
            // Chroma is read from pChroma only for NV12, so YUY2 callers may pass null.
            byte* pUV = Format == SourceFormat.NV12 ? pChroma + (long)(Row / 2) * SrcMemWidth : pLine;
            // The same table index as the inline loops: (V * 256 + U) * 256 + Y.
            return pYUVMemory[(pUV[V] * 256 + pUV[U]) * 256 + pLine[Y]];
        }

        /// <summary>
        /// Writes a pixel, or with Alpha blends it source-over by its alpha, per byte dst = (src *
        /// a + dst * (255 - a)) / 255, keeping the target's alpha.
        /// </summary>
        private static unsafe void PutPixel(uint* pDest, uint Src, bool Alpha)
        {
            if (!Alpha)
            {
                *pDest = Src;
                return;
            }
            ZendeLorStretch.Blend(pDest, Src, 1);
        }

        /// <summary>
        /// Per-channel rounded mean of four pixels.
        /// </summary>
        private static uint Average4(uint p1, uint p2, uint p3, uint p4)
        {
            uint Result = 0;
            // s walks the four byte lanes at shifts 0, 8, 16 and 24.
            for (int s = 0; s < 32; s += 8)
            {
                // Each lane, alpha included, is summed and rounded by adding 2 before dividing by
                // 4; the largest sum is 1022, so the quotient stays within a byte. Example: 10,
                // 11, 12 and 13 give (46 + 2) / 4 = 12.
                Result |= (((p1 >> s) & 255) + ((p2 >> s) & 255) + ((p3 >> s) & 255) + ((p4 >> s) & 255) + 2) / 4 << s;
            }
            return Result;
        }

        /// <summary>
        /// The general quality stretch for 32-bit and YUY2 sources, the same block filling as
        /// DrawImageNV12Stretch5X: each source pixel in SrcRect is read once and fills the target
        /// span its column table gives times the rows its scale gives. The spans of neighbouring
        /// columns meet without overlap, so when shrinking each target pixel takes exactly one
        /// source pixel (the spans of the others are empty). SrcMemWidth is the row stride in bytes.
        /// </summary>
        private static unsafe void DrawImageStretchQuality(TDVideoPosition Position, SourceFormat Format, bool Alpha, IntPtr SrcMemory, int SrcMemWidth,
            int SrcWidth, int SrcHeight, RectangleF SrcRect, IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            // Source pixels touched by SrcRect: edges are floored and ceiled, then clamped to the
            // frame. Target rows are rounded the same way and clamped to the buffer.
            int Xb = Math.Max(0, (int)Math.Floor(SrcRect.X));
            int Xe = Math.Min(SrcWidth, (int)Math.Ceiling(SrcRect.Right));
            int Yb = Math.Max(0, (int)Math.Floor(SrcRect.Y));
            int Ye = Math.Min(SrcHeight, (int)Math.Ceiling(SrcRect.Bottom));
            int DestYb = Math.Max(0, (int)(double)DestRect.Y);
            int DestYe = Math.Min(DestHeight, (int)Math.Ceiling(DestRect.Bottom));
            // Returns when any range is empty, so the loops below always have work.
            if (Xb >= Xe || Yb >= Ye || DestYb >= DestYe) return;

            // The loop reads MemoryY, MemoryU and MemoryV only for YUY2, where they give
            // per-column byte offsets; Bgra32 needs only the span tables.
            if (Format == SourceFormat.YUY2)
                Position.SetYUY2StretchQualityX2(Xb, Xe, SrcRect.X, SrcRect.Width, DestRect.X, DestRect.Width, DestWidth, SrcWidth);
            else
                Position.SetStretchQualityX2(Xb, Xe, SrcRect.X, SrcRect.Width, DestRect.X, DestRect.Width, DestWidth);
            int* pBeginX = (int*)Position.MemoryBeginX.ToPointer();
            int* pEndX = (int*)Position.MemoryEndX.ToPointer();
            int* pYAddress = (int*)Position.MemoryY.ToPointer();
            int* pUAddress = (int*)Position.MemoryU.ToPointer();
            int* pVAddress = (int*)Position.MemoryV.ToPointer();
            byte* pSrc = (byte*)SrcMemory.ToPointer();
            uint* pDestMemory = (uint*)DestMemory.ToPointer();
            // The same widened row scale as the column tables use.
            float DestSrcHighScale = (float)((DestRect.Height + 0.5) / SrcRect.Height);

            // One pass per source row; each pass fills that row's target rows for every column.
            for (int y = Yb; y < Ye; y++)
            {
                double YSub = y - (double)SrcRect.Y;
                // Target rows for source row y, with the same arithmetic as
                // DrawImageNV12Stretch5X. When Top is not below Bottom, the column loop does not
                // run at all.
                int Top = Math.Max(DestYb, (int)(DestSrcHighScale * YSub + DestRect.Y));
                int Bottom = Math.Min(DestYe, (int)((YSub + 1) * DestSrcHighScale + DestRect.Y));
                for (int x = Xb; Top < Bottom && x < Xe; x++)
                {
                    // Skips columns whose target span is empty before reading the pixel, as the
                    // unpicked columns are when shrinking.
                    if (pBeginX[x] >= pEndX[x]) continue;
                    // YUY2 takes its byte offsets from the tables, while Bgra32 reads pixel x
                    // directly.
                    uint Pixel = Format == SourceFormat.YUY2
                        ? GetSample(Format, pSrc, SrcMemWidth, null, y, pYAddress[x], pUAddress[x], pVAddress[x])
                        : GetSample(Format, pSrc, SrcMemWidth, null, y, x, 0, 0);
                    for (int yy = Top; yy < Bottom; yy++)
                    {
                        uint* pDestLine = pDestMemory + (long)yy * DestWidth;
                        // With Alpha set, every pixel of the block is blended by PutPixel rather
                        // than stored.
                        for (int xx = pBeginX[x]; xx < pEndX[x]; xx++) PutPixel(pDestLine + xx, Pixel, Alpha);
                    }
                }
            }
        }

        /// <summary>
        /// The general two-by-two compression for 32-bit, YUY2 and NV12 sources: each target pixel
        /// averages the source pixels at one and two thirds of its source run on both axes, the
        /// columns coming from the Position CompressX2 tables. SrcMemWidth is the row stride in
        /// bytes; NV12's chroma plane starts SrcSampleHeight rows after the luma.
        /// </summary>
        private static unsafe void DrawImageCompressX2(TDVideoPosition Position, SourceFormat Format, bool Alpha, IntPtr SrcMemory, int SrcMemWidth, int SrcSampleHeight,
            int SrcWidth, int SrcHeight, RectangleF SrcRect, IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            int DestX = (int)(double)DestRect.X;
            int DestY = (int)(double)DestRect.Y;
            int WideValue = (int)(double)DestRect.Width;
            int HighValue = (int)(double)DestRect.Height;
            int SrcX = (int)(double)SrcRect.X;
            int SrcY = (int)(double)SrcRect.Y;
            int SrcWideValue = (int)(double)SrcRect.Width;
            int SrcHighValue = (int)(double)SrcRect.Height;

            // Any rectangle or buffer under one pixel returns. Sizes are truncated toward zero
            // first, so a width of 0.9 counts as 0.
            if (WideValue < 1 || HighValue < 1 || SrcWideValue < 1 || SrcHighValue < 1 ||
                SrcWidth < 1 || SrcHeight < 1 || DestWidth < 1 || DestHeight < 1) return;

            // Target span clipped to the buffer; the unclipped DestX and DestY stay the origin for
            // source mapping.
            int Xb = Math.Max(0, DestX);
            int Xbe = Math.Min(DestWidth, DestX + WideValue);
            int Yb = Math.Max(0, DestY);
            int Ybe = Math.Min(DestHeight, DestY + HighValue);
            if (Xb >= Xbe || Yb >= Ybe) return;

            // Each table variant fills two sample positions per target column, one set in
            // MemoryY/U/V and one in MemoryYB/UB/VB. For Bgra32 the Y entries are pixel indices,
            // and GetSample ignores U and V.
            if (Format == SourceFormat.YUY2) Position.SetYUY2CompressX2(Xb, Xbe, SrcX, SrcWideValue, DestX, WideValue);
            else if (Format == SourceFormat.NV12) Position.SetNV12CompressX2(Xb, Xbe, SrcX, SrcWideValue, DestX, WideValue);
            else Position.SetCompressX2(Xb, Xbe, SrcX, SrcWideValue, DestX, WideValue);
            int* pY = (int*)Position.MemoryY.ToPointer();
            int* pU = (int*)Position.MemoryU.ToPointer();
            int* pV = (int*)Position.MemoryV.ToPointer();
            int* pYB = (int*)Position.MemoryYB.ToPointer();
            int* pUB = (int*)Position.MemoryUB.ToPointer();
            int* pVB = (int*)Position.MemoryVB.ToPointer();
            byte* pSrc = (byte*)SrcMemory.ToPointer();
            // Start of the chroma plane. The YUY2 and Bgra32 callers pass SrcSampleHeight 0, which
            // makes it the luma start, and GetSample reads it only for NV12.
            byte* pChroma = pSrc + (long)SrcMemWidth * SrcSampleHeight;
            uint* pDestMemory = (uint*)DestMemory.ToPointer();

            // Each target row picks its own two source rows.
            for (int y = Yb; y < Ybe; y++)
            {
                // Rows the same way the tables pick columns: the run [Start, Start + Span) and
                // samples at its thirds.
                int Start = (y - DestY) * SrcHighValue / HighValue + SrcY;
                // Example: SrcHighValue 300, HighValue 100, y - DestY 5 and SrcY 0 give Start 15,
                // Span 3, Row1 16 and Row2 17. At exactly 2:1, Span is 2 and the rows are Start
                // and Start + 1. Below 2:1, Span can be 1, and both rows are then Start.
                int Span = (y - DestY + 1) * SrcHighValue / HighValue + SrcY - Start;
                int Row1 = Span / 3 + Start;
                int Row2 = (Span << 1) / 3 + Start;
                uint* pDestLine = pDestMemory + (long)y * DestWidth;
                for (int x = Xb; x < Xbe; x++)
                {
                    // Four samples per target pixel (two rows by the two column sets), averaged
                    // per channel and then written or blended.
                    PutPixel(pDestLine + x, Average4(
                        GetSample(Format, pSrc, SrcMemWidth, pChroma, Row1, pY[x], pU[x], pV[x]),
                        GetSample(Format, pSrc, SrcMemWidth, pChroma, Row1, pYB[x], pUB[x], pVB[x]),
                        GetSample(Format, pSrc, SrcMemWidth, pChroma, Row2, pY[x], pU[x], pV[x]),
                        GetSample(Format, pSrc, SrcMemWidth, pChroma, Row2, pYB[x], pUB[x], pVB[x])), Alpha);
                }
            }
        }

        /// <summary>
        /// The general full-buffer draw of a 24-bit or 32-bit source (PixelBytes 3 or 4, rows
        /// SrcMemWidth bytes apart): each target pixel averages Factor x Factor source pixels spread
        /// evenly over its source area, so Factor 1 is a nearest-pixel stretch. 24-bit pixels come
        /// out opaque.
        /// </summary>
        private static unsafe void DrawImageBitsCompress(int Factor, byte* pSrcMem, int SrcMemWidth, int PixelBytes, int SrcWidth, int SrcHeight,
            uint* pDestMem, int DestWidth, int DestHeight)
        {
            // A Factor below 1 or an empty source returns; a zero DestWidth or DestHeight simply
            // skips the loops.
            if (Factor < 1 || SrcWidth < 1 || SrcHeight < 1) return;
            // The sample total per pixel, also used for rounding by adding Count / 2.
            int Count = Factor * Factor;
            // Every target pixel is written, with no clipping: the target is the whole DestWidth x
            // DestHeight buffer.
            for (int y = 0; y < DestHeight; y++)
            {
                uint* pDestLine = pDestMem + (long)y * DestWidth;
                for (int x = 0; x < DestWidth; x++)
                {
                    int b = 0, g = 0, r = 0, a = 0;
                    for (int j = 0; j < Factor; j++)
                    {
                        // Sample row (y * Factor + j) * SrcHeight / (DestHeight * Factor),
                        // computed in long so the product does not overflow int. Example: Factor
                        // 2, SrcHeight 400, DestHeight 100 and y 3 give row 12 for j 0 and row 14
                        // for j 1, spread over source rows 12..15.
                        byte* pLine = pSrcMem + (long)((y * Factor + j) * (long)SrcHeight / ((long)DestHeight * Factor)) * SrcMemWidth;
                        for (int i = 0; i < Factor; i++)
                        {
                            // The same spread over columns; the pixel index is multiplied by
                            // PixelBytes to give a byte offset.
                            byte* p = pLine + (x * Factor + i) * (long)SrcWidth / ((long)DestWidth * Factor) * PixelBytes;
                            // Bytes are read in B, G, R order (then A for 32-bit), the memory
                            // order of GDI+ 24-bit and 32-bit pixels.
                            b += p[0];
                            g += p[1];
                            r += p[2];
                            // 24-bit pixels count as alpha 255, so the output is opaque.
                            a += PixelBytes == 4 ? p[3] : 255;
                        }
                    }
                    // Each channel is rounded to nearest by adding Count / 2 and packed as ARGB.
                    pDestLine[x] = (uint)((a + Count / 2) / Count << 24 | (r + Count / 2) / Count << 16 |
                        (g + Count / 2) / Count << 8 | (b + Count / 2) / Count);
                }
            }
        }

        /// <summary>
        /// Step 1 averages a single sample, which makes this the nearest-pixel stretch for 24-bit
        /// sources.
        /// </summary>
        private static unsafe void DrawImage24BitStretch1X(byte* pSrcMem, int SrcMemWidth, int SrcWidth, int SrcHeight, uint* pDestMem, int DestWidth, int DestHeight)
        {
            DrawImageBitsCompress(1, pSrcMem, SrcMemWidth, 3, SrcWidth, SrcHeight, pDestMem, DestWidth, DestHeight);
        }

        private static unsafe void DrawImage24BitCompress2X(byte* pSrcMem, int SrcMemWidth, int SrcWidth, int SrcHeight, uint* pDestMem, int DestWidth, int DestHeight)
        {
            DrawImageBitsCompress(2, pSrcMem, SrcMemWidth, 3, SrcWidth, SrcHeight, pDestMem, DestWidth, DestHeight);
        }

        private static unsafe void DrawImage24BitCompress3X(byte* pSrcMem, int SrcMemWidth, int SrcWidth, int SrcHeight, uint* pDestMem, int DestWidth, int DestHeight)
        {
            DrawImageBitsCompress(3, pSrcMem, SrcMemWidth, 3, SrcWidth, SrcHeight, pDestMem, DestWidth, DestHeight);
        }

        private static unsafe void DrawImage24BitCompress4X(byte* pSrcMem, int SrcMemWidth, int SrcWidth, int SrcHeight, uint* pDestMem, int DestWidth, int DestHeight)
        {
            DrawImageBitsCompress(4, pSrcMem, SrcMemWidth, 3, SrcWidth, SrcHeight, pDestMem, DestWidth, DestHeight);
        }

        /// <summary>
        /// 32-bit sources are read with a row stride of SrcWidth * 4 bytes, so their rows must be
        /// tightly packed.
        /// </summary>
        private static unsafe void DrawImage32BitCompress2X(uint* pSrcMem, int SrcWidth, int SrcHeight, uint* pDestMem, int DestWidth, int DestHeight)
        {
            DrawImageBitsCompress(2, (byte*)pSrcMem, SrcWidth * 4, 4, SrcWidth, SrcHeight, pDestMem, DestWidth, DestHeight);
        }

        private static unsafe void DrawImage32BitCompress3X(uint* pSrcMem, int SrcWidth, int SrcHeight, uint* pDestMem, int DestWidth, int DestHeight)
        {
            DrawImageBitsCompress(3, (byte*)pSrcMem, SrcWidth * 4, 4, SrcWidth, SrcHeight, pDestMem, DestWidth, DestHeight);
        }

        private static unsafe void DrawImage32BitCompress4X(uint* pSrcMem, int SrcWidth, int SrcHeight, uint* pDestMem, int DestWidth, int DestHeight)
        {
            DrawImageBitsCompress(4, (byte*)pSrcMem, SrcWidth * 4, 4, SrcWidth, SrcHeight, pDestMem, DestWidth, DestHeight);
        }

        /// <summary>
        /// Locks the bitmap's bits as 32-bit ARGB or 24-bit RGB, takes the step on each axis from
        /// GetStretchQuality and draws over the whole target through the matching dispatcher; a
        /// step the dispatcher refuses (above 4) averages that many pixels per axis directly.
        /// </summary>
        private static unsafe bool DrawImageQualityStretch(bool Is32Bit, double QualityFactor, int MaxFactor, Bitmap Image, uint* pDestMem, int DestWidth, int DestHeight)
        {
            // Refuses a null bitmap, a null target or an empty target; false means nothing was
            // drawn.
            if (Image == null || pDestMem == null || DestWidth < 1 || DestHeight < 1) return false;
            int Width = Image.Width;
            int Height = Image.Height;
            // The steps are worked out per axis from the bitmap and target sizes, and the
            // dispatchers then go by the larger one.
            int QualityX = GetStretchQuality(QualityFactor, MaxFactor, Width, DestWidth);
            int QualityY = GetStretchQuality(QualityFactor, MaxFactor, Height, DestHeight);
            // When the bitmap stores a different format, LockBits returns its pixels converted to
            // the requested one, so the routines below see only 24-bit BGR or 32-bit BGRA.
            System.Drawing.Imaging.BitmapData Data = Image.LockBits(new Rectangle(0, 0, Width, Height), System.Drawing.Imaging.ImageLockMode.ReadOnly,
                Is32Bit ? System.Drawing.Imaging.PixelFormat.Format32bppArgb : System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            try
            {
                byte* pSrcMem = (byte*)Data.Scan0.ToPointer();
                // The 32-bit path passes Width as the row length, matching its tight-row routines.
                // The 24-bit path passes Data.Stride, which GDI+ pads to a multiple of 4 bytes.
                bool Done = Is32Bit
                    ? DrawImage32BitStretch1XCompress4X(QualityX, QualityY, (uint*)pSrcMem, Width, Height, pDestMem, DestWidth, DestHeight)
                    : DrawImage24BitStretch1XCompress4X(QualityX, QualityY, pSrcMem, Data.Stride, Width, Height, pDestMem, DestWidth, DestHeight);
                if (!Done)
                {
                    // Fallback for a step above 4: averages max(QualityX, QualityY) samples per
                    // axis, up to MaxFactor. Example: QualityX 6 and QualityY 2 average 36 samples
                    // per target pixel.
                    DrawImageBitsCompress(Math.Max(QualityX, QualityY), pSrcMem, Data.Stride, Is32Bit ? 4 : 3, Width, Height, pDestMem, DestWidth, DestHeight);
                }
            }
            finally
            {
                // Unlocks in finally, so the bitmap is released even if drawing throws.
                Image.UnlockBits(Data);
            }
            return true;
        }

        /// <summary>
        /// Rectangle form: draws the bitmap with quality into a scratch buffer of Rect's size, then
        /// places that 1:1 at Rect through the clipped DrawImage32BitStretch1X, so parts of Rect
        /// outside the target are cut off.
        /// </summary>
        private static unsafe bool DrawImageQualityStretch(bool Is32Bit, double QualityFactor, int MaxFactor, Bitmap Image, IntPtr Memory, int MemoryWidth, int MemoryHeight, Rectangle Rect)
        {
            // Only the rectangle and the memory are checked here; the bitmap and sizes are checked
            // by the call below.
            if (Rect.Width < 1 || Rect.Height < 1 || Memory == IntPtr.Zero) return false;
            // Scratch buffer of Rect.Width * Rect.Height pixels. After allocation it is freed with
            // CRuntime.free on both the success and the failure path.
            uint* pScratch = (uint*)CRuntime.malloc((uint)Rect.Width * (uint)Rect.Height * 4);
            if (pScratch == null) return false;
            bool Result = DrawImageQualityStretch(Is32Bit, QualityFactor, MaxFactor, Image, pScratch, Rect.Width, Rect.Height);
            if (Result)
            {
                // Source size and placed size are equal, so the stretch becomes a 1:1 copy. The
                // span [max(0, X), min(MemoryWidth, Right)) keeps writes inside the target, while
                // PosX and PosY at Rect.X and Rect.Y keep the source offset right. Example: Rect.X
                // -20 starts writing at column 0 with scratch column 20.
                DrawImage32BitStretch1X(pScratch, Rect.Width, Rect.Height, (uint*)Memory.ToPointer(), MemoryWidth, MemoryHeight,
                    Rect.X, Rect.Y, Rect.Width, Rect.Height, Math.Max(0, Rect.X), Math.Min(MemoryWidth, Rect.Right),
                    Math.Max(0, Rect.Y), Math.Min(MemoryHeight, Rect.Bottom));
            }
            CRuntime.free(pScratch);
            return Result;
        }

        /// <summary>
        /// All four YUY2 stretch-quality wrappers draw the same way through
        /// DrawImageStretchQuality; the step in the name reflects only which branch of
        /// DrawImageYUY2Quality chose it.
        /// </summary>
        private static void DrawImageYUY2StretchQuality2X(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth,
            int SrcWidth, int SrcHeight, RectangleF SrcRect, IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageStretchQuality(Position, SourceFormat.YUY2, false, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        private static void DrawImageYUY2StretchQuality3X(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth,
            int SrcWidth, int SrcHeight, RectangleF SrcRect, IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageStretchQuality(Position, SourceFormat.YUY2, false, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        private static void DrawImageYUY2StretchQuality4X(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth,
            int SrcWidth, int SrcHeight, RectangleF SrcRect, IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageStretchQuality(Position, SourceFormat.YUY2, false, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        private static void DrawImageYUY2StretchQuality5X(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth,
            int SrcWidth, int SrcHeight, RectangleF SrcRect, IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageStretchQuality(Position, SourceFormat.YUY2, false, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        /// <summary>
        /// Passes SrcSampleHeight 0, so no chroma plane is offset; YUY2 carries its chroma inside
        /// the luma row.
        /// </summary>
        private static void DrawImageYUY2CompressX2(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth,
            int SrcWidth, int SrcHeight, RectangleF SrcRect, IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageCompressX2(Position, SourceFormat.YUY2, false, SrcMemory, SrcMemWidth, 0, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        /// <summary>
        /// The NV12 stretch-quality wrappers all forward to DrawImageNV12Stretch5X, whatever step
        /// their name carries.
        /// </summary>
        private static void DrawImageNV12StretchQuality2X(TDVideoPosition Position, int SrcSampleMemWidth, int SrcSampleHeight, IntPtr SrcMemory,
            int SrcWidth, int SrcHeight, RectangleF SrcRect, IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageNV12Stretch5X(Position, SrcSampleMemWidth, SrcSampleHeight, SrcMemory, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        private static void DrawImageNV12StretchQuality3X(TDVideoPosition Position, int SrcSampleMemWidth, int SrcSampleHeight, IntPtr SrcMemory,
            int SrcWidth, int SrcHeight, RectangleF SrcRect, IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageNV12Stretch5X(Position, SrcSampleMemWidth, SrcSampleHeight, SrcMemory, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        private static void DrawImageNV12StretchQuality4X(TDVideoPosition Position, int SrcSampleMemWidth, int SrcSampleHeight, IntPtr SrcMemory,
            int SrcWidth, int SrcHeight, RectangleF SrcRect, IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageNV12Stretch5X(Position, SrcSampleMemWidth, SrcSampleHeight, SrcMemory, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        private static void DrawImageNV12StretchQuality5X(TDVideoPosition Position, int SrcSampleMemWidth, int SrcSampleHeight, IntPtr SrcMemory,
            int SrcWidth, int SrcHeight, RectangleF SrcRect, IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageNV12Stretch5X(Position, SrcSampleMemWidth, SrcSampleHeight, SrcMemory, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        /// <summary>
        /// SrcSampleMemWidth is already the byte stride here, and the chroma plane sits
        /// SrcSampleHeight rows after the luma.
        /// </summary>
        private static void DrawImageNV12CompressX2(TDVideoPosition Position, int SrcSampleMemWidth, int SrcSampleHeight, IntPtr SrcMemory,
            int SrcWidth, int SrcHeight, RectangleF SrcRect, IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageCompressX2(Position, SourceFormat.NV12, false, SrcMemory, SrcSampleMemWidth, SrcSampleHeight, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        /// <summary>
        /// The Bgra32 wrappers take SrcMemWidth in pixels and turn it into the byte stride that
        /// DrawImageStretchQuality expects. The four steps draw alike, and the four Alpha wrappers
        /// differ from them only in the Alpha flag.
        /// </summary>
        private static void DrawImageStretchQuality2X(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth, int SrcWidth, int SrcHeight, RectangleF SrcRect,
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageStretchQuality(Position, SourceFormat.Bgra32, false, SrcMemory, SrcMemWidth * 4, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        private static void DrawImageStretchQuality3X(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth, int SrcWidth, int SrcHeight, RectangleF SrcRect,
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageStretchQuality(Position, SourceFormat.Bgra32, false, SrcMemory, SrcMemWidth * 4, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        private static void DrawImageStretchQuality4X(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth, int SrcWidth, int SrcHeight, RectangleF SrcRect,
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageStretchQuality(Position, SourceFormat.Bgra32, false, SrcMemory, SrcMemWidth * 4, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        private static void DrawImageStretchQuality5X(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth, int SrcWidth, int SrcHeight, RectangleF SrcRect,
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageStretchQuality(Position, SourceFormat.Bgra32, false, SrcMemory, SrcMemWidth * 4, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        private static void DrawImageStretchQuality2XAlpha(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth, int SrcWidth, int SrcHeight, RectangleF SrcRect,
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageStretchQuality(Position, SourceFormat.Bgra32, true, SrcMemory, SrcMemWidth * 4, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        private static void DrawImageStretchQuality3XAlpha(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth, int SrcWidth, int SrcHeight, RectangleF SrcRect,
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageStretchQuality(Position, SourceFormat.Bgra32, true, SrcMemory, SrcMemWidth * 4, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        private static void DrawImageStretchQuality4XAlpha(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth, int SrcWidth, int SrcHeight, RectangleF SrcRect,
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageStretchQuality(Position, SourceFormat.Bgra32, true, SrcMemory, SrcMemWidth * 4, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        private static void DrawImageStretchQuality5XAlpha(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth, int SrcWidth, int SrcHeight, RectangleF SrcRect,
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageStretchQuality(Position, SourceFormat.Bgra32, true, SrcMemory, SrcMemWidth * 4, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        /// <summary>
        /// Bgra32 compression, with the stride in pixels converted to bytes and no chroma plane.
        /// </summary>
        private static void DrawImageCompressX2(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth, int SrcWidth, int SrcHeight, RectangleF SrcRect,
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageCompressX2(Position, SourceFormat.Bgra32, false, SrcMemory, SrcMemWidth * 4, 0, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        private static void DrawImageCompressX2Alpha(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth, int SrcWidth, int SrcHeight, RectangleF SrcRect,
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            DrawImageCompressX2(Position, SourceFormat.Bgra32, true, SrcMemory, SrcMemWidth * 4, 0, SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
        }

        #endregion


        #region public method

        /// <summary>
        /// Must run before any YUY2 or NV12 draw, since they all read pYUVMemory; calling it again
        /// keeps the existing table.
        /// </summary>
        public static void StartUp()
        {
            CreateYUVMemory();
        }



        /// <summary>
        /// Nearest-pixel YUY2 draw. It clips the target rectangle, has SetYUY2 fill
        /// per-target-column byte offsets of Y, U and V within a source row, and maps rows with an
        /// integer accumulator. SrcMemWidth is the byte stride of a packed row.
        /// DrawImageYUY2Quality sends it sizes where at least one axis shrinks and neither shrinks
        /// more than twice.
        /// </summary>
        public static unsafe void DrawImageYUY2(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth, 
            int SrcWidth, int SrcHeight, RectangleF SrcRect, IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            int DestX = (int)(double)DestRect.X;
            int DestY = (int)(double)DestRect.Y;
            int WideValue = (int)(double)DestRect.Width;
            int HighValue = (int)(double)DestRect.Height;
            int SrcX = (int)(double)SrcRect.X;
            int SrcY = (int)(double)SrcRect.Y;
            int SrcWideValue = (int)(double)SrcRect.Width;
            int SrcHighValue = (int)(double)SrcRect.Height;

            // Sizes under one pixel after truncation return.
            if (WideValue < 1 || HighValue < 1 || SrcWideValue < 1 || SrcHighValue < 1 ||
                SrcWidth < 1 || SrcHeight < 1 || DestWidth < 1 || DestHeight < 1) return;

            // Culls rectangles that miss the buffer or the frame entirely.
            if (DestX >= DestWidth || DestX + WideValue <= 0 || DestY >= DestHeight || DestY + HighValue <= 0 ||
                SrcX >= SrcWidth || SrcX + SrcWideValue <= 0 || SrcY >= SrcHeight || SrcY + SrcHighValue <= 0) return;

            int Xb;
            int Xbe;
            int Yb;
            int Ybe;

            if (DestX < 0)
            {
                Xb = 0;
            }
            else
            {
                Xb = DestX;
            }

            if (DestX + WideValue > DestWidth)
            {
                Xbe = DestWidth;
            }
            else
            {
                Xbe = WideValue + DestX;
            }

            if (DestY < 0)
            {
                Yb = 0;
            }
            else
            {
                Yb = DestY;
            }

            if (DestY + HighValue > DestHeight)
            {
                Ybe = DestHeight;
            }
            else
            {
                Ybe = HighValue + DestY;
            }

            int* pYUVAddress;
            int* pYAddress;
            int* pUAddress;
            int* pVAddress;
            uint* pDestAddress;
            byte* pSrcMemY;
            long DestAddressDinc;
            int PY;
            int Xs;
            long yInc;
            long xInc;
            int RowCount;
            byte* pSrcAddress;

            uint* pYUVMemory = ZendeLorGraphics.pYUVMemory;
            int DestWidthBytes = DestWidth * 4;

            // Fills the three column tables for the clipped span [Xb, Xbe).
            Position.SetYUY2(Xb, Xbe, SrcX, SrcWideValue, DestX, WideValue);
            pYAddress = (int*)(Position.MemoryY.ToPointer());
            pUAddress = (int*)(Position.MemoryU.ToPointer());
            pVAddress = (int*)(Position.MemoryV.ToPointer());

            pDestAddress = (uint*)(DestMemory.ToPointer());
            pSrcAddress = (byte*)(SrcMemory.ToPointer());

            if ((Yb < Ybe))
            {
                // Fixed-point row accumulator: the source row is PY / HighValue + SrcY, and PY
                // starts at the clipped-off row count so the image is not shifted.
                PY = (Yb - DestY) * SrcHighValue;
                // Biased against the U table, which the cursor walks here: DestAddressDinc plus
                // the cursor is target pixel x of the current row.
                DestAddressDinc = (Yb * DestWidth * 4 + (long)pDestAddress) - (long)pUAddress;
                RowCount = Ybe - Yb;
                do
                {
                    // Example: SrcHighValue 240, HighValue 480, DestY 0 and SrcY 0 make target
                    // rows 0..3 read source rows 0, 0, 1 and 1.
                    pSrcMemY = (byte*)((PY / HighValue + SrcY) * SrcMemWidth + (long)pSrcAddress);

                    if (Xb < Xbe)
                    {
                        pYUVAddress = (int*)(Xb * 4 + (long)pUAddress);
                        // From the U cursor, xInc reaches the V table and yInc the Y table, so the
                        // lookup below reads the row's V, U and Y bytes for index (V * 256 + U) *
                        // 256 + Y.
                        xInc = (long)pVAddress - (long)pUAddress;
                        yInc = (long)pYAddress - (long)pUAddress;
                        Xs = Xbe - Xb;
                        do
                        {
                            *(int*)(DestAddressDinc + (long)pYUVAddress) =
                                *(int*)(((*(byte*)(*(int*)(xInc + (long)pYUVAddress) + (long)pSrcMemY) * 256 +
                                          *(pSrcMemY + *pYUVAddress)) * 256 +
                                         *(byte*)(*(int*)(yInc + (long)pYUVAddress) + (long)pSrcMemY)) * 4 +
                                (long)pYUVMemory);
                            pYUVAddress = (int*)((long)pYUVAddress + 4);
                            --Xs;
                        } while (Xs > 0);
                    }

                    // Adding SrcHighValue per target row equals multiplying (y - DestY) by it.
                    PY += SrcHighValue;
                    DestAddressDinc = DestWidthBytes + DestAddressDinc;
                    --RowCount;
                } while (RowCount > 0);
            }
        }


        /// <summary>
        /// Picks a YUY2 routine by the float size ratio of SrcRect to DestRect. A shrink by more
        /// than 2 on either axis goes to DrawImageYUY2CompressX2, and a shrink by up to 2 on at
        /// least one axis goes to nearest-pixel DrawImageYUY2. Enlargement on both axes, equal size
        /// included, goes to the stretch-quality wrappers, graded by the smaller ratio. Example:
        /// 320 x 240 into 1280 x 720 has ratios 4 and 3, so it passes the 3x test, fails the 4x
        /// test and takes the 4X wrapper.
        /// </summary>
        public static void DrawImageYUY2Quality(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth, 
            int SrcWidth, int SrcHeight, RectangleF SrcRect, IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            float WideValue = DestRect.Width;
            float HighValue = DestRect.Height;
            float SrcWideValue = SrcRect.Width;
            float SrcHighValue = SrcRect.Height;

            // Compared in float before any truncation, so a width of 0.5 returns here.
            if (WideValue < 1 || HighValue < 1 || SrcWideValue < 1 || SrcHighValue < 1 ||
                SrcWidth < 1 || SrcHeight < 1 || DestWidth < 1 || DestHeight < 1) 
                return;

            if (SrcWideValue <= WideValue * 2 && SrcHighValue <= HighValue * 2)
            {
                if (SrcWideValue <= WideValue && SrcHighValue <= HighValue)
                {
                    if (SrcWideValue * 2 <= WideValue && SrcHighValue * 2 <= HighValue)
                    {
                        if (SrcWideValue * 3 <= WideValue && SrcHighValue * 3 <= HighValue)
                        {
                            if (SrcWideValue * 4 <= WideValue && SrcHighValue * 4 <= HighValue)
                            {
                                DrawImageYUY2StretchQuality5X(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, 
                                    SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
                            }
                            else
                            {
                                DrawImageYUY2StretchQuality4X(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight,
                                    SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
                            }
                        }
                        else
                        {
                            DrawImageYUY2StretchQuality3X(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight,
                                SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
                        }
                    }
                    else
                    {
                        DrawImageYUY2StretchQuality2X(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight,
                            SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
                    }
                }
                else
                {
                    DrawImageYUY2(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect, DestMemory,
                        DestWidth, DestHeight, DestRect);
                }
            }
            else
            {
                DrawImageYUY2CompressX2(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect, DestMemory,
                   DestWidth, DestHeight, DestRect);
            }

        }



        /// <summary>
        /// Routes an NV12 draw by integer size ratio. When both axes are enlarged 5 times or more,
        /// it draws here by nearest pixel; ratios from 2 up to 5 go to DrawImageNV12Stretch5X.
        /// Anything less on either axis, shrinking included, goes to DrawImageNV12Stretch2X.
        /// SrcSampleMemWidth is the byte stride of both planes, and SrcSampleHeight is the number
        /// of luma rows before the chroma plane.
        /// </summary>
        public static unsafe void DrawImageNV12(TDVideoPosition Position, int SrcSampleMemWidth, int SrcSampleHeight,
            IntPtr SrcMemory, int SrcWidth, int SrcHeight, RectangleF SrcRect, IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            int DestX = (int)(double)DestRect.X;
            int DestY = (int)(double)DestRect.Y;
            int WideValue = (int)(double)DestRect.Width;
            int HighValue = (int)(double)DestRect.Height;
            int SrcX = (int)(double)SrcRect.X;
            int SrcY = (int)(double)SrcRect.Y;
            int SrcWideValue = (int)(double)SrcRect.Width;
            int SrcHighValue = (int)(double)SrcRect.Height;

            if (WideValue < 1 || HighValue < 1 || SrcWideValue < 1 || SrcHighValue < 1 ||
                SrcWidth < 1 || SrcHeight < 1 || DestWidth < 1 || DestHeight < 1)
                return;

            // Both tests need both axes, so the smaller ratio picks the branch.
            if (SrcWideValue * 2 <= WideValue && SrcHighValue * 2 <= HighValue)
            {
                if (SrcWideValue * 5 <= WideValue && SrcHighValue * 5 <= HighValue)
                {
                    // Only this inline branch culls here; the other two routines do their own
                    // checks.
                    if (DestX >= DestWidth || DestX + WideValue <= 0 || DestY >= DestHeight || DestY + HighValue <= 0 ||
                        SrcX >= SrcWidth || SrcX + SrcWideValue <= 0 || SrcY >= SrcHeight || SrcY + SrcHighValue <= 0) return;

                    int Xb;
                    int Xbe;
                    int Yb;
                    int Ybe;

                    if (DestX < 0)
                    {
                        Xb = 0;
                    }
                    else
                    {
                        Xb = DestX;
                    }

                    if (DestX + WideValue > DestWidth)
                    {
                        Xbe = DestWidth;
                    }
                    else
                    {
                        Xbe = WideValue + DestX;
                    }

                    if (DestY < 0)
                    {
                        Yb = 0;
                    }
                    else
                    {
                        Yb = DestY;
                    }

                    if (DestY + HighValue > DestHeight)
                    {
                        Ybe = DestHeight;
                    }
                    else
                    {
                        Ybe = HighValue + DestY;
                    }

                    int* pYUVAddress;
                    int tx;
                    int* pYAddress;

                    int* pUAddress;
                    int* pVAddress;
                    uint* pDestAddress;
                    byte* pSrcMemY;
                    byte* pSrcMemYC;
                    byte* pSrcMemYCLine;
                    long DestAddressDinc;
                    int PY;
                    long yInc;
                    long yInc2;
                    uint* pYUVMemory;

                    byte* pSrcAddress;
                    pDestAddress = (uint*)(DestMemory.ToPointer());
                    pYUVMemory = ZendeLorGraphics.pYUVMemory;
                    int DestWidthBytes = DestWidth * 4;

                    pSrcAddress = (byte*)(SrcMemory.ToPointer());

                    Position.SetNV12Stretch(Xb, Xbe, SrcX, SrcWideValue, DestX, WideValue);
                    pYAddress = (int*)(Position.MemoryY.ToPointer());
                    pUAddress = (int*)(Position.MemoryU.ToPointer());
                    pVAddress = (int*)(Position.MemoryV.ToPointer());

                    pSrcMemYC = (byte*)(SrcSampleMemWidth * SrcSampleHeight + (long)pSrcAddress);

                    // Row accumulator with source row yy / HighValue + SrcY, starting past the
                    // clipped-off rows. Example: 100 rows enlarged to 500 map target rows 0..4 to
                    // source row 0.
                    int yy = (Yb - DestY) * SrcHighValue;

                    if ((Yb < Ybe))
                    {
                        // Biased against the U table, which the cursor walks; adding the cursor
                        // gives the target pixel.
                        DestAddressDinc = (Yb * DestWidth * 4 + (long)pDestAddress) - (long)pUAddress;
                        tx = Ybe - Yb;
                        do
                        {
                            // One source row index serves the luma line and, halved, the chroma
                            // line.
                            pSrcMemY = (byte*)((yy / HighValue + SrcY) * SrcSampleMemWidth + (long)pSrcAddress);
                            // Chroma row is half the luma row, because there is one chroma row for
                            // every two luma rows.
                            pSrcMemYCLine = (byte*)((yy / HighValue + SrcY) / 2 * SrcSampleMemWidth + (long)pSrcMemYC);

                            if (Xb < Xbe)
                            {
                                pYUVAddress = (int*)(Xb * 4 + (long)pUAddress);
                                // From the U cursor, yInc reaches the V table and yInc2 the Y
                                // table. The U and V offsets index the chroma line and the Y
                                // offset indexes the luma line.
                                yInc = (long)pVAddress - (long)pUAddress;
                                yInc2 = (long)pYAddress - (long)pUAddress;
                                PY = Xbe - Xb;
                                do
                                {
                                    *(int*)(DestAddressDinc + (long)pYUVAddress) =
                                        *(int*)(((*(byte*)(*(int*)(yInc + (long)pYUVAddress) + (long)pSrcMemYCLine) * 256 +
                                                  *(byte*)(*pYUVAddress + (long)pSrcMemYCLine)) * 256 +
                                                 *(byte*)(*(int*)(yInc2 + (long)pYUVAddress) + (long)pSrcMemY)) * 4 +
                                        (long)pYUVMemory);
                                    pYUVAddress = (int*)((long)pYUVAddress + 4);
                                    --PY;
                                } while (PY > 0);
                            }

                            yy += SrcHighValue;
                            DestAddressDinc = DestWidthBytes + DestAddressDinc;
                            --tx;
                        } while (tx > 0);
                    }
                }
                else
                {
                    DrawImageNV12Stretch5X(Position, SrcSampleMemWidth, SrcSampleHeight, SrcMemory,
                       SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
                }
            }
            else
            {
                DrawImageNV12Stretch2X(Position, SrcSampleMemWidth, SrcSampleHeight, SrcMemory,
                    SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
            }

            

        }



        /// <summary>
        /// Unscaled NV12 conversion into the whole target. Target pixel (x, y) takes luma byte x of
        /// row y, plus the U and V offsets that SetNV12 gives column x in chroma row y / 2, so the
        /// frame must be at least as large as the target.
        /// </summary>
        public static unsafe void DrawImageNV12(TDVideoPosition Position, int SrcSampleMemWidth, int SrcSampleHeight, IntPtr SrcMemory,
            int SrcWidth, int SrcHeight, IntPtr DestMemory, int DestWidth, int DestHeight)
        {
            // Only sizes are checked; nothing is clipped, because source and target are read at
            // the same coordinates.
            if (SrcWidth < 1 || SrcHeight < 1 || DestWidth < 1 || DestHeight < 1)
                return;

            int y;
            int x;
            byte* pSrcMemYY;
            byte* pSrcMemYC;
            int DestWidthBytes;
            byte* pSrcMemYCLine;
            int* pYAddress;
            int* pUAddress;
            int* pVAddress;
            uint* pDestAddress;
            long yInc;
            long xInc;
            uint* pYUVMemory;

            pDestAddress = (uint*)(DestMemory.ToPointer());
            pSrcMemYY = (byte*)(SrcMemory.ToPointer());
            pYUVMemory = ZendeLorGraphics.pYUVMemory;
            // Tables for target columns 0 to DestWidth; only MemoryU and MemoryV are read.
            Position.SetNV12(0, DestWidth);
            pUAddress = (int*)(Position.MemoryU.ToPointer());
            pVAddress = (int*)(Position.MemoryV.ToPointer());

            pSrcMemYC = (byte*)(SrcSampleMemWidth * SrcSampleHeight + (long)pSrcMemYY);
            y = 0;

            if (y < DestHeight)
            {
                pSrcMemYY = (byte*)(SrcMemory.ToPointer());
                DestWidthBytes = DestWidth * 4;

                // Distance from the U table to the target row: xInc plus the cursor is target
                // pixel x. Adding DestWidthBytes per row moves it down one row while the cursor
                // restarts at the start of the table.
                xInc = (long)pDestAddress - (long)pUAddress;

                do
                {
                    // Chroma row y >> 1, the same as y / 2 for the non-negative y here.
                    pSrcMemYCLine = (byte*)((y >> 1) * SrcSampleMemWidth + (long)pSrcMemYC);

                    x = 0;
                    if (0 < DestWidth)
                    {
                        // pYAddress here is the cursor over the U table, restarted each row; yInc
                        // reaches the V table.
                        pYAddress = pUAddress;
                        yInc = (long)pVAddress - (long)pUAddress;
                        do
                        {
                            *(int*)(xInc + (long)pYAddress) =
                                *(int*)(((*(byte*)(*(int*)(yInc + (long)pYAddress) + (long)pSrcMemYCLine) * 256 +
                                         *(byte*)(*pYAddress + (long)pSrcMemYCLine)) * 256 + *(pSrcMemYY + x)) * 4 +
                                (long)pYUVMemory);
                            ++x;
                            pYAddress = (int*)((long)pYAddress + 4);
                        } while (x < DestWidth);
                    }

                    ++y;
                    xInc = DestWidthBytes + xInc;
                    // The luma row pointer moves one stride per target row, so each target row
                    // reads one source row.
                    pSrcMemYY = (byte*)(SrcSampleMemWidth + (long)pSrcMemYY);
                } while (y < DestHeight);
            }
        }


        /// <summary>
        /// Uses the same ratio ladder as DrawImageYUY2Quality, but every stretch-quality step
        /// forwards to DrawImageNV12Stretch5X. The middle case calls DrawImageNV12, which hands
        /// ratios under 2 on to DrawImageNV12Stretch2X. Example: 1920 x 1080 into 1280 x 720
        /// shrinks by 1.5 on both axes and ends in DrawImageNV12Stretch2X; into 640 x 360 it
        /// shrinks by 3 and goes to DrawImageNV12CompressX2.
        /// </summary>
        public static void DrawImageNV12Quality(TDVideoPosition Position, int SrcSampleMemWidth,
            int SrcSampleHeight, IntPtr SrcMemory, int SrcWidth, int SrcHeight, RectangleF SrcRect, 
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            float WideValue = DestRect.Width;
            float HighValue = DestRect.Height;
            float SrcWideValue = SrcRect.Width;
            float SrcHighValue = SrcRect.Height;

            if (WideValue < 1 || HighValue < 1 || SrcWideValue < 1 || SrcHighValue < 1 ||
                SrcWidth < 1 || SrcHeight < 1 || DestWidth < 1 || DestHeight < 1)
                return;

            if (SrcWideValue <= WideValue * 2 && SrcHighValue <= HighValue * 2)
            {
                if (SrcWideValue <= WideValue && SrcHighValue <= HighValue)
                {
                    if (SrcWideValue * 2 <= WideValue && SrcHighValue * 2 <= HighValue)
                    {
                        if (SrcWideValue * 3 <= WideValue && SrcHighValue * 3 <= HighValue)
                        {
                            if (SrcWideValue * 4 <= WideValue && SrcHighValue * 4 <= HighValue)
                            {
                                DrawImageNV12StretchQuality5X(Position, SrcSampleMemWidth, SrcSampleHeight, SrcMemory,
                                    SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
                            }
                            else
                            {
                                DrawImageNV12StretchQuality4X(Position, SrcSampleMemWidth, SrcSampleHeight, SrcMemory,
                                    SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
                            }
                        }
                        else
                        {
                            DrawImageNV12StretchQuality3X(Position, SrcSampleMemWidth, SrcSampleHeight, SrcMemory,
                                    SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
                        }
                    }
                    else
                    {
                        DrawImageNV12StretchQuality2X(Position, SrcSampleMemWidth, SrcSampleHeight, SrcMemory,
                                     SrcWidth, SrcHeight, SrcRect, DestMemory, DestWidth, DestHeight, DestRect);
                    }
                }
                else
                {
                    DrawImageNV12(Position, SrcSampleMemWidth, SrcSampleHeight, SrcMemory, SrcWidth, SrcHeight, SrcRect, DestMemory,
                        DestWidth, DestHeight, DestRect);
                }
            }
            else
            {
                DrawImageNV12CompressX2(Position, SrcSampleMemWidth, SrcSampleHeight, SrcMemory, SrcWidth, SrcHeight, SrcRect, DestMemory,
                   DestWidth, DestHeight, DestRect);
            }

        }




        /// <summary>
        /// 32-bit draw. Equal size, or a fivefold or larger enlargement on both axes, is copied
        /// here by nearest pixel. Otherwise a ratio under 2 on either axis, shrinking included,
        /// goes to DrawImageStretchQuality2X, and a ratio from 2 up to 5 goes to
        /// DrawImageStretchQuality5X; both of these use DrawImageStretchQuality. SrcMemWidth is the
        /// source row length in pixels.
        /// </summary>
        public static unsafe void DrawImage(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth, int SrcWidth, int SrcHeight, RectangleF SrcRect,
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            int DestX = (int)(double)DestRect.X;
            int DestY = (int)(double)DestRect.Y;
            int WideValue = (int)(double)DestRect.Width;
            int HighValue = (int)(double)DestRect.Height;
            int SrcX = (int)(double)SrcRect.X;
            int SrcY = (int)(double)SrcRect.Y;
            int SrcWideValue = (int)(double)SrcRect.Width;
            int SrcHighValue = (int)(double)SrcRect.Height;

            if (WideValue < 1 || HighValue < 1 || SrcWideValue < 1 || SrcHighValue < 1 ||
                SrcWidth < 1 || SrcHeight < 1 || DestWidth < 1 || DestHeight < 1) return;

            // Tested on truncated integer sizes: both axes equal, or both at least five times
            // larger.
            if (SrcWideValue == WideValue && SrcHighValue == HighValue || SrcWideValue * 5 <= WideValue && SrcHighValue * 5 <= HighValue)
            {
                if (DestX >= DestWidth || DestX + WideValue <= 0 || DestY >= DestHeight || DestY + HighValue <= 0 ||
                SrcX >= SrcWidth || SrcX + SrcWideValue <= 0 || SrcY >= SrcHeight || SrcY + SrcHighValue <= 0) return;

                int Xb;
                int Xbe;
                int Yb;
                int Ybe;

                if (DestX < 0)
                {
                    Xb = 0;
                }
                else
                {
                    Xb = DestX;
                }

                if (DestX + WideValue > DestWidth)
                {
                    Xbe = DestWidth;
                }
                else
                {
                    Xbe = WideValue + DestX;
                }

                if (DestY < 0)
                {
                    Yb = 0;
                }
                else
                {
                    Yb = DestY;
                }

                if (DestY + HighValue > DestHeight)
                {
                    Ybe = DestHeight;
                }
                else
                {
                    Ybe = HighValue + DestY;
                }

                uint* pDestAddress = (uint*)(DestMemory.ToPointer());
                uint* pSrcMem = (uint*)(SrcMemory.ToPointer());
                // SetStretch fills MemoryY with the source column index of each target column; the
                // copy multiplies it by 4 to get a byte offset into the source row.
                Position.SetStretch(Xb, Xbe, SrcX, SrcWideValue, DestX, WideValue);
                int* pYAddress = (int*)(Position.MemoryY.ToPointer());

                if (Yb < Ybe)
                {
                    uint* puSrcMemLine;
                    uint* pByAddress;
                    int Xs;
                    // Row accumulator with source row yy / HighValue + SrcY.
                    int yy = (Yb - DestY) * SrcHighValue;
                    int DestWidthBytes = DestWidth * 4;
                    int DestAddressDinc = Yb * DestWidth * 4;
                    uint* puDestLineAddress = (uint*)(DestAddressDinc + (long)pDestAddress);
                    // Negative row stride, because TableBias must stay pointing at the same table
                    // entry while the target pointer moves down one row.
                    int xInc = DestWidth * -4;
                    // TableBias plus a target pixel address gives that pixel's table entry.
                    // Example: at row Yb, pixel Xb sits at pDest + Yb * DestWidth * 4 + Xb * 4,
                    // and adding TableBias leaves pYAddress + Xb * 4.
                    long TableBias = (long)pYAddress - DestAddressDinc - (long)pDestAddress;
                    int RowCount = Ybe - Yb;
                    do
                    {
                        // The source row stride is SrcMemWidth pixels of 4 bytes each.
                        puSrcMemLine = (uint*)((yy / HighValue + SrcY) * SrcMemWidth * 4 + (long)pSrcMem);
                        if (Xb < Xbe)
                        {
                            // Walks target pixels Xb to Xbe - 1 of the row; the table entry comes
                            // through TableBias.
                            pByAddress = (uint*)(Xb * 4 + (long)puDestLineAddress);
                            Xs = Xbe - Xb;
                            do
                            {
                                *(int*)pByAddress = *(int*)(*(int*)(TableBias + (long)pByAddress) * 4 + (long)puSrcMemLine);

                                pByAddress = (uint*)((long)pByAddress + 4);
                                --Xs;
                            } while (Xs > 0);
                        }
                        yy += SrcHighValue;
                        puDestLineAddress = (uint*)(DestWidthBytes + (long)puDestLineAddress);
                        // Moves the bias back by one row, so it still lands on the table for the
                        // next row's pixels.
                        TableBias = xInc + TableBias;
                        --RowCount;
                    } while (RowCount > 0);
                }
            }
            else if (SrcWideValue << 1 > WideValue || SrcHighValue << 1 > HighValue)
            {
                DrawImageStretchQuality2X(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect,
                    DestMemory, DestWidth, DestHeight, DestRect);
            }
            else
            {
                DrawImageStretchQuality5X(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect,
                    DestMemory, DestWidth, DestHeight, DestRect);
            }
        }




        /// <summary>
        /// Same flow as DrawImage, but it falls back to the Alpha stretch routines, and the inline
        /// copy blends each source pixel over the target by its alpha as they do.
        /// </summary>
        public static unsafe void DrawImageAlpha(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth, int SrcWidth, int SrcHeight, RectangleF SrcRect,
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {
            int DestX = (int)(double)DestRect.X;
            int DestY = (int)(double)DestRect.Y;
            int WideValue = (int)(double)DestRect.Width;
            int HighValue = (int)(double)DestRect.Height;
            int SrcX = (int)(double)SrcRect.X;
            int SrcY = (int)(double)SrcRect.Y;
            int SrcWideValue = (int)(double)SrcRect.Width;
            int SrcHighValue = (int)(double)SrcRect.Height;

            if (WideValue < 1 || HighValue < 1 || SrcWideValue < 1 || SrcHighValue < 1 ||
                SrcWidth < 1 || SrcHeight < 1 || DestWidth < 1 || DestHeight < 1) return;

            if (SrcWideValue == WideValue && SrcHighValue == HighValue || SrcWideValue * 5 <= WideValue && SrcHighValue * 5 <= HighValue)
            {
                if (DestX >= DestWidth || DestX + WideValue <= 0 || DestY >= DestHeight || DestY + HighValue <= 0 ||
                SrcX >= SrcWidth || SrcX + SrcWideValue <= 0 || SrcY >= SrcHeight || SrcY + SrcHighValue <= 0) return;

                int Xb;
                int Xbe;
                int Yb;
                int Ybe;

                if (DestX < 0)
                {
                    Xb = 0;
                }
                else
                {
                    Xb = DestX;
                }

                if (DestX + WideValue > DestWidth)
                {
                    Xbe = DestWidth;
                }
                else
                {
                    Xbe = WideValue + DestX;
                }

                if (DestY < 0)
                {
                    Yb = 0;
                }
                else
                {
                    Yb = DestY;
                }

                if (DestY + HighValue > DestHeight)
                {
                    Ybe = DestHeight;
                }
                else
                {
                    Ybe = HighValue + DestY;
                }

                uint* pDestAddress = (uint*)(DestMemory.ToPointer());
                uint* pSrcMem = (uint*)(SrcMemory.ToPointer());
                Position.SetStretch(Xb, Xbe, SrcX, SrcWideValue, DestX, WideValue);
                int* pYAddress = (int*)(Position.MemoryY.ToPointer());

                if (Yb < Ybe)
                {
                    uint* puSrcMemLine;
                    uint* pByAddress;
                    int Xs;
                    int yy = (Yb - DestY) * SrcHighValue;
                    int DestWidthBytes = DestWidth * 4;
                    int DestAddressDinc = Yb * DestWidth * 4;
                    uint* puDestLineAddress = (uint*)(DestAddressDinc + (long)pDestAddress);
                    int xInc = DestWidth * -4;
                    long TableBias = (long)pYAddress - DestAddressDinc - (long)pDestAddress;
                    int RowCount = Ybe - Yb;
                    do
                    {
                        // Source rows are mapped as in DrawImage.
                        puSrcMemLine = (uint*)((yy / HighValue + SrcY) * SrcMemWidth * 4 + (long)pSrcMem);
                        if (Xb < Xbe)
                        {
                            pByAddress = (uint*)(Xb * 4 + (long)puDestLineAddress);
                            Xs = Xbe - Xb;
                            do
                            {
                                // Reads the same table entry and source row as the copy in
                                // DrawImage, then blends through ZendeLorStretch.Blend instead of
                                // storing.
                                ZendeLorStretch.Blend(pByAddress, *(uint*)(*(int*)(TableBias + (long)pByAddress) * 4 + (long)puSrcMemLine), 1);

                                pByAddress = (uint*)((long)pByAddress + 4);
                                --Xs;
                            } while (Xs > 0);
                        }
                        yy += SrcHighValue;
                        puDestLineAddress = (uint*)(DestWidthBytes + (long)puDestLineAddress);
                        TableBias = xInc + TableBias;
                        --RowCount;
                    } while (RowCount > 0);
                }
            }
            else
            {
                if (SrcWideValue * 2 > WideValue || SrcHighValue * 2 > HighValue)
                {
                    DrawImageStretchQuality2XAlpha(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect,
                        DestMemory, DestWidth, DestHeight, DestRect);
                }
                else
                {
                    DrawImageStretchQuality5XAlpha(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect,
                        DestMemory, DestWidth, DestHeight, DestRect);
                }
            }
        }


        /// <summary>
        /// Ratio ladder for 32-bit sources. A shrink by more than 2 on either axis goes to
        /// DrawImageCompressX2, and strict enlargement on both axes goes to the stretch-quality
        /// wrappers, graded by the smaller ratio. Everything else goes to DrawImage, which copies
        /// equal sizes directly and sends shrinks of up to 2 to DrawImageStretchQuality2X. Because
        /// the enlargement test is strict, unlike in the YUY2 and NV12 ladders, equal size becomes
        /// a plain copy.
        /// </summary>
        public static void DrawImageQuality(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth, int SrcWidth, int SrcHeight, RectangleF SrcRect,
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {

            float WideValue = DestRect.Width;
            float HighValue = DestRect.Height;
            float SrcWideValue = SrcRect.Width;
            float SrcHighValue = SrcRect.Height;

            if (WideValue < 1 || HighValue < 1 || SrcWideValue < 1 || SrcHighValue < 1 ||
                SrcWidth < 1 || SrcHeight < 1 || DestWidth < 1 || DestHeight < 1) return;

            if (SrcWideValue <= WideValue * 2 && SrcHighValue <= HighValue * 2)
            {
                if (SrcWideValue < WideValue && SrcHighValue < HighValue)
                {
                    if (SrcWideValue * 2 <= WideValue && SrcHighValue * 2 <= HighValue)
                    {
                        if (SrcWideValue * 3 <= WideValue && SrcHighValue * 3 <= HighValue)
                        {
                            if (SrcWideValue * 4 <= WideValue && SrcHighValue * 4 <= HighValue)
                            {
                                DrawImageStretchQuality5X(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect,
                                     DestMemory, DestWidth, DestHeight, DestRect);
                            }
                            else
                            {
                                DrawImageStretchQuality4X(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect,
                                     DestMemory, DestWidth, DestHeight, DestRect);
                            }
                        }
                        else
                        {
                            DrawImageStretchQuality3X(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect,
                                     DestMemory, DestWidth, DestHeight, DestRect);
                        }
                    }
                    else
                    {
                        DrawImageStretchQuality2X(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect,
                                     DestMemory, DestWidth, DestHeight, DestRect);
                    }
                }
                else
                {
                    DrawImage(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect,
                        DestMemory, DestWidth, DestHeight, DestRect);
                }
            }
            else
            {
                DrawImageCompressX2(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect,
                     DestMemory, DestWidth, DestHeight, DestRect);
            }
        }


        /// <summary>
        /// Alpha counterpart of DrawImageQuality with the same thresholds, ending in the Alpha
        /// wrappers or in DrawImageAlpha.
        /// </summary>
        public static void DrawImageQualityAlpha(TDVideoPosition Position, IntPtr SrcMemory, int SrcMemWidth, int SrcWidth, int SrcHeight, RectangleF SrcRect,
            IntPtr DestMemory, int DestWidth, int DestHeight, RectangleF DestRect)
        {

            float WideValue = DestRect.Width;
            float HighValue = DestRect.Height;
            float SrcWideValue = SrcRect.Width;
            float SrcHighValue = SrcRect.Height;

            if (WideValue < 1 || HighValue < 1 || SrcWideValue < 1 || SrcHighValue < 1 ||
                SrcWidth < 1 || SrcHeight < 1 || DestWidth < 1 || DestHeight < 1) return;

            if (SrcWideValue <= WideValue * 2 && SrcHighValue <= HighValue * 2)
            {
                if (SrcWideValue < WideValue && SrcHighValue < HighValue)
                {
                    if (SrcWideValue * 2 <= WideValue && SrcHighValue * 2 <= HighValue)
                    {
                        if (SrcWideValue * 3 <= WideValue && SrcHighValue * 3 <= HighValue)
                        {
                            if (SrcWideValue * 4 <= WideValue && SrcHighValue * 4 <= HighValue)
                            {
                                DrawImageStretchQuality5XAlpha(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect,
                                     DestMemory, DestWidth, DestHeight, DestRect);
                            }
                            else
                            {
                                DrawImageStretchQuality4XAlpha(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect,
                                     DestMemory, DestWidth, DestHeight, DestRect);
                            }
                        }
                        else
                        {
                            DrawImageStretchQuality3XAlpha(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect,
                                     DestMemory, DestWidth, DestHeight, DestRect);
                        }
                    }
                    else
                    {
                        DrawImageStretchQuality2XAlpha(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect,
                                     DestMemory, DestWidth, DestHeight, DestRect);
                    }
                }
                else
                {
                    DrawImageAlpha(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect,
                        DestMemory, DestWidth, DestHeight, DestRect);
                }
            }
            else
            {
                DrawImageCompressX2Alpha(Position, SrcMemory, SrcMemWidth, SrcWidth, SrcHeight, SrcRect,
                     DestMemory, DestWidth, DestHeight, DestRect);
            }
        }


        /// <summary>
        /// Draws a bitmap as 24-bit RGB with quality over the whole of a 32-bit buffer.
        /// </summary>
        public static unsafe bool DrawImageQualityStretch24Bit(double QualityFactor, int MaxFactor, Bitmap Image, IntPtr Memory, int MemoryWidth, int MemoryHeight)
        {
            // The buffer must hold MemoryWidth * MemoryHeight 32-bit pixels in tight rows, because
            // the routines step rows by MemoryWidth.
            return DrawImageQualityStretch(false, QualityFactor, MaxFactor, Image, (uint*)Memory.ToPointer(), MemoryWidth, MemoryHeight);
        }

        /// <summary>
        /// Draws a bitmap as 24-bit RGB with quality into Rect of a 32-bit buffer, clipped.
        /// </summary>
        public static bool DrawImageQualityStretch24Bit(double QualityFactor, int MaxFactor, Bitmap Image, IntPtr Memory, int MemoryWidth, int MemoryHeight, Rectangle Rect)
        {
            return DrawImageQualityStretch(false, QualityFactor, MaxFactor, Image, Memory, MemoryWidth, MemoryHeight, Rect);
        }

        /// <summary>
        /// Draws a bitmap as 32-bit ARGB, alpha included, with quality over the whole of a buffer.
        /// </summary>
        public static unsafe bool DrawImageQualityStretch32Bit(double QualityFactor, int MaxFactor, Bitmap Image, IntPtr Memory, int MemoryWidth, int MemoryHeight)
        {
            return DrawImageQualityStretch(true, QualityFactor, MaxFactor, Image, (uint*)Memory.ToPointer(), MemoryWidth, MemoryHeight);
        }

        /// <summary>
        /// Draws a bitmap as 32-bit ARGB with quality into Rect of a buffer, clipped.
        /// </summary>
        public static bool DrawImageQualityStretch32Bit(double QualityFactor, int MaxFactor, Bitmap Image, IntPtr Memory, int MemoryWidth, int MemoryHeight, Rectangle Rect)
        {
            return DrawImageQualityStretch(true, QualityFactor, MaxFactor, Image, Memory, MemoryWidth, MemoryHeight, Rect);
        }

        #endregion
    }
}
