using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace ZendeLor
{
    /// <summary>
    /// Reads little-endian values one after another from a file loaded into memory or from a
    /// caller's memory view. A read that runs past the end sets MyError, and every read after it
    /// gives 0 (or an empty string, or null).
    /// </summary>
    internal unsafe class ZendeLorReader
    {
        private TDFileMemory MyFile;
        private System.Byte* pMem;
        private long MyPosition;

        internal long MySize;
        internal bool MyError;

        /// <summary>
        /// Loads the whole file; the reader owns that memory until Release.
        /// </summary>
        public bool OpenSource(string FilePath)
        {
            Release();
            MyFile = new TDFileMemory(FilePath);
            return OpenSource(MyFile.Memory);
        }

        /// <summary>
        /// Reads the caller's memory, which must outlive the reads.
        /// </summary>
        public bool OpenSource(TDMemoryPointer Memory)
        {
            if (Memory.pMem == null || Memory.MyByteSize <= 0) return false;
            pMem = Memory.pMem;
            MySize = Memory.MyByteSize;
            return true;
        }

        /// <summary>
        /// Returns the address of the next ByteSize bytes and moves past them, or null (setting
        /// MyError) when they are not all there.
        /// </summary>
        private System.Byte* Take(long ByteSize)
        {
            if (MyError || ByteSize < 0 || ByteSize > MySize - MyPosition)
            {
                MyError = true;
                return null;
            }
            System.Byte* p = pMem + MyPosition;
            MyPosition += ByteSize;
            return p;
        }

        public byte GetUInt8() { byte* p = Take(1); return p == null ? (byte)0 : *p; }
        public ushort GetUInt16() { byte* p = Take(2); return p == null ? (ushort)0 : *(ushort*)p; }
        public uint GetUInt32() { byte* p = Take(4); return p == null ? 0u : *(uint*)p; }
        public int GetInt32() { byte* p = Take(4); return p == null ? 0 : *(int*)p; }
        public long GetInt64() { byte* p = Take(8); return p == null ? 0L : *(long*)p; }

        /// <summary>
        /// The stored form is not given by the files that call this; it is taken as the plainest:
        /// an Int32 count of UTF-16 characters, then the characters.
        /// </summary>
        public string GetString()
        {
            int Count = GetInt32();
            byte* p = Take((long)Count * 2);
            return p == null ? "" : new string((char*)p, 0, Count);
        }

        /// <summary>
        /// Decodes the next ByteSize bytes (PNG, JPEG, BMP, ...) into a Bitmap of its own; null
        /// when they are not all there or are no picture.
        /// </summary>
        public Bitmap GetBitmap(int ByteSize)
        {
            byte* p = Take(ByteSize);
            if (p == null) return null;
            byte[] Data = new byte[ByteSize];
            Marshal.Copy(new IntPtr(p), Data, 0, ByteSize);
            try
            {
                using (var Stream = new MemoryStream(Data))
                using (var Decoded = new Bitmap(Stream))
                {
                    return new Bitmap(Decoded);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Release()
        {
            if (MyFile != null)
            {
                MyFile.Release();
                MyFile = null;
            }
            pMem = null;
            MySize = 0;
            MyPosition = 0;
            MyError = false;
        }
    }
}
