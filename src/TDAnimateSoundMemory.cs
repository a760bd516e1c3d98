/*
 * Keeps an unmanaged table with one int per animation frame that records where sounds play. A
 * value of -1 marks an idle frame, and a sound started at frame s fills frames s, s+1, ... with 0,
 * 1, ... up to MyFrameCount - 1, cut off at the table's end. The constructor allocates the table
 * with malloc and fills it with -1, and both Dispose paths free it as Release does. SetPlay and
 * SetStop edit single runs in place, and SetFrameCount rebuilds every run for a new length. The
 * Set and Get pairs exchange start frames either as a list of indices or as a bitmask with one bit
 * per frame, most significant bit first.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ZendeLor
{
    /// <summary>
    /// Owns pPosition alone, so the table must be freed through Dispose or Release. The raw pointer
    /// from MemoryPosition stops being valid once either of them runs.
    /// </summary>
    public class TDAnimateSoundMemory : IDisposable
    {
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // With disposing true the table is freed inline with the same steps as Release.
            // Otherwise ReleaseOnFinalize ends in Release, so both paths leave HasMemory false and
            // both counts zero.
            if (disposing)
            {
                unsafe
                {
                    int* position = pPosition;
                    // The null check lets Dispose run more than once without freeing the same
                    // block twice.
                    if (position != null)
                    {
                        CRuntime.free(position);
                        pPosition = null;
                        this.MyFrames = 0;
                        this.MyFrameCount = 0;
                    }
                }
                return;
            }
            this.ReleaseOnFinalize();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public unsafe bool HasMemory
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.pPosition != null;
            }
        }

        /// <summary>
        /// Gives IntPtr.Zero when there is no table.
        /// </summary>
        public unsafe IntPtr MemoryPosition
        {
            get
            {
                return new IntPtr(this.pPosition);
            }
        }

        public long ByteSize
        {
            get
            {
                // Four bytes per frame, so 10 frames give 40 bytes.
                return MyFrames << 2;
            }
        }

        public int BitMemorySize
        {
            get
            {
                // One bit per frame rounded up to whole bytes, which is the size GetBitMemory
                // produces and SetBitMemory demands: 10 frames give (10 + 7) / 8 = 2 bytes.
                return (MyFrames + 7) / 8;
            }
        }

        /// <summary>
        /// Number of entries in the table.
        /// </summary>
        public int Frames
        {
            get
            {
                return this.MyFrames;
            }
        }

        /// <summary>
        /// Length of one sound run in frames.
        /// </summary>
        public int FrameCount
        {
            get
            {
                return this.MyFrameCount;
            }
        }

        /// <summary>
        /// Leaves the table null and both counts zero, so no setter below writes anything until a
        /// table exists.
        /// </summary>
        public TDAnimateSoundMemory()
        {
        }

        /// <summary>
        /// Allocates a trigger table of Frames positions, all idle (-1), for sounds that last
        /// FrameCount frames.
        /// </summary>
        public unsafe TDAnimateSoundMemory(int Frames, int FrameCount)
        {
            // Either count below 1 leaves the object empty, as does a failed malloc, so check
            // HasMemory afterwards.
            if (Frames >= 1 && FrameCount >= 1)
            {
                // Frames << 2 is the byte size, at four bytes per int entry.
                int* p = (int*)CRuntime.malloc((uint)(Frames << 2));
                if (p != null)
                {
                    for (int i = 0; i < Frames; i++)
                    {
                        // -1 marks a frame where no sound is playing.
                        p[i] = -1;
                    }
                    this.pPosition = p;
                    this.MyFrames = Frames;
                    this.MyFrameCount = FrameCount;
                }
            }
        }

        /// <summary>
        /// This method and ReleaseOnFinalize only forward to Release; Dispose(false) uses
        /// ReleaseOnFinalize.
        /// </summary>
        private void ReleaseOnDispose()
        {
            this.Release();
        }

        private void ReleaseOnFinalize()
        {
            this.Release();
        }

        /// <summary>
        /// Reads Count start frames from pMem and writes a run 0, 1, ... at each one, on top of
        /// whatever the table holds. Runs are not cleared first, so an overlapping later run
        /// overwrites the cells it covers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal unsafe bool SetMemory(int* pMem, int ByteSize, int Count)
        {
            int* write;
            int start;
            int frames;
            // Count << 2 <= ByteSize makes sure pMem holds Count four-byte ints: Count 3 needs at
            // least 12 bytes.
            if (pMem != null && this.pPosition != null && Count >= 1 && Count << 2 <= ByteSize)
            {
                for (int i = 0; i < Count; i++)
                {
                    start = pMem[i];
                    // A start outside 0 to MyFrames - 1 ends the whole call with false, but runs
                    // already written for earlier entries stay in the table.
                    if (start < 0)
                    {
                        return false;
                    }
                    frames = MyFrames;
                    if (start >= frames)
                    {
                        return false;
                    }
                    int value = MyFrameCount;
                    // Runs are clipped at the table's end: with 10 frames and MyFrameCount 4, a
                    // start at 8 writes only 0 and 1 into frames 8 and 9.
                    if (value + start > frames)
                    {
                        value = frames - start;
                    }
                    write = this.pPosition + start;
                    int* writeEnd = write + value;
                    int writeValue = 0;
                    while (write < writeEnd)
                    {
                        *write = writeValue;
                        writeValue++;
                        write++;
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the whole table from a bitmask in which each set bit marks a start frame, read
        /// most significant bit first. Every cell is rewritten, so older runs without a set bit
        /// vanish.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal unsafe bool SetMemory(byte* pMem, int ByteSize)
        {
            if (pMem != null)
            {
                int frames = MyFrames;
                // The mask must be exactly one bit per frame rounded up to bytes, the same size
                // BitMemorySize reports.
                if ((frames + 7) / 8 == ByteSize)
                {
                    int* start = this.pPosition;
                    int* write = start;
                    int* writeEnd = start + frames;
                    byte bits = 0;
                    int bitsLeft = 0;
                    int frame = 0;
                    int frameCount = MyFrameCount;
                    while (write < writeEnd)
                    {
                        // A fresh byte is loaded every eighth frame. Between loads the byte shifts
                        // left, so the next frame's bit sits in bit 7 (value 128).
                        if (bitsLeft == 0)
                        {
                            bits = *pMem;
                            bitsLeft = 8;
                            pMem++;
                        }
                        else
                        {
                            bits = (byte)(bits << 1);
                        }
                        bitsLeft--;
                        // A frame outside every run is idle, whatever it held before.
                        *write = -1;
                        // A set bit starts a run at 0, and frame then counts the cells that
                        // follow. A new set bit restarts the count, so a run is cut short by the
                        // next start.
                        if ((bits & 128) == 128)
                        {
                            *write = 0;
                            frame = 1;
                        }
                        else if (frame > 0)
                        {
                            // After MyFrameCount cells the run is over and the following frames
                            // stay -1. With MyFrameCount 3 and a mask of 1000 0000, the eight
                            // frames become 0, 1, 2, -1, -1, -1, -1, -1.
                            if (frame == frameCount)
                            {
                                frame = 0;
                            }
                            else
                            {
                                *write = frame;
                                frame++;
                            }
                        }

                        write++;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Frees the table and zeroes both counts. A second call finds null and does nothing.
        /// </summary>
        public unsafe void Release()
        {
            int* position = pPosition;
            if (position != null)
            {
                CRuntime.free(position);
                pPosition = null;
                this.MyFrames = 0;
                this.MyFrameCount = 0;
            }
        }

        /// <summary>
        /// Starts a sound at Index, clipped at the table's end like the loaders; an Index outside
        /// the table is ignored.
        /// </summary>
        public unsafe void SetPlay(int Index)
        {
            if (Index >= 0)
            {
                int myFrames = MyFrames;
                if (Index < myFrames)
                {
                    int value = MyFrameCount;
                    if (value + Index > myFrames)
                    {
                        value = myFrames - Index;
                    }
                    int* writeStart = this.pPosition + Index;
                    int* writeEnd = writeStart + value;
                    int* last = writeEnd - 1;
                    // If the first or last cell of the new run already belongs to another sound,
                    // that sound is stopped as a whole before the new run is written over it.
                    if (*writeStart != -1)
                    {
                        this.SetStop(Index);
                    }
                    if (*last != -1)
                    {
                        this.SetStop(Index + value - 1);
                    }
                    // Index is reused as the value counter, so the new run holds 0, 1, ..., value
                    // - 1.
                    Index = 0;
                    while (writeStart < writeEnd)
                    {
                        *writeStart = Index;
                        Index = Index + 1;
                        writeStart++;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the whole run containing Index back to -1. It walks backward to the run's start
        /// and forward to the next start or idle frame; an idle Index does nothing.
        /// </summary>
        public unsafe void SetStop(int Index)
        {
            if (Index >= 0 && Index < MyFrames)
            {
                int myFrames = MyFrames;
                int* first = this.pPosition;
                int* writeStart = first + Index;
                if (*writeStart != -1)
                {
                    // A cell holding lastFrame is how the backward walk recognises the end of an
                    // earlier run. If Index itself holds lastFrame, it is first set to -2 so it
                    // gets cleared instead of stopping the walk. Example with MyFrameCount 4 and a
                    // run 0, 1, 2, 3 at frames 2 to 5: SetStop(5) marks frame 5 as -2, then clears
                    // frames 5, 4, 3 and 2, where the 0 ends the walk.
                    int lastFrame = MyFrameCount - 1;
                    if (*writeStart == lastFrame) *writeStart = -2;
                    while (writeStart >= first)
                    {
                        int value = *writeStart;
                        if (value == -1 || value == lastFrame)
                        {
                            break;
                        }
                        *writeStart = -1;
                        writeStart--;
                        // The walk ends with the stopped sound's start.
                        if (value == 0) break;
                    }
                    // The forward walk clears the rest of this run and stops at an idle frame or
                    // at the 0 of a following run, which is left intact. In the example above,
                    // SetStop(4) clears frames 2 to 4 going back and frame 5 here.
                    Index++;
                    if (Index < myFrames)
                    {
                        int* start = this.pPosition;
                        writeStart = start + Index;
                        int* end = start + myFrames;
                        while (writeStart < end)
                        {
                            int next = *writeStart;
                            if (next == -1 || next == 0)
                            {
                                break;
                            }
                            *writeStart = -1;
                            writeStart++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives every run a new length while keeping its start cells, the ones holding 0. Cutting
        /// runs of 4 to 2 turns 0, 1, 2, 3 into 0, 1, -1, -1, and lengthening from 2 to 4 turns 0,
        /// 1, -1, -1 into 0, 1, 2, 3. Nothing changes without a table, for FrameCount below 1, or
        /// for the current length.
        /// </summary>
        public unsafe void SetFrameCount(int FrameCount)
        {
            int* start = this.pPosition;
            if (start != null && FrameCount >= 1 && this.MyFrameCount != FrameCount)
            {
                int* write = start;
                int* writeEnd = start + this.MyFrames;
                int frame = 0;
                while (write < writeEnd)
                {
                    if (*write == 0)
                    {
                        frame = 1;
                        // With FrameCount 1 a run is only its start cell, so the count resets at
                        // once and the following frames become -1.
                        if (1 == FrameCount)
                        {
                            frame = 0;
                        }
                    }
                    else if (frame == 0)
                    {
                        *write = -1;
                    }
                    else
                    {
                        *write = frame;
                        frame++;
                        if (frame == FrameCount)
                        {
                            frame = 0;
                        }
                    }

                    write++;
                }
                this.MyFrameCount = FrameCount;
            }
        }

        /// <summary>
        /// Does the same rebuild from a bitmask as SetMemory(byte*), but reads from a
        /// TDSoundMemory. Returns false without a table, for a null object or buffer, or when its
        /// size is not (MyFrames + 7) / 8 bytes.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetBitMemory(TDSoundMemory Memory)
        {
            if (this.pPosition == null)
            {
                return false;
            }
            if (Memory != null)
            {
                byte* pMem = Memory.pMem;
                if (pMem != null)
                {
                    int frames = this.MyFrames;
                    if ((frames + 7) / 8 != Memory.MyByteSize)
                    {
                        return false;
                    }

                    byte* read = pMem;
                    int* start = this.pPosition;
                    int* write = start;
                    int* writeEnd = start + frames;
                    byte bits = 0;
                    int bitsLeft = 0;
                    int frame = 0;
                    int frameCount = this.MyFrameCount;
                    while (write < writeEnd)
                    {
                        if (bitsLeft == 0)
                        {
                            bits = *read;
                            bitsLeft = 8;
                            read++;
                        }
                        else
                        {
                            bits = (byte)(bits << 1);
                        }
                        bitsLeft--;
                        // A frame outside every run is idle, whatever it held before.
                        *write = -1;
                        if ((bits & 128) == 128)
                        {
                            *write = 0;
                            frame = 1;
                        }
                        else if (frame > 0)
                        {
                            if (frame == frameCount)
                            {
                                frame = 0;
                            }
                            else
                            {
                                *write = frame;
                                frame++;
                            }
                        }

                        write++;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads Count four-byte start frames from a TDSoundMemory and writes a clipped run at
        /// each, as SetMemory(int*) does. Returns false without a table, on a bad Count or size, or
        /// at the first start outside the table, keeping earlier runs.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetPositionMemory(TDSoundMemory Memory, int Count)
        {
            if (this.pPosition == null)
            {
                return false;
            }
            int* write;
            int positionIndex, positionLength, length, value;
            if (Memory != null)
            {
                byte* pMem = Memory.pMem;
                if (pMem != null)
                {
                    if (Count >= 1 && Count << 2 <= Memory.MyByteSize)
                    {
                        int* positions = (int*)pMem;
                        for (int i = 0; i < Count; i++)
                        {
                            positionIndex = positions[i];
                            if (positionIndex < 0)
                            {
                                return false;
                            }

                            positionLength = this.MyFrames;
                            if (positionIndex >= positionLength)
                            {
                                return false;
                            }
                            length = this.MyFrameCount;
                            if (length + positionIndex > positionLength)
                            {
                                length = positionLength - positionIndex;
                            }
                            write = this.pPosition + positionIndex;
                            int* writeEnd = write + length;
                            value = 0;
                            while (write < writeEnd)
                            {
                                *write = value;
                                value++;
                                write++;
                            }
                        }

                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes runs the same way from a managed array of start frames. A null or empty array
        /// gives false, as does any start outside the table, after earlier starts are already
        /// written.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetPositionArray(int[] PositionArray)
        {
            if (this.pPosition == null)
            {
                return false;
            }
            int* write;
            int positionIndex, positionLength, length, value;
            if (PositionArray != null)
            {
                int count = PositionArray.Length;
                if (count != 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        positionIndex = PositionArray[i];
                        if (positionIndex < 0)
                        {
                            return false;
                        }
                        positionLength = this.MyFrames;
                        if (positionIndex >= positionLength)
                        {
                            return false;
                        }
                        length = this.MyFrameCount;
                        if (length + positionIndex > positionLength)
                        {
                            length = positionLength - positionIndex;
                        }
                        write = this.pPosition + positionIndex;
                        int* writeEnd = write + length;
                        value = 0;
                        while (write < writeEnd)
                        {
                            *write = value;
                            value++;
                            write++;
                        }
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives -1 for an index outside the table, which also covers having no table, since
        /// MyFrames is then 0.
        /// </summary>
        public unsafe int GetValue(int Index)
        {
            if (Index >= 0 && Index < this.MyFrames)
            {
                return this.pPosition[Index];
            }
            return -1;
        }

        /// <summary>
        /// Packs the table into a bitmask, one bit per frame and most significant bit first, with a
        /// bit set where a cell is 0. This is the layout SetBitMemory reads back, so a round trip
        /// keeps the starts and rebuilds the runs from them.
        /// </summary>
        public unsafe TDSoundMemory GetBitMemory()
        {
            if (this.pPosition == null)
            {
                return null;
            }

            int frames = this.MyFrames;
            TDSoundMemory memory = new TDSoundMemory((frames + 7) / 8);

            byte* bitMemory = memory.pMem;
            if (bitMemory == null)
            {
                return null;
            }
            byte* bitWrite = bitMemory;
            int* start = this.pPosition;
            int* read = start;
            int* readEnd = start + frames;
            byte bits = 0;
            int bitCount = 0;
            while (read < readEnd)
            {
                // Only start cells set a bit; cells inside a run add a 0 bit just like idle ones.
                if (*read == 0)
                {
                    bits = (byte)(bits | 1);
                }
                bitCount++;
                // After each bit that is not the eighth, the byte shifts left to make room, so the
                // first frame of a byte ends up in bit 7.
                if (bitCount == 8)
                {
                    *bitWrite = bits;
                    bits = 0;
                    bitCount = 0;
                    bitWrite++;
                }
                else
                {
                    bits = (byte)(bits << 1);
                }
                read++;
            }
            // The last partial byte holds bitCount bits already shifted once, sitting in bits
            // bitCount down to 1. Shifting by 7 - bitCount (subtraction binds before <<) moves
            // them to the top. With 10 frames and starts at 0 and 9, the bytes are 0x80 and 0x40.
            if (bitCount > 0)
            {
                *bitWrite = (byte)(bits << 7 - bitCount);
            }
            return memory;
        }

        /// <summary>
        /// Works in two passes: the first counts start cells to size the buffer at four bytes each,
        /// and the second writes each start's frame index in ascending order.
        /// </summary>
        public unsafe TDSoundMemory GetPositionMemory()
        {
            int* start = this.pPosition;
            if (start == null)
            {
                return null;
            }

            int* read = start;
            int* end = start + this.MyFrames;
            int* readEnd = end;
            int count = 0;
            while (read < readEnd)
            {
                if (*read == 0)
                {
                    count++;
                }
                read++;
            }

            read = start;
            readEnd = end;
            TDSoundMemory memory = new TDSoundMemory(count << 2);

            int* write = (int*)memory.pMem;
            int index = 0;
            while (read < readEnd)
            {
                if (*read == 0)
                {
                    *write = index;
                    write++;
                }
                index++;
                read++;
            }
            return memory;
        }

        /// <summary>
        /// Uses the same two passes as GetPositionMemory but fills a managed array. A table with no
        /// starts gives an empty array, and no table gives null.
        /// </summary>
        public unsafe int[] GetPositionArray()
        {
            int* start = this.pPosition;
            if (start == null)
            {
                return null;
            }

            int* read = start;
            int* end = start + this.MyFrames;
            int* readEnd = end;
            int count = 0;
            while (read < readEnd)
            {
                if (*read == 0)
                {
                    count++;
                }
                read++;
            }

            read = start;
            readEnd = end;

            int[] positions = new int[count];
            int index = 0;
            int written = 0;
            while (read < readEnd)
            {
                if (*read == 0)
                {
                    positions[written] = index;
                    written++;
                }
                index++;
                read++;
            }
            return positions;
        }

        /// <summary>
        /// Gives the number of start cells, the count the two position getters use to size their
        /// output.
        /// </summary>
        public unsafe int GetPositionCount()
        {
            int* start = this.pPosition;
            if (start == null)
            {
                return 0;
            }

            int* read = start;
            int* end = start + this.MyFrames;
            int* readEnd = end;
            int count = 0;
            while (read < readEnd)
            {
                if (*read == 0)
                {
                    count++;
                }
                read++;
            }
            return count;
        }

        /// <summary>
        /// Holds MyFrames ints from CRuntime.malloc, owned by this object and freed only through
        /// Release or Dispose; null when there is no table.
        /// </summary>
        internal unsafe int* pPosition;

        /// <summary>
        /// Number of entries in pPosition; zero whenever pPosition is null.
        /// </summary>
        internal int MyFrames;

        /// <summary>
        /// Length of one sound run in frames; zero whenever pPosition is null.
        /// </summary>
        internal int MyFrameCount;
    }
}
