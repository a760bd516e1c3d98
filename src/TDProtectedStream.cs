/*
 * Records where a protected range of a file lies, together with two caller-supplied memory blocks,
 * as a TDProtectedStream that implements ITDVideoStream. The constructor is private, so Install is
 * the only way to create one. Install returns null when the path is null or empty, the size is
 * zero, or the first block is null or has zero size. HasInstalled reports whether that first block
 * was recorded.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices; 

namespace ZendeLor
{
    /// <summary>
    /// 類別 <seealso cref="TDProtectedStream"/> Protect a partition of stream from copy to other.
    /// </summary>
    public class TDProtectedStream : ITDVideoStream
    {
        private string MyFilePath;
        private System.UInt64 MyFilePartSize;
        /// <summary>
        /// Addresses are stored as given; the class never copies or frees these blocks, so the
        /// caller must keep them alive.
        /// </summary>
        private unsafe System.Byte* pValueMemory;
        /// <summary>
        /// May be null; Install does not check it.
        /// </summary>
        private unsafe System.Byte* pValuePageMemory;
        private System.UInt32 MyValueMemorySize;

        private System.UInt64 MyOffset;
        private System.UInt64 MyMemorySize;
        
        /// <summary>
        /// 取得是否已曾安裝過保護標記。
        /// </summary>
        public unsafe virtual System.Boolean HasInstalled 
        {
            [return: MarshalAsAttribute(UnmanagedType.U1)] 
            get
            {
                return (pValueMemory != null);
            }
            // Assignments are ignored; the value always comes from whether pValueMemory is
            // non-null.
            [param: MarshalAsAttribute(UnmanagedType.U1)] 
            set
            {
            }
        }

        private TDProtectedStream()
        {
        }

        /// <summary>
        /// 安裝這個檔案的保護標記到記憶體中。
        /// </summary>
        /// <param name="FilePath">檔案的路徑。</param>
        /// <param name="FilePartSize">檔案分割區塊的大小。</param>
        /// <param name="ValueMemory">指向型別為 <code>SystemDevelopKit.Media.TD_FILE_FORMAT_MARK1</code> 結構的記憶體位址。</param>
        /// <param name="ValueMemorySize">指向型別為 <code>SystemDevelopKit.Media.TD_FILE_FORMAT_MARK1</code> 結構的記憶體大小。</param>
        /// <param name="ValuePageMemory">指向型別為 <code>SystemDevelopKit.Media.TD_FILE_FORMAT_MARK2</code> 結構的記憶體位址。</param>
        /// <param name="Offset">要保護的起始位址，它必須大於等於 3 並且要是檔案分割區塊大小 FilePartSize 區塊的整數倍。</param>
        /// <param name="MemorySize">要保護的長度，可以不是檔案分割區塊大小 FilePartSize 區塊的整數倍。</param>
        public unsafe static TDProtectedStream Install(string FilePath, UInt64 FilePartSize, IntPtr ValueMemory, UInt32 ValueMemorySize, IntPtr ValuePageMemory, UInt64 Offset, UInt64 MemorySize)
        {
            // Only the path, MemorySize and the first block are validated, and that happens before
            // any field is set. FilePartSize, ValuePageMemory and Offset pass through unchecked,
            // so the caller must meet the documented rules for them.
            if (FilePath != null && FilePath != string.Empty && MemorySize != 0)
            {
                if (ValueMemory.ToPointer() != null && ValueMemorySize != 0)
                {
                    TDProtectedStream ProtectedStream = new TDProtectedStream();
                    ProtectedStream.pValueMemory = (System.Byte*)ValueMemory.ToPointer();
                    ProtectedStream.MyValueMemorySize = ValueMemorySize;
                    ProtectedStream.pValuePageMemory = (System.Byte*)ValuePageMemory.ToPointer();
                    ProtectedStream.MyOffset = Offset;
                    ProtectedStream.MyMemorySize = MemorySize;
                    ProtectedStream.MyFilePath = FilePath;
                    ProtectedStream.MyFilePartSize = FilePartSize;
                    return ProtectedStream;
                }
                return null;
            }
            return null;
        }
    }
}
