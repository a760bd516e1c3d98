using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ZendeLor
{
    public partial class TDFileMemory
    {
        /// <summary>
        /// Reads the whole file into the memory of this instance, dropping what it held.
        /// </summary>
        /// <returns>true when the file was read.</returns>
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public unsafe System.Boolean OpenSource(System.String FilePath)
        {
            Release();
            System.Int64 ByteSize = 0;
            System.Byte* p = LoadFile(FilePath, ref ByteSize);
            if (p == null)
            {
                return false;
            }
            MyMemory = new TDMemoryPointer(p, ByteSize);
            return true;
        }

        /// <summary>
        /// Reads a whole file into a block from CRuntime.malloc, which the caller frees. Returns
        /// null when the file can't be read or is empty.
        /// </summary>
        internal static unsafe System.Byte* LoadFile(System.String FilePath, ref System.Int64 ByteSize)
        {
            System.Byte[] Data;
            try
            {
                Data = File.ReadAllBytes(FilePath);
            }
            catch (Exception)
            {
                return null;
            }
            System.Byte* p = Data.Length == 0 ? null : (System.Byte*)CRuntime.malloc((System.UInt32)Data.Length);
            if (p != null)
            {
                Marshal.Copy(Data, 0, new System.IntPtr(p), Data.Length);
                ByteSize = Data.Length;
            }
            return p;
        }
    }
}
