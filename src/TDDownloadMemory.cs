using System;
using System.Runtime.InteropServices;

namespace ZendeLor
{
    /// <summary>
    /// The block of a download: byte 0 the cancel flag, bytes 2-9 the data pointer, bytes 10-17 the
    /// bytes received so far (the position), bytes 18-25 the size.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 26)]
    internal unsafe struct DOWNLOADMEMORY
    {
        [FieldOffset(0)] internal Boolean Cancel;
        [FieldOffset(2)] internal Byte* pData;
        [FieldOffset(10)] internal Int64 Position;
        [FieldOffset(18)] internal Int64 Size;
    }

    public partial class TDDownloadMemory
    {
        /// <summary>
        /// Allocates the block and Size bytes of data, nothing received and not cancelled. When
        /// either can't be had, no block is kept (HasMemory is false).
        /// </summary>
        internal unsafe TDDownloadMemory(Int32 Size)
        {
            DOWNLOADMEMORY* download = (DOWNLOADMEMORY*)Module1.malloc((uint)sizeof(DOWNLOADMEMORY));
            Byte* data = (Byte*)Module1.malloc((uint)Size);
            if (download == null || data == null)
            {
                Module1.free(download);
                Module1.free(data);
                return;
            }
            download->Cancel = false;
            download->pData = data;
            download->Position = 0;
            download->Size = Size;
            pDownload = download;
        }
    }
}
