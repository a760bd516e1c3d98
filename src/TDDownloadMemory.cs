/*
 * Keeps a download in native memory: a 26-byte header, laid out as DOWNLOADMEMORY and got through
 * CRuntime.malloc, and a separately allocated data buffer whose pointer the header holds. The
 * static builders FromStream, FromBinaryReader and FromByteArray allocate both parts, copy bytes
 * into the buffer and set the header's position to the number of bytes that arrived. Complete
 * compares that position with the size, and ToArray copies the buffer out only when they match.
 * Release, Dispose and the private release helpers free the buffer, then the header, and clear the
 * pointer, so a second call finds nothing to free.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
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
        /// <summary>
        /// The fields are placed by explicit offset rather than by their types: Cancel takes byte 0
        /// and byte 1 is left unused before the data pointer at offset 2.
        /// </summary>
        [FieldOffset(0)] internal Boolean Cancel;
        [FieldOffset(2)] internal Byte* pData;
        [FieldOffset(10)] internal Int64 Position;
        [FieldOffset(18)] internal Int64 Size;
    }

    /// <summary>
    /// When no header is held, Cancel and Complete read as true and Position and Size read as 0, so
    /// a failed allocation looks like a cancelled, finished download of nothing.
    /// </summary>
    public class TDDownloadMemory : IDisposable
    {

        /// <summary>
        /// Layout used throughout: byte 0 cancel flag, bytes 2-9 data pointer, bytes 10-17 position,
        /// bytes 18-25 size.
        /// </summary>
        internal unsafe DOWNLOADMEMORY* pDownload;

        /// <summary>
        /// Allocates the block and Size bytes of data, nothing received and not cancelled. When
        /// either can't be had, no block is kept (HasMemory is false).
        /// </summary>
        internal unsafe TDDownloadMemory(Int32 Size)
        {
            // sizeof gives the 26 bytes set by the explicit layout.
            DOWNLOADMEMORY* download = (DOWNLOADMEMORY*)CRuntime.malloc((uint)sizeof(DOWNLOADMEMORY));
            // The builders in this class reach this only with a Size of at least 1.
            Byte* data = (Byte*)CRuntime.malloc((uint)Size);
            if (download == null || data == null)
            {
                // free ignores null, so whichever allocation did succeed is handed back and
                // pDownload stays null.
                CRuntime.free(download);
                CRuntime.free(data);
                return;
            }
            download->Cancel = false;
            download->pData = data;
            download->Position = 0;
            download->Size = Size;
            pDownload = download;
        }

        public unsafe bool HasMemory
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (pDownload != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public unsafe bool Cancel
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (pDownload == null)
                {
                    return true;
                }
                else
                {
                    // Byte 0 is read as a raw byte, so any nonzero value counts as cancelled, not
                    // only 1.
                    return (*((Byte*)pDownload) & ((Byte)0xff)) != 0;
                }
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Writes through a Boolean pointer to byte 0, the same byte the getter reads; with
                // no header the value is dropped.
                if (pDownload != null)
                {
                    *((Boolean*)pDownload) = value;
                }
                return;
            }
        }

        public unsafe bool Complete
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (pDownload == null)
                {
                    return true;
                }
                else
                {
                    // The block is complete when the Int64 at offset 10 (bytes received) equals the
                    // Int64 at offset 18 (total size); a block of size 0 with nothing received
                    // also counts as complete.
                    if (pDownload->Position == pDownload->Size)
                    {
                        return true;

                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        public unsafe IntPtr Memory
        {
            get
            {
                // This is the header's own address, or zero when none is held; the fields lie at
                // the offsets given on DOWNLOADMEMORY.
                return new IntPtr(pDownload);
            }
        }

        public unsafe IntPtr InternalMemory
        {
            get
            {
                // Bytes 2 to 9 of the block hold the data pointer; unlike the other properties it
                // dereferences the block without first checking it for null.
                return new IntPtr(pDownload->pData);
            }
        }

        public unsafe Int64 Position
        {
            get
            {
                if (pDownload == null)
                {
                    return 0;
                }
                else
                {
                    return pDownload->Position;
                }
            }
        }

        public unsafe Int64 Size
        {
            get
            {
                if (pDownload == null)
                {
                    return 0;
                }
                else
                {
                    return pDownload->Size;
                }
            }
        }



        /// <summary>
        /// The buffer is freed before the header because its pointer is read from the header.
        /// Clearing pDownload afterwards makes any later release, and every property, see no block.
        /// </summary>
        private unsafe void ReleaseOnDispose()
        {
            Byte* buffer;
            DOWNLOADMEMORY* download = pDownload;
            if (null != download)
            {
                buffer = download->pData;
                if (null != buffer)
                {
                    CRuntime.free(buffer);

                }
                CRuntime.free(pDownload);
                pDownload = null;
            }
            return;
        }
        /// <summary>
        /// Takes the same steps as ReleaseOnDispose and is reached through Dispose(false).
        /// </summary>
        private unsafe void ReleaseOnFinalize()
        {
            Byte* buffer;
            DOWNLOADMEMORY* download = pDownload;
            if (null != download)
            {
                buffer = download->pData;
                if (null != buffer)
                {
                    CRuntime.free(buffer);

                }
                CRuntime.free(pDownload);
                pDownload = null;
            }
            return;
        }

        /// <summary>
        /// This is the public route to the same freeing. The builders call it when a copy throws,
        /// so a half-filled block is never returned.
        /// </summary>
        public unsafe void Release()
        {
            Byte* buffer;
            DOWNLOADMEMORY* download = pDownload;
            if (null != download)
            {
                buffer = download->pData;
                if (null != buffer)
                {
                    CRuntime.free(buffer);

                }
                CRuntime.free(pDownload);
                pDownload = null;
            }
            return;
        }

        public unsafe byte[] ToArray()
        {
            long size;
            IntPtr source;
            byte[] result;
            DOWNLOADMEMORY* download = pDownload;
            if (null != download)
            {
                if (download->pData != null)
                {
                    // A size of 0 returns null here, while Complete counts 0 of 0 as complete.
                    // Example: with Size 500 and Position 300 after a short read the result is
                    // null; only Position 500 gives a 500-byte array.
                    size = download->Size;
                    if (0 != size)
                    {
                        if (download->Position == size)
                        {
                            result = new Byte[(int)size];
                            source = new IntPtr(download->pData);
                            // Copies Size bytes out of the native buffer; the int cast fits
                            // because every builder takes its size as an int.
                            Marshal.Copy(source, result, 0, (Int32)(pDownload->Size));
                            return result;

                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public unsafe static TDDownloadMemory FromStream(Stream Stream, Int32 Size)
        {
            Int32 chunk;
            Int32 offset;
            Int32 remaining;
            Int32 read;
            byte[] buffer;
            IntPtr destination;
            if (null == Stream || Size < 1)
            {
                return null;
            }
            else
            {
                TDDownloadMemory memory = new TDDownloadMemory(Size);
                if (null == memory)
                {
                    return null;
                }
                else
                {
                    DOWNLOADMEMORY* download = memory.pDownload;
                    if (null == download)
                    {
                        return null;
                    }
                    else
                    {
                        // Data goes through a managed 10000-byte buffer and is then copied to the
                        // native buffer at the running offset. Example: for Size 25000 the reads
                        // ask for 10000, 10000, then the chunk shrinks to the remaining 5000.
                        chunk = 10000;
                        offset = 0;
                        buffer = new Byte[10000];
                        byte* target = download->pData;
                        try
                        {
                            while (offset < Size)
                            {
                                remaining = Size - offset;
                                if (chunk > remaining)
                                {
                                    chunk = remaining;

                                }
                                // Stream.Read may return fewer bytes than asked for; only those
                                // bytes are copied, and the offset moves by that count, so the
                                // next request covers the rest.
                                read = Stream.Read(buffer, 0, chunk);
                                // A stream that ends early stops the loop; the block stays
                                // incomplete.
                                if (read <= 0)
                                {
                                    break;
                                }
                                destination = new IntPtr(target + offset);
                                Marshal.Copy(buffer, 0, destination, read);
                                offset = read + offset;
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception while reading or copying frees both allocations and
                            // makes the result null.
                            memory.Release();
                            return null;
                        }
                        // Position is the count of bytes read, so after a short read Complete is
                        // false and ToArray returns null.
                        download = memory.pDownload;
                        download->Position = offset;
                        return memory;
                    }
                }
            }
        }

        public unsafe static TDDownloadMemory FromBinaryReader(BinaryReader Reader, Int32 Size)
        {
            Int32 chunk;
            Int32 offset;
            Int32 remaining;
            Int32 read;
            byte[] buffer;
            IntPtr destination;
            if (null == Reader || Size < 1)
            {
                return null;
            }
            else
            {
                TDDownloadMemory memory = new TDDownloadMemory(Size);
                if (null == memory)
                {
                    return null;
                }
                else
                {
                    DOWNLOADMEMORY* download = memory.pDownload;
                    if (null == download)
                    {
                        return null;
                    }
                    else
                    {
                        // This is the same chunked copy as in FromStream, reading through
                        // BinaryReader.Read.
                        chunk = 10000;
                        offset = 0;
                        buffer = new Byte[10000];
                        byte* target = download->pData;
                        try
                        {
                            while (offset < Size)
                            {
                                remaining = Size - offset;
                                if (chunk > remaining)
                                {
                                    chunk = remaining;
                                }
                                read = Reader.Read(buffer, 0, chunk);
                                if (read <= 0)
                                {
                                    break;
                                }
                                destination = new IntPtr(target + offset);
                                Marshal.Copy(buffer, 0, destination, read);
                                offset = read + offset;
                            }
                        }
                        catch (Exception)
                        {
                            memory.Release();
                            return null;
                        }
                        // As in FromStream, the position is the count of bytes read.
                        download = memory.pDownload;
                        download->Position = offset;
                        return memory;
                    }
                }
            }
        }

        public unsafe static TDDownloadMemory FromByteArray(byte[] ByteArray)
        {
            DOWNLOADMEMORY* download;
            IntPtr destination;
            if (null == ByteArray || ByteArray.LongLength < 1)
            {
                return null;
            }
            else
            {
                // The whole array is copied in one call, since the source is already in memory.
                TDDownloadMemory memory = new TDDownloadMemory(ByteArray.Length);
                if (null == memory || null == memory.pDownload)
                {
                    return null;
                }
                else
                {
                    try
                    {
                        destination = new IntPtr(memory.pDownload->pData);
                        Marshal.Copy(ByteArray, 0, destination, ByteArray.Length);
                    }
                    catch (Exception)
                    {
                        memory.Release();
                        return null;
                    }
                    // Setting Position to Size marks the block complete at once, so ToArray
                    // returns a copy equal to the array.
                    download = memory.pDownload;
                    download->Position = download->Size;
                    return memory;
                }
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // disposing is true when the call comes from Dispose(); both branches free the buffer
            // and header the same way.
            if (disposing)
            {
                ReleaseOnDispose();

            }
            else
            {
                ReleaseOnFinalize();
            }
            return;
        }

        public void Dispose()
        {
            // Once the native memory is freed, GC.SuppressFinalize marks the object as needing no
            // finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
            return;
        }

    }
}
