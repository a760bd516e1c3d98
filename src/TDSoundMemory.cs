using System;
using System.Runtime.InteropServices;

namespace ZendeLor
{
    public partial class TDSoundMemory
    {
        /// <summary>
        /// Reads the whole sound file into the memory of this instance, dropping what it held.
        /// </summary>
        /// <returns>true when the file was read.</returns>
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public unsafe System.Boolean OpenSource(System.String FilePath)
        {
            Release();
            System.Int64 ByteSize = 0;
            System.Byte* p = TDFileMemory.LoadFile(FilePath, ref ByteSize);
            if (p == null)
            {
                return false;
            }
            if (ByteSize > System.Int32.MaxValue)
            {
                CRuntime.free(p);
                return false;
            }
            pMem = p;
            MyByteSize = (System.Int32)ByteSize;
            return true;
        }
    }
}
