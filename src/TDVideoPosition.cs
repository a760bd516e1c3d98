/*
 * Builds per-column index tables that map horizontal positions between a source row and a
 * destination row, for packed pixel pairs (the YUY2 methods), interleaved chroma (the NV12
 * methods) and a single plane (the plain Stretch and Compress methods). Six int tables live in
 * native memory from CRuntime.malloc and are exposed only as raw addresses through the Memory
 * properties. When a requested range runs past their capacity, a Set method calls Release and then
 * Resize. Every Set method shares one set of cached parameters and rebuilds entries only when its
 * arguments differ from them, so repeating a call with the same arguments costs only the
 * comparison. Dispose or the finalizer frees the tables.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ZendeLor
{
    /// <summary>
    /// What a table index means depends on the builder. In SetYUY2, the plain stretches and the
    /// compress methods the loop index is a destination column mapped back to source positions. In
    /// every StretchQuality and StretchX2 method it is a source column mapped forward to a
    /// destination span. In SetNV12 it is a column whose chroma slot is looked up.
    /// </summary>
    public class TDVideoPosition : IDisposable
    {
        /// <summary>
        /// First-sample table, holding MySize ints: a luma byte offset (pixel index times 2) in the
        /// YUY2 methods, a plain source pixel index in the NV12 and single-plane methods, and the
        /// column's own luma offset in the YUY2 quality methods.
        /// </summary>
        private unsafe int* pPosY;
        /// <summary>
        /// Chroma entry paired with pPosY: byte 1 of the four-byte pixel pair in the YUY2 methods,
        /// or the even index of the interleaved pair in the NV12 methods.
        /// </summary>
        private unsafe int* pPosU;
        /// <summary>
        /// Second chroma entry paired with pPosY: byte 3 of the pixel pair in the YUY2 methods, or
        /// the odd index (pPosU + 1) in the NV12 methods.
        /// </summary>
        private unsafe int* pPosV;
        /// <summary>
        /// Holds one of two things: the second sample's offset in the compress methods, or the
        /// clamped left destination edge of a source column in the StretchQuality and StretchX2
        /// methods.
        /// </summary>
        private unsafe int* pPosYB;
        /// <summary>
        /// Holds the chroma offset of the second compress sample, or the clamped right destination
        /// edge of a source column in the StretchQuality and StretchX2 methods.
        /// </summary>
        private unsafe int* pPosUB;
        /// <summary>
        /// Written only by SetYUY2CompressX2 and SetNV12CompressX2, as the second sample's V
        /// offset.
        /// </summary>
        private unsafe int* pPosVB;
        /// <summary>
        /// Cached range of the last build, stored as the caller passed it; the YUY2 quality methods
        /// widen their working range afterwards but keep the unwidened values here.
        /// </summary>
        private int MyBeginX;
        private int MyEndX;
        private int MySrcPosX;
        private int MySrcWidth;
        /// <summary>
        /// Cached integer destination geometry. Float-parameter builds set this pair to zero, so a
        /// later integer call with a nonzero DestWidth misses the cache and rebuilds.
        /// </summary>
        private int MyDestPosX;
        private int MyDestWidth;
        /// <summary>
        /// Cached float geometry, the counterpart of the integer fields. Most integer builds zero
        /// the destination pair, so the next float call with a nonzero DestWidth rebuilds.
        /// </summary>
        private float MySrcPosXF;
        private float MySrcWidthF;
        private float MyDestPosXF;
        private float MyDestWidthF;
        /// <summary>
        /// The right clamp of the span tables; another destination width rebuilds them.
        /// </summary>
        private int MyDestMaxWidth;
        /// <summary>
        /// Capacity of each of the six tables in ints. It is at least 500 from construction on. It
        /// only grows, to exactly EndX or to EndX + 1 for the YUY2 quality methods.
        /// </summary>
        private int MySize;

        /// <summary>
        /// Raw address of pPosY. A Set call that has to grow frees this block and allocates a new
        /// one, and Dispose frees it. Read the address after the Set call whose results it should
        /// show.
        /// </summary>
        public unsafe IntPtr MemoryY
        {
            get
            {
                return new IntPtr((void*)this.pPosY);
            }
        }

        /// <summary>
        /// Raw address of pPosU; it goes stale under the same growth and disposal rules as MemoryY.
        /// </summary>
        public unsafe IntPtr MemoryU
        {
            get
            {
                return new IntPtr((void*)this.pPosU);
            }
        }

        /// <summary>
        /// Raw address of pPosV; it goes stale under the same rules as MemoryY.
        /// </summary>
        public unsafe IntPtr MemoryV
        {
            get
            {
                return new IntPtr((void*)this.pPosV);
            }
        }

        /// <summary>
        /// Raw address of pPosYB. Its contents depend on which Set method ran last: second-sample
        /// offsets after a compress build, left edges after a quality or StretchX2 build.
        /// </summary>
        public unsafe IntPtr MemoryYB
        {
            get
            {
                return new IntPtr((void*)this.pPosYB);
            }
        }

        /// <summary>
        /// Raw address of pPosUB: second-sample U offsets after a YUY2 compress build, even chroma
        /// indices after an NV12 compress build, right edges after a quality or StretchX2 build.
        /// </summary>
        public unsafe IntPtr MemoryUB
        {
            get
            {
                return new IntPtr((void*)this.pPosUB);
            }
        }

        /// <summary>
        /// Raw address of pPosVB, which is filled only by the two chroma compress methods.
        /// </summary>
        public unsafe IntPtr MemoryVB
        {
            get
            {
                return new IntPtr((void*)this.pPosVB);
            }
        }

        /// <summary>
        /// Returns the same address as MemoryYB, where the StretchQuality and StretchX2 methods put
        /// left span edges.
        /// </summary>
        public unsafe IntPtr MemoryBeginX
        {
            get
            {
                return new IntPtr((void*)this.pPosYB);
            }
        }

        /// <summary>
        /// Returns the same address as MemoryUB, where the StretchQuality and StretchX2 methods put
        /// right span edges.
        /// </summary>
        public unsafe IntPtr MemoryEndX
        {
            get
            {
                return new IntPtr((void*)this.pPosUB);
            }
        }

        /// <summary>
        /// Sizes every table to at least 500 ints. A request for 100 still allocates 500 per table,
        /// and later ranges ending at 500 or below need no regrowth.
        /// </summary>
        public TDVideoPosition(int Size)
        {
            if (Size < 500)
            {
                Size = 500;
            }
            this.Resize(Size);
        }

        /// <summary>
        /// Frees the native tables through Dispose(false) when the object is collected without an
        /// explicit Dispose; Dispose() suppresses this path.
        /// </summary>
        ~TDVideoPosition()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Explicit-dispose path; it does the same as OnFinalize and releases the tables.
        /// </summary>
        private void OnDispose()
        {
            this.Release();
        }

        /// <summary>
        /// Finalizer path; like OnDispose, it only releases the native tables.
        /// </summary>
        private void OnFinalize()
        {
            this.Release();
        }

        /// <summary>
        /// Frees each table whose pointer is not null, then clears all six pointers. Called before
        /// every Resize and from both dispose paths.
        /// </summary>
        private unsafe void Release()
        {
            int* memory = this.pPosY;
            if (memory != null)
            {
                CRuntime.free((void*)memory);
            }
            memory = this.pPosU;
            if (memory != null)
            {
                CRuntime.free((void*)memory);
            }
            memory = this.pPosV;
            if (memory != null)
            {
                CRuntime.free((void*)memory);
            }
            memory = this.pPosYB;
            if (memory != null)
            {
                CRuntime.free((void*)memory);
            }
            memory = this.pPosUB;
            if (memory != null)
            {
                CRuntime.free((void*)memory);
            }
            memory = this.pPosVB;
            if (memory != null)
            {
                CRuntime.free((void*)memory);
            }
            // Clearing the pointers after freeing means a second Release, such as from a repeated
            // Dispose, frees nothing.
            this.pPosY = null;
            this.pPosU = null;
            this.pPosV = null;
            this.pPosYB = null;
            this.pPosUB = null;
            this.pPosVB = null;
        }

        /// <summary>
        /// Allocates six fresh tables of Size ints each and records the capacity. It overwrites the
        /// pointers without freeing them, so every caller runs Release first. Old contents are not
        /// carried over; only the range the calling Set method then builds gets values.
        /// </summary>
        private unsafe void Resize(int Size)
        {
            // Four bytes per int entry, so a Size of 1920 asks for 7680 bytes per table. Size is
            // positive here because the constructor clamps to 500 and the Set methods only grow to
            // a larger EndX.
            uint size = (uint)Size * 4U;
            this.pPosY = (int*)CRuntime.malloc(size);
            this.pPosU = (int*)CRuntime.malloc(size);
            this.pPosV = (int*)CRuntime.malloc(size);
            this.pPosYB = (int*)CRuntime.malloc(size);
            this.pPosUB = (int*)CRuntime.malloc(size);
            this.pPosVB = (int*)CRuntime.malloc(size);
            this.MySize = Size;
        }

        /// <summary>
        /// Zeroing the cached range makes the next Set call with any non-empty range (BeginX &lt;
        /// EndX) miss the cache and rebuild, since such a range cannot match 0..0. Table contents
        /// and the other cached fields stay as they are.
        /// </summary>
        public void Clear()
        {
            this.MyBeginX = 0;
            this.MyEndX = 0;
        }

        /// <summary>
        /// Point-sampling map for packed rows. Destination column x takes source pixel (x -
        /// DestPosX) * SrcWidth / DestWidth + SrcPosX. The three tables get the byte offset of that
        /// pixel's luma and of the U and V bytes of its four-byte pair.
        /// </summary>
        public unsafe void SetYUY2(int BeginX, int EndX, int SrcPosX, int SrcWidth, int DestPosX, int DestWidth)
        {
            // Rebuild only when one of the six cached values differs; otherwise the existing
            // tables are reused as they are.
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosX != SrcPosX || this.MySrcWidth != SrcWidth || this.MyDestPosX != DestPosX || this.MyDestWidth != DestWidth)
            {
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosX = SrcPosX;
                this.MySrcWidth = SrcWidth;
                this.MyDestPosX = DestPosX;
                this.MyDestWidth = DestWidth;
                // Grows to exactly EndX because the loop writes indices up to EndX - 1; the old
                // contents are discarded.
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posY = this.pPosY;
                int* posU = this.pPosU;
                int* posV = this.pPosV;
                if (BeginX < EndX)
                {
                    // Integer accumulator holding (x - DestPosX) * SrcWidth. Dividing it by
                    // DestWidth gives the source offset, and adding SrcWidth per column replaces a
                    // multiply. A DestWidth of zero throws DivideByZeroException in the loop.
                    int scaled = (BeginX - DestPosX) * SrcWidth;
                    int x = BeginX;
                    do
                    {
                        // With SrcWidth 640, DestWidth 1280, both positions 0 and x = 11, scaled
                        // is 7040, and 7040 / 1280 = 5, so srcX = 5. Division truncates toward
                        // zero, so a negative scaled of -640 gives 0, not -1.
                        int srcX = scaled / DestWidth + SrcPosX;
                        // Luma byte offset at two bytes per pixel: srcX 5 reads byte 10.
                        posY[x] = srcX << 1;
                        // Start of the four-byte group holding srcX and its neighbour. srcX 5
                        // gives 5 / 2 * 4 = 8, so U is byte 9 and V byte 11. srcX 4 lands in the
                        // same group and shares that chroma.
                        int pairBase = srcX / 2 * 4;
                        posU[x] = pairBase + 1;
                        posV[x] = pairBase + 3;
                        // After n columns the accumulator equals (BeginX + n - DestPosX) *
                        // SrcWidth exactly, so integer stepping adds no drift.
                        scaled = SrcWidth + scaled;
                        x++;
                    }
                    while (x < EndX);
                }
            }
        }

        /// <summary>
        /// Maps the other way from SetYUY2: the loop runs over source columns x. For each it
        /// records the destination span [left, right] the column covers, in pPosYB and pPosUB, plus
        /// the column's own luma and chroma byte offsets in pPosY, pPosU and pPosV. The built range
        /// is one column wider on each side than the caller's, kept within 0 and SrcMaxWidth.
        /// </summary>
        public unsafe void SetYUY2StretchQualityX2(int BeginX, int EndX, float SrcPosX, float SrcWidth, float DestPosX, float DestWidth, int DestMaxWidth, int SrcMaxWidth)
        {
            // SrcMaxWidth is not among the compared values, so a call that differs only in
            // SrcMaxWidth reuses the existing tables.
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosXF != SrcPosX || this.MySrcWidthF != SrcWidth || this.MyDestPosXF != DestPosX || this.MyDestWidthF != DestWidth || this.MyDestMaxWidth != DestMaxWidth)
            {
                // Zeroing the integer destination fields makes the next integer-parameter call
                // with a nonzero DestWidth miss the cache and rebuild.
                this.MyDestPosX = 0;
                this.MyDestWidth = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosXF = SrcPosX;
                this.MySrcWidthF = SrcWidth;
                this.MyDestPosXF = DestPosX;
                this.MyDestWidthF = DestWidth;
                this.MyDestMaxWidth = DestMaxWidth;
                // Capacity must reach EndX + 1 because the widening below may raise EndX by one,
                // which makes the caller's EndX the last index written.
                if (EndX + 1 > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX + 1);
                }
                int* posY = this.pPosY;
                int* posU = this.pPosU;
                int* posV = this.pPosV;
                int* posYB = this.pPosYB;
                int* posUB = this.pPosUB;
                // Destination pixels per source pixel, padded by half a destination pixel:
                // SrcWidth 100 and DestWidth 250 give 250.5 / 100 = 2.505. The value is stored as
                // float, then used in double arithmetic.
                float scale = (float)((DestWidth + 0.5) / (double)SrcWidth);
                // Lowest allowed left edge: DestPosX truncated and kept at 0 or above, so a
                // DestPosX of 10.7 gives 10.
                int minX = (int)((double)DestPosX);
                // Highest allowed right edge: the end of the destination rect, truncated, plus 2,
                // capped at DestMaxWidth. DestPosX 10 and DestWidth 250 give 262, or 256 if
                // DestMaxWidth is 256.
                int maxX = (int)((DestPosX + (double)DestWidth)) + 2;
                if (minX < 0)
                {
                    minX = 0;
                }
                if (maxX > DestMaxWidth)
                {
                    maxX = DestMaxWidth;
                }
                // Widens the working range by one source column on each side, but not below 0 or
                // past SrcMaxWidth. BeginX 20 and EndX 40 with SrcMaxWidth 100 build columns 19
                // through 40, while the cache keeps 20 and 40.
                if (BeginX > 0)
                {
                    BeginX--;
                }
                if (EndX < SrcMaxWidth)
                {
                    EndX++;
                }
                int x = BeginX;
                if (BeginX < EndX)
                {
                    do
                    {
                        // With scale 2.505, SrcPosX 0, DestPosX 10 and x = 3, offset is 3, left =
                        // (int)(7.515 + 10) = 17 and right = (int)(4 * 2.505 + 10) = 20. Before
                        // clamping, the right edge of x is the same expression as the left edge of
                        // x + 1, so adjacent spans meet.
                        double offset = x - (double)SrcPosX;
                        int left = (int)(scale * offset + (double)DestPosX);
                        int right = (int)((offset + 1.0) * scale + (double)DestPosX);
                        // Only left is raised to minX and only right is lowered to maxX. A column
                        // lying wholly left of minX ends with right below left; one wholly right
                        // of maxX ends with left above right.
                        if (left < minX)
                        {
                            left = minX;
                        }
                        if (right > maxX)
                        {
                            right = maxX;
                        }
                        posYB[x] = left;
                        posUB[x] = right;
                        // Source byte offsets of the column itself, unscaled: x 7 gives luma byte
                        // 14, pair base 12, U byte 13 and V byte 15.
                        posY[x] = x << 1;
                        int pairBase = x / 2 * 4;
                        posU[x] = pairBase + 1;
                        posV[x] = pairBase + 3;
                        x++;
                    }
                    while (x < EndX);
                }
            }
        }

        /// <summary>
        /// Builds exactly the same tables as SetYUY2StretchQualityX2 from the same arguments, with
        /// the same widening, the same EndX + 1 capacity and the same shared cache check.
        /// </summary>
        public unsafe void SetYUY2StretchQualityX3(int BeginX, int EndX, float SrcPosX, float SrcWidth, float DestPosX, float DestWidth, int DestMaxWidth, int SrcMaxWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosXF != SrcPosX || this.MySrcWidthF != SrcWidth || this.MyDestPosXF != DestPosX || this.MyDestWidthF != DestWidth || this.MyDestMaxWidth != DestMaxWidth)
            {
                this.MyDestPosX = 0;
                this.MyDestWidth = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosXF = SrcPosX;
                this.MySrcWidthF = SrcWidth;
                this.MyDestPosXF = DestPosX;
                this.MyDestWidthF = DestWidth;
                this.MyDestMaxWidth = DestMaxWidth;
                if (EndX + 1 > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX + 1);
                }
                int* posY = this.pPosY;
                int* posU = this.pPosU;
                int* posV = this.pPosV;
                int* posYB = this.pPosYB;
                int* posUB = this.pPosUB;
                float scale = (float)((DestWidth + 0.5) / (double)SrcWidth);
                int minX = (int)((double)DestPosX);
                int maxX = (int)((DestPosX + (double)DestWidth)) + 2;
                if (minX < 0)
                {
                    minX = 0;
                }
                if (maxX > DestMaxWidth)
                {
                    maxX = DestMaxWidth;
                }
                if (BeginX > 0)
                {
                    BeginX--;
                }
                if (EndX < SrcMaxWidth)
                {
                    EndX++;
                }
                int x = BeginX;
                if (BeginX < EndX)
                {
                    do
                    {
                        double offset = x - (double)SrcPosX;
                        int left = (int)(scale * offset + (double)DestPosX);
                        int right = (int)((offset + 1.0) * scale + (double)DestPosX);
                        if (left < minX)
                        {
                            left = minX;
                        }
                        if (right > maxX)
                        {
                            right = maxX;
                        }
                        posYB[x] = left;
                        posUB[x] = right;
                        posY[x] = x << 1;
                        int pairBase = x / 2 * 4;
                        posU[x] = pairBase + 1;
                        posV[x] = pairBase + 3;
                        x++;
                    }
                    while (x < EndX);
                }
            }
        }

        /// <summary>
        /// Same body as SetYUY2StretchQualityX2: the same spans, offsets, widening and capacity of
        /// EndX + 1.
        /// </summary>
        public unsafe void SetYUY2StretchQualityX4(int BeginX, int EndX, float SrcPosX, float SrcWidth, float DestPosX, float DestWidth, int DestMaxWidth, int SrcMaxWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosXF != SrcPosX || this.MySrcWidthF != SrcWidth || this.MyDestPosXF != DestPosX || this.MyDestWidthF != DestWidth || this.MyDestMaxWidth != DestMaxWidth)
            {
                this.MyDestPosX = 0;
                this.MyDestWidth = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosXF = SrcPosX;
                this.MySrcWidthF = SrcWidth;
                this.MyDestPosXF = DestPosX;
                this.MyDestWidthF = DestWidth;
                this.MyDestMaxWidth = DestMaxWidth;
                if (EndX + 1 > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX + 1);
                }
                int* posY = this.pPosY;
                int* posU = this.pPosU;
                int* posV = this.pPosV;
                int* posYB = this.pPosYB;
                int* posUB = this.pPosUB;
                float scale = (float)((DestWidth + 0.5) / (double)SrcWidth);
                int minX = (int)((double)DestPosX);
                int maxX = (int)((DestPosX + (double)DestWidth)) + 2;
                if (minX < 0)
                {
                    minX = 0;
                }
                if (maxX > DestMaxWidth)
                {
                    maxX = DestMaxWidth;
                }
                if (BeginX > 0)
                {
                    BeginX--;
                }
                if (EndX < SrcMaxWidth)
                {
                    EndX++;
                }
                int x = BeginX;
                if (BeginX < EndX)
                {
                    do
                    {
                        double offset = x - (double)SrcPosX;
                        int left = (int)(scale * offset + (double)DestPosX);
                        int right = (int)((offset + 1.0) * scale + (double)DestPosX);
                        if (left < minX)
                        {
                            left = minX;
                        }
                        if (right > maxX)
                        {
                            right = maxX;
                        }
                        posYB[x] = left;
                        posUB[x] = right;
                        posY[x] = x << 1;
                        int pairBase = x / 2 * 4;
                        posU[x] = pairBase + 1;
                        posV[x] = pairBase + 3;
                        x++;
                    }
                    while (x < EndX);
                }
            }
        }

        /// <summary>
        /// Same body as SetYUY2StretchQualityX2. With unchanged arguments after any of its siblings
        /// it skips the rebuild, and the tables already hold what it would write.
        /// </summary>
        public unsafe void SetYUY2StretchQualityX5(int BeginX, int EndX, float SrcPosX, float SrcWidth, float DestPosX, float DestWidth, int DestMaxWidth, int SrcMaxWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosXF != SrcPosX || this.MySrcWidthF != SrcWidth || this.MyDestPosXF != DestPosX || this.MyDestWidthF != DestWidth || this.MyDestMaxWidth != DestMaxWidth)
            {
                this.MyDestPosX = 0;
                this.MyDestWidth = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosXF = SrcPosX;
                this.MySrcWidthF = SrcWidth;
                this.MyDestPosXF = DestPosX;
                this.MyDestWidthF = DestWidth;
                this.MyDestMaxWidth = DestMaxWidth;
                if (EndX + 1 > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX + 1);
                }
                int* posY = this.pPosY;
                int* posU = this.pPosU;
                int* posV = this.pPosV;
                int* posYB = this.pPosYB;
                int* posUB = this.pPosUB;
                float scale = (float)((DestWidth + 0.5) / (double)SrcWidth);
                int minX = (int)((double)DestPosX);
                int maxX = (int)((DestPosX + (double)DestWidth)) + 2;
                if (minX < 0)
                {
                    minX = 0;
                }
                if (maxX > DestMaxWidth)
                {
                    maxX = DestMaxWidth;
                }
                if (BeginX > 0)
                {
                    BeginX--;
                }
                if (EndX < SrcMaxWidth)
                {
                    EndX++;
                }
                int x = BeginX;
                if (BeginX < EndX)
                {
                    do
                    {
                        double offset = x - (double)SrcPosX;
                        int left = (int)(scale * offset + (double)DestPosX);
                        int right = (int)((offset + 1.0) * scale + (double)DestPosX);
                        if (left < minX)
                        {
                            left = minX;
                        }
                        if (right > maxX)
                        {
                            right = maxX;
                        }
                        posYB[x] = left;
                        posUB[x] = right;
                        posY[x] = x << 1;
                        int pairBase = x / 2 * 4;
                        posU[x] = pairBase + 1;
                        posV[x] = pairBase + 3;
                        x++;
                    }
                    while (x < EndX);
                }
            }
        }

        /// <summary>
        /// Two-sample map for shrinking packed rows. Destination column x covers the source pixels
        /// from srcStart up to the start of column x + 1. The tables record two pixels inside that
        /// run, one third and two thirds of the way through, as luma and chroma byte offsets in
        /// pPosY/U/V and pPosYB/UB/VB.
        /// </summary>
        public unsafe void SetYUY2CompressX2(int BeginX, int EndX, int SrcPosX, int SrcWidth, int DestPosX, int DestWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosX != SrcPosX || this.MySrcWidth != SrcWidth || this.MyDestPosX != DestPosX || this.MyDestWidth != DestWidth)
            {
                // Zeroing the float destination fields makes a later float-parameter call with a
                // nonzero DestWidth rebuild instead of reusing these tables.
                this.MyDestPosXF = 0;
                this.MyDestWidthF = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosX = SrcPosX;
                this.MySrcWidth = SrcWidth;
                this.MyDestPosX = DestPosX;
                this.MyDestWidth = DestWidth;
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posY = this.pPosY;
                int* posU = this.pPosU;
                int* posV = this.pPosV;
                int* posYB = this.pPosYB;
                int* posUB = this.pPosUB;
                int* posVB = this.pPosVB;
                if (BeginX < EndX)
                {
                    // Two accumulators hold the scaled start and end of the current column, (x -
                    // DestPosX) * SrcWidth and one SrcWidth more; both step by SrcWidth per
                    // column.
                    int relX = BeginX - DestPosX;
                    int scaledStart = relX * SrcWidth;
                    int scaledEnd = (relX + 1) * SrcWidth;
                    int x = BeginX;
                    do
                    {
                        // With SrcWidth 300, DestWidth 100, both positions 0 and x = 5,
                        // scaledStart 1500 gives srcStart 15 and scaledEnd 1800 gives 18, so
                        // srcSpan is 3 source pixels.
                        int srcStart = scaledStart / DestWidth + SrcPosX;
                        int srcSpan = scaledEnd / DestWidth - srcStart + SrcPosX;
                        // First sample, one third into the run: 15 + 3 / 3 = 16, giving luma byte
                        // 32, pair base 32, U 33 and V 35.
                        int first = srcSpan / 3 + srcStart;
                        posY[x] = first << 1;
                        int firstPair = first / 2 * 4;
                        posU[x] = firstPair + 1;
                        posV[x] = firstPair + 3;
                        // Second sample, two thirds in: 15 + 6 / 3 = 17, giving luma byte 34; its
                        // pair base is also 32, so both samples share chroma. When srcSpan is 1,
                        // as with equal widths, both thirds round down to 0 and the two samples
                        // are the same pixel.
                        int second = (srcSpan << 1) / 3 + srcStart;
                        posYB[x] = second << 1;
                        int secondPair = second / 2 * 4;
                        posUB[x] = secondPair + 1;
                        posVB[x] = secondPair + 3;
                        scaledStart = SrcWidth + scaledStart;
                        scaledEnd = SrcWidth + scaledEnd;
                        x++;
                    }
                    while (x < EndX);
                }
            }
        }

        /// <summary>
        /// Unscaled chroma lookup: column x gets the indices of the even and odd bytes of the
        /// interleaved pair it belongs to. pPosY is not written.
        /// </summary>
        public unsafe void SetNV12(int BeginX, int EndX)
        {
            // The range is compared, because this mapping does not depend on geometry; a scaled
            // mapping before it (a destination width kept) is rebuilt too.
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MyDestWidth != 0 || this.MyDestWidthF != 0)
            {
                // Zeroing both destination pairs means any scaled call that follows with a nonzero
                // destination width rebuilds.
                this.MyDestPosXF = 0;
                this.MyDestWidthF = 0;
                this.MyDestPosX = 0;
                this.MyDestWidth = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posU = this.pPosU;
                int* posV = this.pPosV;
                if (BeginX < EndX)
                {
                    do
                    {
                        // Rounds down to even: x 7 gives pair 6, so U is index 6 and V is index 7;
                        // x 6 gives the same two.
                        int pair = BeginX / 2 * 2;
                        posU[BeginX] = pair;
                        posV[BeginX] = pair + 1;
                        BeginX++;
                    }
                    while (BeginX < EndX);
                }
            }
        }

        /// <summary>
        /// Float version of the point-sampling map for interleaved-chroma rows. pPosY gets the
        /// source index per destination column, not doubled, and pPosU and pPosV get the even and
        /// odd indices of its chroma pair. Each column is computed afresh in double, so positions
        /// and widths may be fractional.
        /// </summary>
        public unsafe void SetNV12Stretch(int BeginX, int EndX, float SrcPosX, float SrcWidth, float DestPosX, float DestWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosXF != SrcPosX || this.MySrcWidthF != SrcWidth || this.MyDestPosXF != DestPosX || this.MyDestWidthF != DestWidth)
            {
                // Zeroing the integer destination fields makes the next integer-parameter call
                // with a nonzero DestWidth rebuild.
                this.MyDestPosX = 0;
                this.MyDestWidth = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosXF = SrcPosX;
                this.MySrcWidthF = SrcWidth;
                this.MyDestPosXF = DestPosX;
                this.MyDestWidthF = DestWidth;
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posY = this.pPosY;
                int* posU = this.pPosU;
                int* posV = this.pPosV;
                if (BeginX < EndX)
                {
                    do
                    {
                        // With SrcWidth 640, DestWidth 1280 and positions 0, x 5 gives 2.5,
                        // truncated to 2, and x 7 gives 3.5, truncated to 3. A SrcPosX of 0.5 is
                        // added before truncation, so x 5 becomes 3.0, which is 3.
                        int srcX = (int)((((double)BeginX - (double)DestPosX) * (double)SrcWidth / (double)DestWidth + (double)SrcPosX));
                        posY[BeginX] = srcX;
                        // Source 3 gives U index 2 and V index 3; source 2 shares the same pair.
                        int pair = srcX / 2 * 2;
                        posU[BeginX] = pair;
                        posV[BeginX] = pair + 1;
                        BeginX++;
                    }
                    while (BeginX < EndX);
                }
            }
        }

        /// <summary>
        /// Integer version of the same map, using a running product instead of a per-column double
        /// division. A DestWidth of zero throws DivideByZeroException.
        /// </summary>
        public unsafe void SetNV12Stretch(int BeginX, int EndX, int SrcPosX, int SrcWidth, int DestPosX, int DestWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosX != SrcPosX || this.MySrcWidth != SrcWidth || this.MyDestPosX != DestPosX || this.MyDestWidth != DestWidth)
            {
                this.MyDestPosXF = 0;
                this.MyDestWidthF = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosX = SrcPosX;
                this.MySrcWidth = SrcWidth;
                this.MyDestPosX = DestPosX;
                this.MyDestWidth = DestWidth;
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posY = this.pPosY;
                int* posU = this.pPosU;
                int* posV = this.pPosV;
                if (BeginX < EndX)
                {
                    // Accumulator of (x - DestPosX) * SrcWidth: SrcWidth 640, DestWidth 1280, x 7
                    // gives 4480 / 1280 = 3, the same as the float version.
                    int scaled = (BeginX - DestPosX) * SrcWidth;
                    int x = BeginX;
                    do
                    {
                        int srcX = scaled / DestWidth + SrcPosX;
                        posY[x] = srcX;
                        int pair = srcX / 2 * 2;
                        posU[x] = pair;
                        posV[x] = pair + 1;
                        scaled = SrcWidth + scaled;
                        x++;
                    }
                    while (x < EndX);
                }
            }
        }

        /// <summary>
        /// Writes only the destination spans of source columns BeginX to EndX - 1, into pPosYB and
        /// pPosUB. It uses the same scale, clamp and truncation as the YUY2 quality methods but
        /// does not widen the range. pPosY, pPosU and pPosV keep whatever they held.
        /// </summary>
        public unsafe void SetNV12StretchX2(int BeginX, int EndX, float SrcPosX, float SrcWidth, float DestPosX, float DestWidth, int DestMaxWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosXF != SrcPosX || this.MySrcWidthF != SrcWidth || this.MyDestPosXF != DestPosX || this.MyDestWidthF != DestWidth || this.MyDestMaxWidth != DestMaxWidth)
            {
                this.MyDestPosX = 0;
                this.MyDestWidth = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosXF = SrcPosX;
                this.MySrcWidthF = SrcWidth;
                this.MyDestPosXF = DestPosX;
                this.MyDestWidthF = DestWidth;
                this.MyDestMaxWidth = DestMaxWidth;
                // Capacity EndX suffices here because, without widening, the last index written is
                // EndX - 1.
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posYB = this.pPosYB;
                int* posUB = this.pPosUB;
                // Same padded scale: DestWidth 1280 over SrcWidth 640 gives 1280.5 / 640 =
                // 2.00078125.
                float scale = (float)((DestWidth + 0.5) / (double)SrcWidth);
                int minX = (int)((double)DestPosX);
                int maxX = (int)((DestPosX + (double)DestWidth)) + 2;
                if (minX < 0)
                {
                    minX = 0;
                }
                if (maxX > DestMaxWidth)
                {
                    maxX = DestMaxWidth;
                }
                if (BeginX < EndX)
                {
                    do
                    {
                        double offset = BeginX - (double)SrcPosX;
                        int left = (int)(scale * offset + (double)DestPosX);
                        int right = (int)((offset + 1.0) * scale + (double)DestPosX);
                        // A column that starts before minX, with left computed as -3 and minX 0,
                        // is raised to 0 while its right edge stays as computed.
                        if (left < minX)
                        {
                            left = minX;
                        }
                        if (right > maxX)
                        {
                            right = maxX;
                        }
                        posYB[BeginX] = left;
                        posUB[BeginX] = right;
                        BeginX++;
                    }
                    while (BeginX < EndX);
                }
            }
        }

        /// <summary>
        /// Same body as SetNV12StretchX2: spans only, no widening, capacity EndX, and the same
        /// shared cache check.
        /// </summary>
        public unsafe void SetNV12StretchQualityX2(int BeginX, int EndX, float SrcPosX, float SrcWidth, float DestPosX, float DestWidth, int DestMaxWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosXF != SrcPosX || this.MySrcWidthF != SrcWidth || this.MyDestPosXF != DestPosX || this.MyDestWidthF != DestWidth || this.MyDestMaxWidth != DestMaxWidth)
            {
                this.MyDestPosX = 0;
                this.MyDestWidth = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosXF = SrcPosX;
                this.MySrcWidthF = SrcWidth;
                this.MyDestPosXF = DestPosX;
                this.MyDestWidthF = DestWidth;
                this.MyDestMaxWidth = DestMaxWidth;
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posYB = this.pPosYB;
                int* posUB = this.pPosUB;
                float scale = (float)((DestWidth + 0.5) / (double)SrcWidth);
                int minX = (int)((double)DestPosX);
                int maxX = (int)((DestPosX + (double)DestWidth)) + 2;
                if (minX < 0)
                {
                    minX = 0;
                }
                if (maxX > DestMaxWidth)
                {
                    maxX = DestMaxWidth;
                }
                if (BeginX < EndX)
                {
                    do
                    {
                        double offset = BeginX - (double)SrcPosX;
                        int left = (int)(scale * offset + (double)DestPosX);
                        int right = (int)((offset + 1.0) * scale + (double)DestPosX);
                        if (left < minX)
                        {
                            left = minX;
                        }
                        if (right > maxX)
                        {
                            right = maxX;
                        }
                        posYB[BeginX] = left;
                        posUB[BeginX] = right;
                        BeginX++;
                    }
                    while (BeginX < EndX);
                }
            }
        }

        /// <summary>
        /// Same body as SetNV12StretchX2, writing only the pPosYB and pPosUB spans.
        /// </summary>
        public unsafe void SetNV12StretchQualityX3(int BeginX, int EndX, float SrcPosX, float SrcWidth, float DestPosX, float DestWidth, int DestMaxWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosXF != SrcPosX || this.MySrcWidthF != SrcWidth || this.MyDestPosXF != DestPosX || this.MyDestWidthF != DestWidth || this.MyDestMaxWidth != DestMaxWidth)
            {
                this.MyDestPosX = 0;
                this.MyDestWidth = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosXF = SrcPosX;
                this.MySrcWidthF = SrcWidth;
                this.MyDestPosXF = DestPosX;
                this.MyDestWidthF = DestWidth;
                this.MyDestMaxWidth = DestMaxWidth;
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posYB = this.pPosYB;
                int* posUB = this.pPosUB;
                float scale = (float)((DestWidth + 0.5) / (double)SrcWidth);
                int minX = (int)((double)DestPosX);
                int maxX = (int)((DestPosX + (double)DestWidth)) + 2;
                if (minX < 0)
                {
                    minX = 0;
                }
                if (maxX > DestMaxWidth)
                {
                    maxX = DestMaxWidth;
                }
                if (BeginX < EndX)
                {
                    do
                    {
                        double offset = BeginX - (double)SrcPosX;
                        int left = (int)(scale * offset + (double)DestPosX);
                        int right = (int)((offset + 1.0) * scale + (double)DestPosX);
                        if (left < minX)
                        {
                            left = minX;
                        }
                        if (right > maxX)
                        {
                            right = maxX;
                        }
                        posYB[BeginX] = left;
                        posUB[BeginX] = right;
                        BeginX++;
                    }
                    while (BeginX < EndX);
                }
            }
        }

        /// <summary>
        /// Same body as SetNV12StretchX2; after any sibling with unchanged arguments it skips the
        /// rebuild, and the spans already match.
        /// </summary>
        public unsafe void SetNV12StretchQualityX4(int BeginX, int EndX, float SrcPosX, float SrcWidth, float DestPosX, float DestWidth, int DestMaxWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosXF != SrcPosX || this.MySrcWidthF != SrcWidth || this.MyDestPosXF != DestPosX || this.MyDestWidthF != DestWidth || this.MyDestMaxWidth != DestMaxWidth)
            {
                this.MyDestPosX = 0;
                this.MyDestWidth = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosXF = SrcPosX;
                this.MySrcWidthF = SrcWidth;
                this.MyDestPosXF = DestPosX;
                this.MyDestWidthF = DestWidth;
                this.MyDestMaxWidth = DestMaxWidth;
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posYB = this.pPosYB;
                int* posUB = this.pPosUB;
                float scale = (float)((DestWidth + 0.5) / (double)SrcWidth);
                int minX = (int)((double)DestPosX);
                int maxX = (int)((DestPosX + (double)DestWidth)) + 2;
                if (minX < 0)
                {
                    minX = 0;
                }
                if (maxX > DestMaxWidth)
                {
                    maxX = DestMaxWidth;
                }
                if (BeginX < EndX)
                {
                    do
                    {
                        double offset = BeginX - (double)SrcPosX;
                        int left = (int)(scale * offset + (double)DestPosX);
                        int right = (int)((offset + 1.0) * scale + (double)DestPosX);
                        if (left < minX)
                        {
                            left = minX;
                        }
                        if (right > maxX)
                        {
                            right = maxX;
                        }
                        posYB[BeginX] = left;
                        posUB[BeginX] = right;
                        BeginX++;
                    }
                    while (BeginX < EndX);
                }
            }
        }

        /// <summary>
        /// Same body as SetNV12StretchX2, writing only the pPosYB and pPosUB spans.
        /// </summary>
        public unsafe void SetNV12StretchQualityX5(int BeginX, int EndX, float SrcPosX, float SrcWidth, float DestPosX, float DestWidth, int DestMaxWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosXF != SrcPosX || this.MySrcWidthF != SrcWidth || this.MyDestPosXF != DestPosX || this.MyDestWidthF != DestWidth || this.MyDestMaxWidth != DestMaxWidth)
            {
                this.MyDestPosX = 0;
                this.MyDestWidth = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosXF = SrcPosX;
                this.MySrcWidthF = SrcWidth;
                this.MyDestPosXF = DestPosX;
                this.MyDestWidthF = DestWidth;
                this.MyDestMaxWidth = DestMaxWidth;
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posYB = this.pPosYB;
                int* posUB = this.pPosUB;
                float scale = (float)((DestWidth + 0.5) / (double)SrcWidth);
                int minX = (int)((double)DestPosX);
                int maxX = (int)((DestPosX + (double)DestWidth)) + 2;
                if (minX < 0)
                {
                    minX = 0;
                }
                if (maxX > DestMaxWidth)
                {
                    maxX = DestMaxWidth;
                }
                if (BeginX < EndX)
                {
                    do
                    {
                        double offset = BeginX - (double)SrcPosX;
                        int left = (int)(scale * offset + (double)DestPosX);
                        int right = (int)((offset + 1.0) * scale + (double)DestPosX);
                        if (left < minX)
                        {
                            left = minX;
                        }
                        if (right > maxX)
                        {
                            right = maxX;
                        }
                        posYB[BeginX] = left;
                        posUB[BeginX] = right;
                        BeginX++;
                    }
                    while (BeginX < EndX);
                }
            }
        }

        /// <summary>
        /// Two-sample map like SetYUY2CompressX2, but storing plain pixel indices. The samples one
        /// third and two thirds through each destination column's source run go to pPosY and
        /// pPosYB. Each sample's interleaved chroma pair goes to pPosU/pPosV and pPosUB/pPosVB.
        /// </summary>
        public unsafe void SetNV12CompressX2(int BeginX, int EndX, int SrcPosX, int SrcWidth, int DestPosX, int DestWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosX != SrcPosX || this.MySrcWidth != SrcWidth || this.MyDestPosX != DestPosX || this.MyDestWidth != DestWidth)
            {
                this.MyDestPosXF = 0;
                this.MyDestWidthF = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosX = SrcPosX;
                this.MySrcWidth = SrcWidth;
                this.MyDestPosX = DestPosX;
                this.MyDestWidth = DestWidth;
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posY = this.pPosY;
                int* posU = this.pPosU;
                int* posV = this.pPosV;
                int* posYB = this.pPosYB;
                int* posUB = this.pPosUB;
                int* posVB = this.pPosVB;
                if (BeginX < EndX)
                {
                    int relX = BeginX - DestPosX;
                    int scaledStart = relX * SrcWidth;
                    int scaledEnd = (relX + 1) * SrcWidth;
                    int x = BeginX;
                    do
                    {
                        int srcStart = scaledStart / DestWidth + SrcPosX;
                        int srcSpan = scaledEnd / DestWidth - srcStart + SrcPosX;
                        // With srcStart 15 and srcSpan 3 the samples are 16 and 17, the same
                        // pixels the YUY2 version picks, but stored as indices rather than byte
                        // offsets.
                        posY[x] = srcSpan / 3 + srcStart;
                        posYB[x] = (srcSpan << 1) / 3 + srcStart;
                        // Division binds tighter than the shift, so this is (index / 2) << 1,
                        // rounding down to even. The entries just written are read back: 16 stays
                        // 16 and 17 becomes 16.
                        posU[x] = posY[x] / 2 << 1;
                        posUB[x] = posYB[x] / 2 << 1;
                        // V sits right after U in each pair, so both samples in the example get V
                        // index 17.
                        posV[x] = posU[x] + 1;
                        posVB[x] = posUB[x] + 1;
                        scaledStart = SrcWidth + scaledStart;
                        scaledEnd = SrcWidth + scaledEnd;
                        x++;
                    }
                    while (x < EndX);
                }
            }
        }

        /// <summary>
        /// Single-table point-sampling map: each destination column gets its source pixel index in
        /// pPosY, computed in double and truncated toward zero. No other table is touched.
        /// </summary>
        public unsafe void SetStretch(int BeginX, int EndX, float SrcPosX, float SrcWidth, float DestPosX, float DestWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosXF != SrcPosX || this.MySrcWidthF != SrcWidth || this.MyDestPosXF != DestPosX || this.MyDestWidthF != DestWidth)
            {
                // Zeroing the integer destination fields makes a later integer-parameter call with
                // a nonzero DestWidth rebuild.
                this.MyDestPosX = 0;
                this.MyDestWidth = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosXF = SrcPosX;
                this.MySrcWidthF = SrcWidth;
                this.MyDestPosXF = DestPosX;
                this.MyDestWidthF = DestWidth;
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posY = this.pPosY;
                if (BeginX < EndX)
                {
                    do
                    {
                        // With DestPosX 100, DestWidth 200, SrcPosX 0 and SrcWidth 50, x 150 gives
                        // 50 * 50 / 200 = 12.5, so 12. x 90 gives -2.5, which truncates to -2.
                        posY[BeginX] = (int)((((double)BeginX - (double)DestPosX) * (double)SrcWidth / (double)DestWidth + (double)SrcPosX));
                        BeginX++;
                    }
                    while (BeginX < EndX);
                }
            }
        }

        /// <summary>
        /// Integer counterpart of SetStretch, writing pPosY from a running product. A DestWidth of
        /// zero throws DivideByZeroException.
        /// </summary>
        public unsafe void SetStretch(int BeginX, int EndX, int SrcPosX, int SrcWidth, int DestPosX, int DestWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosX != SrcPosX || this.MySrcWidth != SrcWidth || this.MyDestPosX != DestPosX || this.MyDestWidth != DestWidth)
            {
                this.MyDestPosXF = 0;
                this.MyDestWidthF = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosX = SrcPosX;
                this.MySrcWidth = SrcWidth;
                this.MyDestPosX = DestPosX;
                this.MyDestWidth = DestWidth;
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posY = this.pPosY;
                if (BeginX < EndX)
                {
                    // Starts at (BeginX - DestPosX) * SrcWidth and grows by SrcWidth per column.
                    // With DestPosX 100, DestWidth 200 and SrcWidth 50, x 150 gives 2500 / 200 =
                    // 12.
                    int scaled = (BeginX - DestPosX) * SrcWidth;
                    do
                    {
                        posY[BeginX] = scaled / DestWidth + SrcPosX;
                        BeginX++;
                        scaled = SrcWidth + scaled;
                    }
                    while (BeginX < EndX);
                }
            }
        }

        /// <summary>
        /// Builds the same left/right spans as SetNV12StretchX2 from source columns BeginX to EndX
        /// - 1, into pPosYB and pPosUB, with no range widening.
        /// </summary>
        public unsafe void SetStretchQualityX2(int BeginX, int EndX, float SrcPosX, float SrcWidth, float DestPosX, float DestWidth, int DestMaxWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosXF != SrcPosX || this.MySrcWidthF != SrcWidth || this.MyDestPosXF != DestPosX || this.MyDestWidthF != DestWidth || this.MyDestMaxWidth != DestMaxWidth)
            {
                this.MyDestPosX = 0;
                this.MyDestWidth = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosXF = SrcPosX;
                this.MySrcWidthF = SrcWidth;
                this.MyDestPosXF = DestPosX;
                this.MyDestWidthF = DestWidth;
                this.MyDestMaxWidth = DestMaxWidth;
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posYB = this.pPosYB;
                int* posUB = this.pPosUB;
                // When shrinking, with SrcWidth 200 and DestWidth 100, scale is 100.5 / 200 =
                // 0.5025. Source column 7 spans (int)3.5175 = 3 to (int)4.02 = 4, and column 8
                // spans 4 to 4, so neighbouring columns can collapse onto one destination pixel.
                float scale = (float)((DestWidth + 0.5) / (double)SrcWidth);
                int minX = (int)((double)DestPosX);
                int maxX = (int)((DestPosX + (double)DestWidth)) + 2;
                if (minX < 0)
                {
                    minX = 0;
                }
                if (maxX > DestMaxWidth)
                {
                    maxX = DestMaxWidth;
                }
                if (BeginX < EndX)
                {
                    do
                    {
                        double offset = BeginX - (double)SrcPosX;
                        int left = (int)(scale * offset + (double)DestPosX);
                        int right = (int)((offset + 1.0) * scale + (double)DestPosX);
                        if (left < minX)
                        {
                            left = minX;
                        }
                        if (right > maxX)
                        {
                            right = maxX;
                        }
                        posYB[BeginX] = left;
                        posUB[BeginX] = right;
                        BeginX++;
                    }
                    while (BeginX < EndX);
                }
            }
        }

        /// <summary>
        /// Same body as SetStretchQualityX2: spans only, in pPosYB and pPosUB.
        /// </summary>
        public unsafe void SetStretchQualityX3(int BeginX, int EndX, float SrcPosX, float SrcWidth, float DestPosX, float DestWidth, int DestMaxWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosXF != SrcPosX || this.MySrcWidthF != SrcWidth || this.MyDestPosXF != DestPosX || this.MyDestWidthF != DestWidth || this.MyDestMaxWidth != DestMaxWidth)
            {
                this.MyDestPosX = 0;
                this.MyDestWidth = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosXF = SrcPosX;
                this.MySrcWidthF = SrcWidth;
                this.MyDestPosXF = DestPosX;
                this.MyDestWidthF = DestWidth;
                this.MyDestMaxWidth = DestMaxWidth;
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posYB = this.pPosYB;
                int* posUB = this.pPosUB;
                float scale = (float)((DestWidth + 0.5) / (double)SrcWidth);
                int minX = (int)((double)DestPosX);
                int maxX = (int)((DestPosX + (double)DestWidth)) + 2;
                if (minX < 0)
                {
                    minX = 0;
                }
                if (maxX > DestMaxWidth)
                {
                    maxX = DestMaxWidth;
                }
                if (BeginX < EndX)
                {
                    do
                    {
                        double offset = BeginX - (double)SrcPosX;
                        int left = (int)(scale * offset + (double)DestPosX);
                        int right = (int)((offset + 1.0) * scale + (double)DestPosX);
                        if (left < minX)
                        {
                            left = minX;
                        }
                        if (right > maxX)
                        {
                            right = maxX;
                        }
                        posYB[BeginX] = left;
                        posUB[BeginX] = right;
                        BeginX++;
                    }
                    while (BeginX < EndX);
                }
            }
        }

        /// <summary>
        /// Same body as SetStretchQualityX2, with the same clamp to 0 and DestMaxWidth.
        /// </summary>
        public unsafe void SetStretchQualityX4(int BeginX, int EndX, float SrcPosX, float SrcWidth, float DestPosX, float DestWidth, int DestMaxWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosXF != SrcPosX || this.MySrcWidthF != SrcWidth || this.MyDestPosXF != DestPosX || this.MyDestWidthF != DestWidth || this.MyDestMaxWidth != DestMaxWidth)
            {
                this.MyDestPosX = 0;
                this.MyDestWidth = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosXF = SrcPosX;
                this.MySrcWidthF = SrcWidth;
                this.MyDestPosXF = DestPosX;
                this.MyDestWidthF = DestWidth;
                this.MyDestMaxWidth = DestMaxWidth;
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posYB = this.pPosYB;
                int* posUB = this.pPosUB;
                float scale = (float)((DestWidth + 0.5) / (double)SrcWidth);
                int minX = (int)((double)DestPosX);
                int maxX = (int)((DestPosX + (double)DestWidth)) + 2;
                if (minX < 0)
                {
                    minX = 0;
                }
                if (maxX > DestMaxWidth)
                {
                    maxX = DestMaxWidth;
                }
                if (BeginX < EndX)
                {
                    do
                    {
                        double offset = BeginX - (double)SrcPosX;
                        int left = (int)(scale * offset + (double)DestPosX);
                        int right = (int)((offset + 1.0) * scale + (double)DestPosX);
                        if (left < minX)
                        {
                            left = minX;
                        }
                        if (right > maxX)
                        {
                            right = maxX;
                        }
                        posYB[BeginX] = left;
                        posUB[BeginX] = right;
                        BeginX++;
                    }
                    while (BeginX < EndX);
                }
            }
        }

        /// <summary>
        /// Same body as SetStretchQualityX2; after any sibling with unchanged arguments it skips
        /// the rebuild, and the spans already match.
        /// </summary>
        public unsafe void SetStretchQualityX5(int BeginX, int EndX, float SrcPosX, float SrcWidth, float DestPosX, float DestWidth, int DestMaxWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosXF != SrcPosX || this.MySrcWidthF != SrcWidth || this.MyDestPosXF != DestPosX || this.MyDestWidthF != DestWidth || this.MyDestMaxWidth != DestMaxWidth)
            {
                this.MyDestPosX = 0;
                this.MyDestWidth = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosXF = SrcPosX;
                this.MySrcWidthF = SrcWidth;
                this.MyDestPosXF = DestPosX;
                this.MyDestWidthF = DestWidth;
                this.MyDestMaxWidth = DestMaxWidth;
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posYB = this.pPosYB;
                int* posUB = this.pPosUB;
                float scale = (float)((DestWidth + 0.5) / (double)SrcWidth);
                int minX = (int)((double)DestPosX);
                int maxX = (int)((DestPosX + (double)DestWidth)) + 2;
                if (minX < 0)
                {
                    minX = 0;
                }
                if (maxX > DestMaxWidth)
                {
                    maxX = DestMaxWidth;
                }
                if (BeginX < EndX)
                {
                    do
                    {
                        double offset = BeginX - (double)SrcPosX;
                        int left = (int)(scale * offset + (double)DestPosX);
                        int right = (int)((offset + 1.0) * scale + (double)DestPosX);
                        if (left < minX)
                        {
                            left = minX;
                        }
                        if (right > maxX)
                        {
                            right = maxX;
                        }
                        posYB[BeginX] = left;
                        posUB[BeginX] = right;
                        BeginX++;
                    }
                    while (BeginX < EndX);
                }
            }
        }

        /// <summary>
        /// Single-plane two-sample map: the source pixels one third and two thirds through each
        /// destination column's run go into pPosY and pPosYB as plain indices, with no chroma.
        /// </summary>
        public unsafe void SetCompressX2(int BeginX, int EndX, int SrcPosX, int SrcWidth, int DestPosX, int DestWidth)
        {
            if (this.MyBeginX != BeginX || this.MyEndX != EndX || this.MySrcPosX != SrcPosX || this.MySrcWidth != SrcWidth || this.MyDestPosX != DestPosX || this.MyDestWidth != DestWidth)
            {
                // Zeroing the float destination fields makes a later float-parameter call with a
                // nonzero DestWidth rebuild.
                this.MyDestPosXF = 0;
                this.MyDestWidthF = 0;
                this.MyBeginX = BeginX;
                this.MyEndX = EndX;
                this.MySrcPosX = SrcPosX;
                this.MySrcWidth = SrcWidth;
                this.MyDestPosX = DestPosX;
                this.MyDestWidth = DestWidth;
                if (EndX > this.MySize)
                {
                    this.Release();
                    this.Resize(EndX);
                }
                int* posY = this.pPosY;
                int* posYB = this.pPosYB;
                if (BeginX < EndX)
                {
                    int relX = BeginX - DestPosX;
                    int scaledStart = relX * SrcWidth;
                    int scaledEnd = (relX + 1) * SrcWidth;
                    int x = BeginX;
                    do
                    {
                        int srcStart = scaledStart / DestWidth + SrcPosX;
                        int srcSpan = scaledEnd / DestWidth - srcStart + SrcPosX;
                        // With SrcWidth 400, DestWidth 100, positions 0 and x 2, the run is 8 to
                        // 12 and srcSpan is 4. The samples are 8 + 4 / 3 = 9 and 8 + 8 / 3 = 10.
                        posY[x] = srcSpan / 3 + srcStart;
                        posYB[x] = (srcSpan << 1) / 3 + srcStart;
                        scaledStart = SrcWidth + scaledStart;
                        scaledEnd = SrcWidth + scaledEnd;
                        x++;
                    }
                    while (x < EndX);
                }
            }
        }

        /// <summary>
        /// Both branches end in Release, so the native tables are freed the same way whether
        /// Dispose or the finalizer runs.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.OnDispose();
            }
            else
            {
                this.OnFinalize();
            }
        }

        /// <summary>
        /// Frees the tables now and suppresses the finalizer; any address taken from the Memory
        /// properties is invalid afterwards.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Skipping the finalizer avoids a second Release on collection, which would free
            // nothing anyway since the pointers are already null.
            GC.SuppressFinalize(this);
        }
    }
}
