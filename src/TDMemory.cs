/*
 * Wraps blocks of native memory from CRuntime.malloc and reads them as raw pointers, streams and
 * managed arrays; it also detects file header types and converts Windows file times. TDFileMemory,
 * ZendeLorMemory and TDSoundMemory each own one block and free it with CRuntime.free in Release,
 * Dispose or their finalizer. After freeing they null the pointer, so repeated calls do nothing.
 * TDMemoryPointer and TDFileMemoryStream only borrow an address, so they must not be used after
 * the owner has released it. TDFileReader keeps a 2000000-byte header buffer for its whole life,
 * copies the first bytes of an opened file into it, and runs a fixed sequence of signature tests
 * to pick a TDHeaderType. ZendeLorTime shifts 64-bit file times by a fixed tick reference to and
 * from DateTime.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;


namespace ZendeLor
{
    /// <summary>
    /// 取得或寫入檔案在記憶體中的資料指標，這個類別需要由類別 <seealso cref="TDFileReader"/> 或 <seealso cref="TDFileWriter"/> 搭配使用。
    /// </summary>
    public struct TDMemoryPointer
    {
        /// <summary>
        /// The struct never owns its memory. Copies share one address, and freeing stays with the
        /// owning class, such as TDFileMemory or ZendeLorMemory, whose Release leaves every copy
        /// dangling.
        /// </summary>
        internal unsafe System.Byte* pMem;
        /// <summary>
        /// Distance of pMem from the base it was built from; pMem already includes it, so reads
        /// start at pMem itself, not at pMem plus this value.
        /// </summary>
        internal System.Int64 MyOffset;
        /// <summary>
        /// Number of bytes the pointer may read or write, counted from pMem.
        /// </summary>
        internal System.Int64 MyByteSize;

        /// <summary>
        /// 取得是否已取得資料指標，也就是資料是否有效。
        /// </summary>
        /// <value>如果已經取得資料指標，此屬性值為 true；否則此屬性值為 false。</value>
        /// <remarks>如果此屬性值是 false，則您應該不能對其他屬性取值，或執行其他操作！</remarks>
        public unsafe System.Boolean HasMemory
        {
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            get
            {
                return (pMem != null);
            }
        }

        /// <summary>
        /// 取得資料記憶體指標。
        /// </summary>
        /// <value>此屬性型別為 <seealso cref="System.IntPtr"/>。</value>
        /// <remarks>在實際連續讀取或寫入檔案資料之前，您仍然必須先呼叫 <seealso cref="TDFileReader.SetRange"/> 執行設定範圍的工作，否則這個指標可能無效！</remarks>
        public unsafe System.IntPtr Memory
        {
            get
            {
                // An empty pointer yields a zero IntPtr here, so test HasMemory before using the
                // result.
                return new System.IntPtr(pMem);
            }
        }

        /// <summary>
        /// 取得記憶體指標相對於檔案開頭的偏移量。
        /// </summary>
        public System.Int64 Offset
        {
            get
            {
                return MyOffset;
            }
        }

        /// <summary>
        /// 取得資料可用的長度。
        /// </summary>
        public System.Int64 ByteSize
        {
            get
            {
                return MyByteSize;
            }
        }

        /// <summary>
        /// 初始化這個結構的實例。
        /// </summary>
        /// <param name="Memory">設定資料記憶體指標。</param>
        /// <param name="Offset">設定記憶體指標相對於檔案開頭的偏移量。</param>
        /// <param name="ByteSize">設定可用的記憶體資料長度。</param>
        public unsafe TDMemoryPointer(System.IntPtr Memory, System.Int64 Offset, System.Int64 ByteSize) : this()
        {
            // Invalid input (a negative Offset, a ByteSize of zero or less, or a null Memory)
            // leaves every field at its default: an empty pointer whose HasMemory is false. On
            // success pMem is advanced by Offset. With Memory at address A, Offset 16 and ByteSize
            // 100, pMem is A + 16 and the pointer covers A + 16 through A + 115.
            if (Offset >= 0 && ByteSize > 0)
            {
                System.Byte* p = (System.Byte*)Memory.ToPointer();
                if (p != null)
                {
                    pMem = Offset + p;
                    MyOffset = Offset;
                    MyByteSize = ByteSize;
                }
            }
        }

        /// <summary>
        /// 初始化這個結構的實例。
        /// </summary>
        /// <param name="Memory">設定資料記憶體指標。</param>
        /// <param name="ByteSize">設定可用的記憶體資料長度。</param>
        public unsafe TDMemoryPointer(System.IntPtr Memory, System.Int64 ByteSize) : this()
        {
            // Acts like the three-argument form with an offset of zero. A null Memory or a
            // ByteSize of zero or less gives a pointer with ByteSize 0 and HasMemory false.
            if (ByteSize > 0)
            {
                System.Byte* p = (System.Byte*)Memory.ToPointer();
                pMem = p;
                if (p != null)
                {
                    MyByteSize = ByteSize;
                }
            }
        }

        internal unsafe TDMemoryPointer(System.Byte* pMem, System.Int64 ByteSize)
        {
            // Unlike the public constructors, nothing is checked here. A null pMem is stored
            // together with the given ByteSize, so the caller decides whether the result is valid.
            this.pMem = pMem;
            MyOffset = 0;
            MyByteSize = ByteSize;
        }

        /// <summary>
        /// 在現有的範圍中指定一個區段，設定相對於現有記憶體指標的偏移量，並且返回一個新的 <seealso cref="TDMemoryPointer"/> 結構實例。
        /// </summary>
        /// <param name="Offset">指定相對於記憶體指標的偏移量。</param>
        /// <param name="ByteSize">指定可用的長度，也就是區段的大小。</param>
        /// <returns> 如果成功則返回一個新的偏移位置，否則返回一個空的指標，也就是返回一個無效的 <seealso cref="TDMemoryPointer"/> 結構實例。</returns>
        public unsafe TDMemoryPointer GetSubPointer(System.Int64 Offset, System.Int64 ByteSize)
        {
            // Offset is measured from this pointer's pMem, not from the original base. If this
            // pointer was made at base A with Offset 16, GetSubPointer(8, 4) gives pMem A + 24
            // with Offset 8, not 24. The section is not compared with this pointer's ByteSize, so
            // the caller must keep Offset + ByteSize inside it. Bad arguments or an empty source
            // give an empty pointer.
            TDMemoryPointer SubPointer = new TDMemoryPointer();
            if (Offset >= 0 && ByteSize > 0)
            {
                System.Byte* p = pMem;
                if (p != null)
                {
                    SubPointer.pMem = Offset + p;
                    SubPointer.MyOffset = Offset;
                    SubPointer.MyByteSize = ByteSize;
                }
            }
            return SubPointer;
        }

        /// <summary>
        /// 在現有的範圍中指定一個區段，設定相對於現有記憶體指標的偏移量，並且返回一個新的 <seealso cref="TDMemoryPointer"/> 結構實例。
        /// </summary>
        /// <param name="Offset">指定相對於記憶體指標的偏移量。</param>
        /// <param name="ByteSize">指定可用的長度，也就是區段的大小。</param>
        /// <returns>如果成功則返回一個新的偏移位置，否則返回一個空的指標，也就是返回一個無效的 <seealso cref="TDMemoryPointer"/> 結構實例。</returns>
        public unsafe TDMemoryPointer GetSubPointer(System.Int32 Offset, System.Int32 ByteSize)
        {
            TDMemoryPointer SubPointer = new TDMemoryPointer();
            // Widening to Int64 first makes this overload behave exactly like the Int64 one.
            System.Int64 i64Offset = Offset;
            System.Int64 i64ByteSize = ByteSize;
            if (i64Offset >= 0 && i64ByteSize > 0)
            {
                System.Byte* p = pMem;
                if (p != null)
                {
                    SubPointer.pMem = i64Offset + p;
                    SubPointer.MyOffset = i64Offset;
                    SubPointer.MyByteSize = i64ByteSize;
                }
            }
            return SubPointer;
        }

        /// <summary>
        /// 這個方法已經過時，僅存留做為相容性使用，現在與另一個名稱類似的方法 <seealso cref="SetEmpty"/>，行為與 <seealso cref="SetEmpty"/> 相同。
        /// </summary>
        [ObsoleteAttribute("This function has been discontinued and is no longer usable; use method SetEmpty() instead.",false)]
        public unsafe void SetEmtpy()
        {
            pMem = (System.Byte*)System.IntPtr.Zero.ToPointer();
            MyByteSize = 0;
            MyOffset = 0;
        }

        /// <summary>
        /// 清空或刪除這個結構實例，也就是清空內含的資料。
        /// </summary>
        public unsafe void SetEmpty()
        {
            // Only forgets the address and never frees memory; freeing stays with the owning
            // object.
            pMem = (System.Byte*)System.IntPtr.Zero.ToPointer();
            MyByteSize = 0;
            MyOffset = 0;
        }

        /// <summary>
        /// 把這個結構實例轉換為 <seealso cref="System.IO.MemoryStream"/> 類別的實例，表示這個結構實例可以做為記憶體的串流物件。
        /// </summary>
        /// <returns>如果成功則返回一個新的 <seealso cref="System.IO.MemoryStream"/> 類別的實例，否則返回 null，如果這個結構實例未初始化，或 <seealso cref="HasMemory"/> 屬性值為 false，都會返回 null。</returns>
        public unsafe System.IO.MemoryStream GetStream()
        {
            // The bytes are copied into a new managed array, so the returned MemoryStream stays
            // readable after the owner frees the native block. MyByteSize is cast to Int32 for
            // both the array length and the copy count.
            System.Byte* p = pMem;
            if (p == null)
            {
                return null;
            }
            Byte[] b = new Byte[(Int32)(MyByteSize)];
            Marshal.Copy(new System.IntPtr(p), b, 0, (Int32)MyByteSize);
            return new System.IO.MemoryStream(b);
        }

        /// <summary>
        /// 判斷兩個 <seealso cref="TDMemoryPointer"/> 結構實例是否參考到相同的指標。
        /// </summary>
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static unsafe System.Boolean operator == (TDMemoryPointer a, TDMemoryPointer b)
        {
            // Only the addresses are compared; size and offset are ignored. Two pointers at the
            // same address with different lengths are therefore equal, and so are any two empty
            // pointers.
            return (a.pMem == b.pMem);
        }

        /// <summary>
        /// 判斷兩個 <seealso cref="TDMemoryPointer"/> 結構實例是否參考到相同的指標。
        /// </summary>
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static unsafe System.Boolean operator != (TDMemoryPointer a, TDMemoryPointer b)
        {
            // Exact negation of ==, again comparing addresses only.
            return (a.pMem != b.pMem);
        }
    }


    /// <summary>
    /// 類別 <seealso cref="ZendeLorMemory"/> 是 VisualC 資料記憶體的包裝類別。
    /// </summary>
    /// <remarks>這個類別大致上僅由其他 VisualC 函數建立類別實例，不能由您直接呼叫初始化。</remarks>
    public class ZendeLorMemory : System.IDisposable
    {
        /// <summary>
        /// This instance owns pMem and frees it with CRuntime.free. It is created only internally,
        /// through the internal constructor.
        /// </summary>
        internal unsafe System.Byte* pMem;
        /// <summary>
        /// Length of the owned block. It is set only when the allocation succeeds and reset to zero
        /// when the block is freed.
        /// </summary>
        internal System.Int64 MyByteSize;
        
        /// <summary>
        /// 取得或設定是否具有記憶體，也就是是否有指向某些記憶體位址。
        /// </summary>
        public unsafe System.Boolean HasMemory
        {
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            get
            {
                return (pMem != null);
            }
        }

        /// <summary>
        /// 取得資料記憶體位址。
        /// </summary>
        /// <value>此屬性值表示記憶體的位址。</value>
        public unsafe System.IntPtr Memory
        {
            get
            {
                return new System.IntPtr(pMem);
            }
        }

        /// <summary>
        /// 取得用來存取記憶體的類別，此屬性值型別為 <seealso cref="TDMemoryPointer"/> 結構。
        /// </summary>
        public unsafe TDMemoryPointer MemoryPointer
        {
            get
            {
                TDMemoryPointer MemPoint = new TDMemoryPointer();
                // Offset is zero and the length is the block's full size, so GetSubPointer offsets
                // on the result count from the start of the block.
                MemPoint.pMem = pMem;
                MemPoint.MyOffset = 0;
                MemPoint.MyByteSize = MyByteSize;
                return MemPoint;
            }
        }

        /// <summary>
        /// 取得記憶體的長度。
        /// </summary>
        public System.Int64 ByteSize
        {
            get
            {
                return MyByteSize;
            }
        }

        internal ZendeLorMemory()
        {

        }

        /// <summary>
        /// Allocates ByteSize bytes, zero-filled when ZeroMemory is true. A failed allocation
        /// leaves the instance empty.
        /// </summary>
        internal unsafe ZendeLorMemory(System.Int64 ByteSize, System.Boolean ZeroMemory)
        {
            // ByteSize is narrowed to UInt32 for malloc, so the request must fit in 32 bits. The
            // zero fill writes every byte one at a time before the fields are set. If malloc
            // returns null, the instance stays empty.
            System.Byte* p = (System.Byte*)CRuntime.malloc((System.UInt32)ByteSize);
            if (p != null)
            {
                if (ZeroMemory)
                {
                    for (System.Int64 i = 0; i < ByteSize; i++) p[i] = 0;
                }
                pMem = p;
                MyByteSize = ByteSize;
            }
        }

        /// <summary>
        /// 釋放資料記憶體，這個方法不會執行範圍安全檢查，建議弄清楚每一個記憶體的用途之後，盡量用這個方法來取代屬性或範圍安全性的方法。
        /// </summary>
        unsafe ~ZendeLorMemory()
        {
            // The free runs only when pMem is non-null, and pMem is nulled afterwards, so running
            // this after Release or Dispose frees nothing a second time.
            System.Byte* p = pMem;
            if (p != null)
            {
                CRuntime.free(p);
                pMem = (System.Byte*)System.IntPtr.Zero.ToPointer();
                MyByteSize = 0;
            }
        }

        /// <summary>
        /// 刪除並清空記憶體，建議不要使用釋構式，這個方法不會執行範圍安全檢查，建議弄清楚每一個記憶體的用途之後，盡量用這個方法來取代屬性或範圍安全性的方法。
        /// </summary>
        public unsafe void Release()
        {
            // Same free-and-clear steps as the finalizer; a second call does nothing because pMem
            // is already null.
            System.Byte* p = pMem;
            if (p != null)
            {
                CRuntime.free(p);
                pMem = (System.Byte*)System.IntPtr.Zero.ToPointer();
                MyByteSize = 0;
            }
        }

        private unsafe void OnDispose()
        {
            System.Byte* p = pMem;
            if (p != null)
            {
                CRuntime.free(p);
                pMem = (System.Byte*)System.IntPtr.Zero.ToPointer();
                MyByteSize = 0;
            }
        }

        /// <summary>
        /// Reached through Dispose(false); it performs the same free-and-clear as Release.
        /// </summary>
        private unsafe void OnFinalize()
        {
            System.Byte* p = pMem;
            if (p != null)
            {
                CRuntime.free(p);
                pMem = (System.Byte*)System.IntPtr.Zero.ToPointer();
                MyByteSize = 0;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAsAttribute(UnmanagedType.U1)] System.Boolean disposing)
        {
            // Both branches end in the same free of pMem, so the disposing flag does not change
            // what is released.
            if (disposing)
            {
                System.Byte* p = pMem;
                if (p != null)
                {
                    CRuntime.free(p);
                    pMem = (System.Byte*)System.IntPtr.Zero.ToPointer();
                    MyByteSize = 0;
                }
            }
            else
            {
                OnFinalize();
            }
        }

        /// <summary>
        /// 呼叫這個方法以釋放記憶體資源。
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization after the free keeps the finalizer from running later,
            // though it would find pMem null anyway.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }


    /// <summary>
    /// Windows' 64-bit file time: the low 32 bits, then the high 32 bits.
    /// </summary>
    internal struct _FILETIME
    {
        internal System.UInt32 dwLowDateTime;
        internal System.UInt32 dwHighDateTime;
    }

    /// <summary>
    /// The kinds of file header that <seealso cref="TDFileReader"/> tells apart.
    /// </summary>
    public enum TDHeaderType
    {
        /// <summary>
        /// Nothing is the zero value and the only one HasHeader treats as no header;
        /// TDFileReader.Release resets the type to it.
        /// </summary>
        Nothing = 0,
        RiffWave,
        ID3,
        Exe,
        RiffAcon,
        Icon,
        HelpWriter,
        TextWriter,
        PicturePaintImage,
        PicturePaintProject,
        PicturePaintCollection,
        PicturePaintAnimation,
    }

    /// <summary>
    /// 類別 <seealso cref="ZendeLorTime"/> 是時間值的轉換類別，由最下層動態連結程式庫所傳回的時間值為是 Windows 的 64-Bit 時間結構，因此需要使用這個類別進行轉換。
    /// </summary>
    public class ZendeLorTime
    {
        /// <summary>
        /// Tick offset added to a file time to get DateTime ticks, and subtracted on the way back;
        /// every conversion in this class uses it.
        /// </summary>
        private static System.UInt64 MyFileTimeRef = 504911232000000000;
        /// <summary>
        /// Largest tick count a DateTime accepts; conversions whose sum goes above it are clamped
        /// to DateTime.MaxValue.
        /// </summary>
        private static System.UInt64 MyDateTimeMax = (System.UInt64)DateTime.MaxValue.Ticks;
        /// <summary>
        /// Exposed through FileDateTimeMin only; none of the conversions in this class consult it.
        /// </summary>
        private static DateTime MyFileDateTimeMin = new System.DateTime(0x1B6D3B126E9FFEA);

        /// <summary>
        /// Windows 64-Bit 時間值與 Visual Studio 時間值之間的參考比較值。
        /// </summary>
        public static System.UInt64 FileToDateTimeReference
        {
            get
            {
                return MyFileTimeRef;
            }
        }

        /// <summary>
        /// Windows 64-Bit 時間值對應到 Vidual Studio 時間值最大的時間值 (DateTime.MaxValue.Ticks)。
        /// </summary>
        public static System.UInt64 DateTimeMax
        {
            get
            {
                return MyDateTimeMax;
            }
        }

        /// <summary>
        /// Windows 64-Bit 時間值對應到 Vidual Studio 時間值最小的時間值 (new System.DateTime(0x1B6D3B126E9FFEA))。
        /// </summary>
        public static DateTime FileDateTimeMin
        {
            get
            {
                return MyFileDateTimeMin;
            }
        }

        /// <summary>
        /// 取得系統連續時間值，它是系統時鐘在某些時刻的滴答值。
        /// </summary>
        public static System.Int64 MilliTicks
        {
            get
            {
                // The value is a millisecond count from CRuntime.GetTickCount64, cast to Int64. It
                // only measures elapsed time and has no calendar meaning.
                return (System.Int64)CRuntime.GetTickCount64();
            }
        }

        /// <summary>
        /// 把一個 Windows (64-Bit) 時間值轉換為 Visual Studio (C#, .Net) 的時間值。
        /// </summary>
        /// <param name="HighDateTime">Windows 64-Bit 時間的高 32 個位元。</param>
        /// <param name="LowDateTime">Windows 64-Bit 時間的低 32 個位元。</param>
        /// <returns>如果成功則返回一個與 Windows 64-Bit 時間值參考相同 System.DateTime 時間值，否則返回錯誤的時間值。</returns>
        public static DateTime FileToDateTime(System.UInt64 HighDateTime, UInt32 LowDateTime)
        {
            // The high word is multiplied by 4294967296 (2 to the 32nd) to rebuild the 64-bit file
            // time, and the reference is then added. With HighDateTime 0 and LowDateTime 10 the
            // result is the reference plus 10 ticks. HighDateTime is a UInt64, so bits above 32
            // also enter the sum. A total past DateTime.MaxValue.Ticks gives DateTime.MaxValue.
            System.UInt64 ulDateTime = MyFileTimeRef + (HighDateTime * 4294967296ul + LowDateTime);
            if (ulDateTime > MyDateTimeMax)
            {
                return DateTime.MaxValue;
            }
            return new DateTime((Int64)ulDateTime);
        }

        /// <summary>
        /// 把一個 Visual Studio (C#, .Net) 的時間值轉換為 Windows (64-Bit) 時間值。
        /// </summary>
        /// <param name="DateTime">要轉換的 System.DateTime 時間值。</param>
        /// <returns>如果成功則返回一個與參考 System.DateTime 時間值相同的 Windows 64-Bit 時間值，否則返回錯誤的時間值。</returns>
        public static System.UInt64 DateToFileTime(DateTime DateTime)
        {
            // Dates earlier than the reference give 0 instead of a negative file time. Otherwise
            // the reference is subtracted, so a DateTime whose ticks equal the reference plus 5
            // gives 5.
            System.UInt64 ulDateTime = (System.UInt64)DateTime.Ticks;
            if (ulDateTime < MyFileTimeRef)
            {
                return 0;
            }
            return ulDateTime - MyFileTimeRef;
        }

        internal static unsafe DateTime FileToDateTimeInternal(_FILETIME * pFileTime)
        {
            // The struct is read as two UInt32 words: index 0 is the low half and index 1 the high
            // half, matching the field order of _FILETIME. The rest follows FileToDateTime,
            // including the clamp to DateTime.MaxValue.
            System.UInt64 ulDateTime = MyFileTimeRef + (((UInt32*)pFileTime)[1] * 4294967296ul) + ((UInt32*)pFileTime)[0];
            if (ulDateTime > MyDateTimeMax)
            {
                return DateTime.MaxValue;
            }
            return new DateTime((Int64)ulDateTime);
        }
    }

    /// <summary>
    /// 類別 <seealso cref="TDFileMemory"/> 是檔案整個載入記憶體之後的資料區塊的類別。
    /// </summary>
    /// <remarks>使用這個類別處理檔案，可以避免檔案存取的耗時耗能。</remarks>
    public partial class TDFileMemory : System.IDisposable
    {
        /// <summary>
        /// The block this object owns. Release frees MyMemory.pMem with CRuntime.free and zeroes
        /// its pointer, size and offset together.
        /// </summary>
        private TDMemoryPointer MyMemory;

        /// <summary>
        /// 取得是否已取得資料指標，也就是資料是否有效。
        /// </summary>
        /// <value>如果已經取得資料指標，此屬性值為 true，否則此屬性值是 false。</value>
        public unsafe System.Boolean HasMemory
        {
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            get
            {
                return (MyMemory.pMem != null);
            }
        }

        /// <summary>
        /// 取得或設定資料記憶體長度。
        /// </summary>
        public System.Int64 ByteSize
        {
            get
            {
                return MyMemory.MyByteSize;
            }
        }

        /// <summary>
        /// 取得或設定記憶體指標，這個記憶體指標與屬性 <seealso cref="InternalMemory"/> 相同，但是型別是個實用的類別。
        /// </summary>
        public TDMemoryPointer Memory
        {
            get
            {
                return MyMemory;
            }
        }

        /// <summary>
        /// 取得或設定記憶體指標，型別是 <seealso cref="System.IntPtr"/> 原生的指標型別。
        /// </summary>
        public System.IntPtr InternalMemory
        {
            get
            {
                return MyMemory.Memory;
            }
        }

        /// <summary>
        /// 初始化這個類別的實例。
        /// </summary>
        /// <param name="ByteSize">指定記憶體要求要動態配置的緩衝區大小。</param>
        public unsafe TDFileMemory(System.Int64 ByteSize)
        {
            // Sizes below 1 leave the object empty. The internal TDMemoryPointer constructor
            // stores ByteSize even when malloc returns null, so judge success by HasMemory rather
            // than ByteSize. The size is narrowed to UInt32 for malloc.
            if (ByteSize >= 1)
            {
                MyMemory = new TDMemoryPointer
                    ((System.Byte*)CRuntime.malloc((System.UInt32)ByteSize), ByteSize);
            }
        }

        /// <summary>
        /// 初始化這個類別的實例，並且讀取檔案資料。
        /// </summary>
        /// <param name="FilePath">指定檔案的路徑。</param>
        public TDFileMemory(System.String FilePath)
        {
            OpenSource(FilePath);
        }

        /// <summary>
        /// 初始化這個類別的實例。
        /// </summary>
        public TDFileMemory()
        {
        }

        /// <summary>
        /// 釋放資源，應該盡量避免使用這個釋構式，因為垃圾收集有機會在其他執行緒之後才執行這個釋構式，應該主動呼叫 <seealso cref="Release"/> 方法來釋放資源。
        /// </summary>
        ~TDFileMemory()
        {
            // Frees the block if Release or Dispose has not already done so; the null check in
            // Release turns a second call into a no-op.
            Release();
        }

        private void OnDispose()
        {
            Release();
        }

        /// <summary>
        /// Reached through Dispose(false); it only forwards to Release.
        /// </summary>
        private void OnFinalize()
        {
            Release();
        }

        /// <summary>
        /// 釋放資源。
        /// </summary>
        public unsafe void Release()
        {
            // Resetting the pointer, size and offset together keeps HasMemory, ByteSize and Memory
            // consistent after the free. A TDMemoryPointer obtained earlier through Memory still
            // holds the old address.
            if (MyMemory.pMem != null)
            {
                CRuntime.free(MyMemory.pMem);
                MyMemory.pMem = (System.Byte*)System.IntPtr.Zero.ToPointer();
                MyMemory.MyByteSize = 0;
                MyMemory.MyOffset = 0;
            }
        }

        /// <summary>
        /// 判斷兩個記憶體區塊 ZendeLorMemory 是否相等。
        /// </summary>
        /// <param name="Memory">指定要比較的另一個記憶體區塊 <seealso cref="TDFileMemory"/>。</param>
        /// <returns>如果兩個記憶體區塊的內容完全相等則返回 true；否則返回 false。</returns>
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public unsafe System.Boolean IsEquals(TDFileMemory Memory)
        {
            // An empty block compares unequal to everything, even to another empty block, and a
            // null or empty argument also gives false. Lengths must match before any byte is read.
            // The length is narrowed to UInt32, and ulSize counts the bytes still to check; true
            // is returned when the last one passes.
            System.Byte* p1 = MyMemory.pMem;
            if (p1 == null)
            {
                return false;
            }
            if (Memory != null)
            {
                System.Byte* p2 = Memory.MyMemory.pMem;
                if (p2 != null)
                {
                    System.Int64 i64Size = MyMemory.MyByteSize;
                    if (Memory.MyMemory.MyByteSize != i64Size)
                    {
                        return false;
                    }
                    System.UInt32 ulSize = (System.UInt32)i64Size;
                    if (ulSize != 0)
                    {
                        // A pair passes only when b1 >= b2 and b1 <= b2, that is, when the two
                        // bytes are equal. For {1, 2} against {1, 3}, the first pair (1 and 1)
                        // passes and ulSize drops from 2 to 1. The next pair is 2 and 3, and 2 >=
                        // 3 fails, so false is returned.
                        System.Byte* p3 = p2;
                        System.Byte b1 = *p1;
                        System.Byte b2 = *p3;
                        if (b1 >= b2)
                        {
                            // i64Distance is the distance between the two blocks. Adding it to p3, the
                            // cursor in the other block, reads the byte at the same position in
                            // this block.
                            System.Int64 i64Distance = p1 - p2;
                            while (b1 <= b2)
                            {
                                if (ulSize == 1)
                                {
                                    return true;
                                }
                                ulSize -= 1;
                                p3 += 1;
                                b1 = *(i64Distance + p3);
                                b2 = *p3;
                                if ((UInt32)b1 >= (UInt32)b2)
                                {
                                    continue;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 把記憶體內容轉換為系統支援的 Byte 陣列型式，系統支援的型式僅包含長度小於 0x7000_0000 的記憶體區塊。
        /// </summary>
        /// <remarks>建議您盡量避免使用這個方法。</remarks>
        public unsafe System.Byte[] ToByteArray()
        {
            // Returns null for an empty object, but an empty array when the length does not fit a
            // positive Int32. A length of 0x1_0000_0000 casts to 0, fails the test and gives a
            // zero-length array. A length of 1000 passes, and all 1000 bytes are copied.
            System.Byte* p = MyMemory.pMem;
            if (p == null)
            {
                return null;
            }
            System.Byte[] Array;
            System.Int64 i64ByteSize = MyMemory.MyByteSize;
            System.Int32 i32ByteSize = (System.Int32)i64ByteSize;
            if (i32ByteSize > 0 && i32ByteSize == i64ByteSize)
            {
                Array = new System.Byte[i32ByteSize];
                Marshal.Copy(MyMemory.Memory, Array, 0, i32ByteSize);
                return Array;
            }
            return new System.Byte[0];
        }

        /// <summary>
        /// 從 Stream 串流物件載入內容以初始化這個類別的實例。
        /// </summary>
        /// <param name="Stream">要讀度的串流物件，如果型別是 <seealso cref="System.IO.FileStream"/> 的串流物件，請改用 <seealso cref="TDFileReader"/> 類別操作檔案。</param>
        /// <param name="Size">要讀度的資料長度。</param>
        /// <returns>如果初始化成功則返回初始化後的 <seealso cref="TDFileMemory"/> 實例；否則返回空的指標，也就是 null。</returns>
        public static unsafe TDFileMemory FromStream(System.IO.Stream Stream, System.Int32 Size)
        {
            // Size is narrowed to UInt32 for malloc, and data passes through a 10000-byte managed
            // buffer. A Size of 25000 is asked for in chunks of at most 10000, 10000 and 5000, and
            // the loop asks again whenever Read returns fewer. Any exception, including the
            // end-of-stream one thrown below, frees the native block and becomes null. Ownership
            // moves to the new TDFileMemory only after every byte has arrived.
            if (Stream != null && Size >= 1)
            {
                System.Byte* p = (System.Byte*)CRuntime.malloc((System.UInt32)Size);
                if (p == null)
                {
                    return null;
                }
                System.Int32 i32AllocateSize = 10000;
                System.Int32 i32Offset = 0;
                System.Byte[] Buffer = new Byte[10000];
                try
                {
                    while (i32Offset < Size)
                    {
                        System.Int32 i32Available = Size - i32Offset;
                        // Only the last chunk is shortened. Once reduced, i32AllocateSize stays at
                        // that value.
                        if (i32AllocateSize > i32Available)
                        {
                            i32AllocateSize = i32Available;
                        }
                        // The offset advances by the count Read returns; a stream that ends
                        // before Size bytes fails the load.
                        System.Int32 i32Read = Stream.Read(Buffer, 0, i32AllocateSize);
                        if (i32Read <= 0) throw new System.IO.EndOfStreamException();
                        Marshal.Copy(Buffer, 0, new System.IntPtr(p + i32Offset), i32Read);
                        i32Offset = i32Read + i32Offset;
                    }
                }
                catch (Exception)
                {
                    CRuntime.free(p);
                    return null;
                }
                TDFileMemory Memory = new TDFileMemory();
                Memory.MyMemory = new TDMemoryPointer(p, Size);
                return Memory;
            }
            return null;
        }

        /// <summary>
        /// 從 <seealso cref="System.IO.BinaryReader"/> 載入內容以初始化這個類別的實例。
        /// </summary>
        /// <param name="Reader">要初始化的串流讀取器。</param>
        /// <param name="Size">要讀度的資料長度。</param>
        /// <returns>如果初始化成功則返回初始化後的 <seealso cref="TDFileMemory"/> 實例；否則返回空的指標，也就是 null。</returns>
        public static unsafe TDFileMemory FromBinaryReader(System.IO.BinaryReader Reader, System.Int32 Size)
        {
            // Same chunked copy and failure handling as FromStream, with the 10000-byte buffer
            // filled by BinaryReader.Read; any failure frees the block and returns null.
            if (Reader != null && Size >= 1)
            {
                System.Byte* p = (System.Byte*)CRuntime.malloc((System.UInt32)Size);
                if (p == null)
                {
                    return null;
                }
                System.Int32 i32AllocateSize = 10000;
                System.Int32 i32Offset = 0;
                System.Byte[] Buffer = new Byte[10000];
                try
                {
                    while (i32Offset < Size)
                    {
                        System.Int32 i32Available = Size - i32Offset;
                        if (i32AllocateSize > i32Available)
                        {
                            i32AllocateSize = i32Available;
                        }
                        System.Int32 i32Read = Reader.Read(Buffer, 0, i32AllocateSize);
                        if (i32Read <= 0) throw new System.IO.EndOfStreamException();
                        Marshal.Copy(Buffer, 0, new System.IntPtr(p + i32Offset), i32Read);
                        i32Offset = i32Read + i32Offset;
                    }
                }
                catch (Exception)
                {
                    CRuntime.free(p);
                    return null;
                }
                TDFileMemory Memory = new TDFileMemory();
                Memory.MyMemory = new TDMemoryPointer(p, Size);
                return Memory;
            }
            return null;
        }

        /// <summary>
        /// 從 Byte 陣列中載入內容以初始化這個類別的實例。
        /// </summary>
        /// <param name="ByteArray">Byte 陣列。</param>
        /// <returns>如果初始化成功則返回初始化後的 <seealso cref="TDFileMemory"/> 實例；否則返回空的指標，也就是 null。</returns>
        /// <remarks>考慮到檔案大小的限制，陣列的長度最好不要超過 0x5000_0000 (1.25 GB)。</remarks>
        public static unsafe TDFileMemory FromByteArray(System.Byte[] ByteArray)
        {
            if (ByteArray != null)
            {
                // LongLength only decides whether the array is empty; the allocation, the copy and
                // the recorded size all use Length. The returned object owns the native copy and
                // keeps no reference to the caller's array.
                System.Int64 ByteSize = ByteArray.LongLength;
                if (ByteSize >= 1)
                {
                    System.Byte* p = (System.Byte*)
                        CRuntime.malloc((System.UInt32)ByteArray.Length);
                    if (p == null)
                    {
                        return null;
                    }
                    try
                    {
                        Marshal.Copy(ByteArray, 0, new System.IntPtr(p), ByteArray.Length);
                    }
                    catch (Exception)
                    {
                        CRuntime.free(p);
                        return null;
                    }
                    TDFileMemory Memory = new TDFileMemory();
                    Memory.MyMemory = new TDMemoryPointer(p, ByteArray.Length);
                    return Memory;
                }
            }
            return null;
        }

        /// <summary>
        /// 釋放系統資源。
        /// </summary>
        /// <param name="disposing">如果 disposing 等於 true 則釋放所有資源 (受控和非受控)；否則只有非受控資源。</param>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAsAttribute(UnmanagedType.U1)] System.Boolean disposing)
        {
            // Both branches reach Release, so the finalizer path frees the same block as an
            // explicit Dispose.
            if (disposing)
            {
                Release();
            }
            else
            {
                OnFinalize();
            }
        }

        /// <summary>
        /// 呼叫這個方法以釋放資源。
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }


    /// <summary>
    /// TDFileMemoryStream 類別是 TDFileMemory 的串流類別，它可以把 TDFileMemory 轉換為一個標準的 Stream。
    /// </summary>
    public class TDFileMemoryStream : System.IO.Stream
    {
        /// <summary>
        /// Borrowed address: the stream never frees it, so the owner must keep the block alive for
        /// as long as the stream is read.
        /// </summary>
        unsafe private System.Byte* pMemory;
        private System.Int64 MyLength;
        /// <summary>
        /// Current read offset. The Position setter keeps it within 0 to MyLength, but Seek stores
        /// its result unclamped.
        /// </summary>
        private System.Int64 MyPosition;

        /// <summary>
        /// 這個類別的實例可以執行讀取資料。
        /// </summary>
        public override System.Boolean CanRead
        {
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 這個類別的實例可以執行查搜索動作。
        /// </summary>
        public override System.Boolean CanSeek
        {
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 這個類別的實例不能執行寫入資料。
        /// </summary>
        public override System.Boolean CanWrite
        {
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 取得資料串流的長度。
        /// </summary>
        public override System.Int64 Length
        {
            get
            {
                return MyLength;
            }
        }

        /// <summary>
        /// 取得或設定目前串流資料讀取的位置。
        /// </summary>
        /// <value>設定這個屬性時，不會進行實際在檔案的搜尋動作，它僅改變內部的狀態，以執行正確的資料或搜尋動作。</value>
        public override System.Int64 Position
        {
            get
            {
                return MyPosition;
            }
            set
            {
                // The position is clamped to the range 0 to Length. For example, setting 500 on
                // a 100-byte stream gives 100, the end, where nothing is left to read.
                if (value < 0) value = 0;
                System.Int64 Size = MyLength;
                if (value > Size) value = Size;
                MyPosition = value;
            }
        }

        /// <summary>
        /// 初始化這個類別的實例。
        /// </summary>
        /// <param name="Memory">指定資料的記憶體位置。</param>
        /// <param name="Length">指定資料的記憶體長度。</param>
        public unsafe TDFileMemoryStream(System.IntPtr Memory, System.Int64 Length)
        {
            bool isInitialized = false;
            try
            {
                // The pointer and length are taken as given, with no null or length check. The
                // finally block disposes the base Stream only if these assignments did not finish.
                pMemory = (System.Byte*)Memory.ToPointer();
                MyLength = Length;
                isInitialized = true;
            }
            finally
            {
                if (!isInitialized)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// 初始化這個類別的實例。
        /// </summary>
        /// <param name="Memory">指定一個 TDMemoryPointer 的實例，其內容表示資料的記憶體指標。</param>
        public unsafe TDFileMemoryStream(TDMemoryPointer Memory)
        {
            bool isInitialized = false;
            try
            {
                // Only the address and length are copied; the pointer's offset is ignored, since
                // pMem already points at the offset position.
                pMemory = Memory.pMem;
                MyLength = Memory.MyByteSize;
                isInitialized = true;
            }
            finally
            {
                if (!isInitialized)
                {
                    base.Dispose(true);
                }
            }
        }
        /// <summary>
        /// 初始化這個類別的實例。
        /// </summary>
        public TDFileMemoryStream()
        { 
        }

        /// <summary>
        /// 把資料讀取到指定的緩衝區中，這個方法會依 offset 與 count 的值，並自動調整指定緩衝區的大小，如果沒有可讀取的資料則什麼事都不做。
        /// </summary>
        /// <param name="buffer">要讀取資料的緩衝區陣列。</param>
        /// <param name="offset">在 buffer 陣列中的起始位置。</param>
        /// <param name="count">要讀取的長度。</param>
        /// <returns>返回實際讀取的資料長度。</returns>
        unsafe public override int Read(byte[] buffer, int offset, int count)
        {
            // A null buffer or a negative offset or count returns 0 without moving Position. The
            // count is clipped first to the space left in buffer, then to the bytes left before
            // MyLength. With Length 100, Position 90, count 50 and a 64-byte buffer at offset 0,
            // count stays 50 after the first clip, becomes 10 after the second, and Position ends
            // at 100. If Seek left Position past Length, the remaining count is negative and 0 is
            // returned.
            if (buffer != null && offset >= 0 && count >= 0)
            {
                long Offset;
                long Size;
                Int32 BufferLength = buffer.Length;
                if (offset + count > BufferLength)
                {
                    count = BufferLength - offset;
                }
                if (count <= 0)
                {
                    return 0;
                }
                Offset = MyPosition;
                Size = MyLength;
                if (count + Offset > Size)
                {
                    count = (Int32)(Size - Offset);
                }
                if (count > 0)
                {
                    Marshal.Copy(new System.IntPtr(pMemory + (Int32)Offset), buffer, offset, count);
                    MyPosition = MyPosition + count;
                    return count;
                }
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// 讀取一個位元組移動目前讀取的位置到下一個位元組，如果已經到了檔案尾端，則返回 -1 (0xFFFFFFFF)，並且不移動位置。
        /// </summary>
        unsafe public override int ReadByte()
        {
            // At or past the end, -1 is returned and Position stays where it is. Otherwise the
            // byte comes back as 0 to 255 and Position advances by one. An instance from the
            // parameterless constructor has length 0, so it always returns -1.
            Int64 CurPosition = MyPosition;
            if (CurPosition >= MyLength)
            {
                return -1;
            }
            System.Byte Value = *(pMemory + CurPosition);
            MyPosition = CurPosition + 1;
            return Value;
        }

        /// <summary>
        /// 把目前位置設在指定的資料位置。
        /// </summary>
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            // An origin outside the three listed values leaves Position unchanged. The result is
            // returned only when it lies from 0 up to Length - 1. A position at Length, past it or
            // negative returns -1, yet MyPosition keeps that value.
            switch (origin)
            {
                case System.IO.SeekOrigin.Begin:
                {
                    MyPosition = offset;
                    break;
                }
                case System.IO.SeekOrigin.Current:
                {
                    MyPosition = MyPosition + offset;
                    break;
                }
                case System.IO.SeekOrigin.End:
                {
                    // With End, the offset is added to the length. For example, an offset of -10
                    // on 100 bytes gives 90.
                    MyPosition = MyLength + offset;
                    break;
                }
            }
            Int64 Position = MyPosition;
            if (Position >= 0 && Position < MyLength)
            {
                return Position;
            }
            return -1;
        }

        /// <summary>
        /// 這個方法什麼都不做。
        /// </summary>
        public override void SetLength(long value)
        {
            // 不用呼叫，什麼都不做
        }

        /// <summary>
        /// 這個方法什麼都不做。
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // 不用呼叫，什麼都不做
        }

        /// <summary>
        /// 這個方法什麼都不做。
        /// </summary>
        public override void Flush()
        {
            // 不用呼叫，什麼都不做
        }
    }


    /// <summary>
    /// 類別 <seealso cref="TDFileReader"/> 是檔案整個載入記憶體之後的資料區塊，可以避免檔案存取的耗時耗能。
    /// </summary>
    /// <remarks>這個類別允許實際的檔案大小可以幾乎超過整個系統可以安排的記憶體大小，然後建立實例時，每次都讀取檔案的一部分。</remarks>
    public class TDFileReader : System.IDisposable
    {
        /// <summary>
        /// Handle from CRuntime.CreateHandle for the open file; Release closes it through
        /// CRuntime.CloseHandle.
        /// </summary>
        private unsafe void* hFile;
        private unsafe System.Byte* pNewMem;
        /// <summary>
        /// After OpenSource this points at pHeader, the start of the copied bytes. Release nulls it
        /// without freeing, since the buffer belongs to pHeader.
        /// </summary>
        internal unsafe System.Byte* pMem;
        /// <summary>
        /// 2000000-byte buffer allocated in the constructor and reused by every OpenSource call.
        /// Only Dispose or the finalizer frees it; Release does not.
        /// </summary>
        internal unsafe System.Byte* pHeader;
        /// <summary>
        /// Length of the whole file, which can exceed the number of bytes held in pHeader.
        /// </summary>
        internal System.Int64 MyByteSize;
        /// <summary>
        /// Number of bytes actually copied into pHeader, at most 2000000.
        /// </summary>
        internal System.Int64 MyReadSize;
        /// <summary>
        /// Result of the last header test; Nothing when no file is open or no test matched.
        /// </summary>
        internal TDHeaderType MyHeaderType;
        
        /// <summary>
        /// 檔案是否含有已經解碼過的標頭資料區塊。
        /// </summary>
        /// <value>如果檔案可以解碼出標頭資料，那麼表示解碼完成之後的標頭資料區塊有效，此屬性值為 true；否則表示不能解碼也不含有有效的標頭資料區塊，此屬性值為 false。</value>
        public System.Boolean HasHeader
        { 
            [return: MarshalAsAttribute(UnmanagedType.U1)] 
            get
            {
                return MyHeaderType != TDHeaderType.Nothing;
            }
        }

        /// <summary>
        /// 檔案解碼之後的標頭型態。
        /// </summary>
        /// <value>這個屬性型別是一個列舉的值。</value>
        public TDHeaderType HeaderType
        {
            get
            {
                return MyHeaderType;
            }
        }

        /// <summary>
        /// 初始化這個類別的實例。
        /// </summary>
        public unsafe TDFileReader()
        {
           // A failed allocation leaves pHeader null, and OpenSource then returns false for every
           // path.
           pHeader = (System.Byte*)CRuntime.malloc(2000000);
        }

        /// <summary>
        /// 釋放資源，應該盡量避免使用這個釋構式，因為垃圾收集有機會在其他執行緒之後才執行這個釋構式，應該主動呼叫 <seealso cref="Release"/> 方法來釋放資源。
        /// </summary>
        unsafe ~TDFileReader()
        {
            // Release runs first so the file handle is closed before the header buffer is freed;
            // the null check on pHeader keeps the buffer from being freed twice.
            Release();
            System.Byte* p = pHeader;
            if (p != null)
            {
                CRuntime.free(p);
                pHeader = (System.Byte*)System.IntPtr.Zero.ToPointer();
            }
        }

        private unsafe void OnDispose()
        {
            Release();
            System.Byte* p = pHeader;
            if (p != null)
            {
                CRuntime.free(p);
                pHeader = (System.Byte*)System.IntPtr.Zero.ToPointer();
            }
        }

        /// <summary>
        /// Reached through Dispose(false); it takes the same steps as the finalizer.
        /// </summary>
        private unsafe void OnFinalize()
        {
            Release();
            System.Byte* p = pHeader;
            if (p != null)
            {
                CRuntime.free(p);
                pHeader = (System.Byte*)System.IntPtr.Zero.ToPointer();
            }
        }

        /// <summary>
        /// Opens the file, reads its first bytes (at most the 2000000-byte header buffer) and
        /// tells its header type from them. The file stays open until Release.
        /// </summary>
        /// <returns>true when the header type is known.</returns>
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public unsafe System.Boolean OpenSource(System.String FilePath)
        {
            // Release comes first, so any previously opened file is closed and the state reset
            // before anything new can fail. A missing file or a missing header buffer returns
            // false with no handle open. An exception from opening the FileStream propagates to
            // the caller.
            Release();
            if (pHeader == null || !File.Exists(FilePath))
            {
                return false;
            }
            FileStream Stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            hFile = CRuntime.CreateHandle(Stream);
            MyByteSize = Stream.Length;
            // The buffer is sized to the smaller of the file length and 2000000, and Read is
            // called until the buffer is full or Read returns 0. A 5000-byte file gives a
            // 5000-byte buffer. An empty file gives a zero-length one, and its signature is then
            // read as 0.
            System.Byte[] Buffer = new System.Byte[Math.Min(MyByteSize, 2000000)];
            System.Int32 Read = 0, n;
            while (Read < Buffer.Length && (n = Stream.Read(Buffer, Read, Buffer.Length - Read)) > 0)
            {
                Read += n;
            }
            Marshal.Copy(Buffer, 0, new System.IntPtr(pHeader), Read);
            MyReadSize = Read;
            pMem = pHeader;
            // Detection receives the full file length along with the count of bytes actually held
            // in pHeader.
            MyHeaderType = GetHeaderType(pHeader, (System.UInt64)MyByteSize, Read);
            return MyHeaderType != TDHeaderType.Nothing;
        }

        private unsafe TDHeaderType GetHeaderType(System.Byte* pMem, System.UInt64 ByteSize, System.Int32 ReadSize)
        {
            System.UInt32 HeaderSize = 0;
            // The first four bytes are read as one UInt32 only when at least four were copied;
            // otherwise the signature is 0.
            System.UInt32 Signature = ReadSize >= 4 ? *(System.UInt32*)pMem : 0;
            // Tests run in a fixed order and the first match wins. A file whose signature equals
            // this first constant returns from this block whatever the outcome, so none of the
            // later tests see it.
            if (Signature == 1179011410)
            {
                // "RIFF" is followed by the declared size and the form type.
                if (IsRiffWaveHeader(pMem, 4, ByteSize)) return TDHeaderType.RiffWave;
                if (IsRiffAconHeader(pMem, ByteSize)) return TDHeaderType.RiffAcon;
                return TDHeaderType.Nothing;
            }
            // Only the low three bytes of the signature are compared, and the ID3 test starts at
            // byte 3, right after them.
            if ((Signature & 0xFFFFFF) == 0x334449 && IsID3Header(pMem, 3, ByteSize, ref HeaderSize)) return TDHeaderType.ID3;
            // For these signatures a failed structural test returns Nothing at once instead of
            // falling through to the tests below.
            switch (Signature)
            {
                case 1380467796u: // TDHR
                case 1464353876u: // TDHW
                    return IsHelpWriterHeader(pMem, ByteSize) ? TDHeaderType.HelpWriter : TDHeaderType.Nothing;
                case 1465140308u: // TDTW
                    return IsTextWriterHeader(pMem, ByteSize) ? TDHeaderType.TextWriter : TDHeaderType.Nothing;
                case 1347437652u: // TDPP
                    return IsPicturePaintProject(pMem, ByteSize) ? TDHeaderType.PicturePaintProject : TDHeaderType.Nothing;
                case 1129333844u: // TDPC
                    return IsPicturePaintCollection(pMem, ByteSize) ? TDHeaderType.PicturePaintCollection : TDHeaderType.Nothing;
            }
            // The remaining tests have no signature of their own and are tried in this order.
            // PicturePaintAnimation applies the same checks as the project and collection tests.
            if (IsExeHeader(pMem, ByteSize)) return TDHeaderType.Exe;
            if (IsIconHeader(pMem, ByteSize)) return TDHeaderType.Icon;
            if (IsPicturePaintImage(pMem, ByteSize)) return TDHeaderType.PicturePaintImage;
            if (IsPicturePaintAnimation(pMem, ByteSize)) return TDHeaderType.PicturePaintAnimation;
            return TDHeaderType.Nothing;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        private unsafe System.Boolean IsRiffWaveHeader(System.Byte* pMem, System.UInt64 Offset, System.UInt64 ByteSize)
        {
            // Offset points at the word after the signature, and the first check keeps Offset + 8
            // within ByteSize for the two UInt32 reads. The declared size plus 8 must reach at
            // least ByteSize, and the following word must equal a fixed constant. With ByteSize
            // 1000, a declared size of 992 passes and 900 fails.
            if (ByteSize < 8 || Offset > ByteSize - 8)
            {
                return false;
            }
            UInt32* pWord = (System.UInt32*)(Offset + pMem);
            if ((System.UInt64)(*pWord) + 8 < ByteSize)
            {
                return false;
            }
            return (*(pWord + 1) == 1163280727);
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        private unsafe System.Boolean IsID3Header(System.Byte* pMem, System.UInt64 Offset, System.UInt64 ByteSize, ref System.UInt32 HeaderSize)
        {
            // Bytes are read relative to Offset: the first must be 3 to 10, the next must not be
            // 255, and the one after must be 0. The four bytes from Offset + 3 each add 7 bits to
            // the size, most significant first, so bytes 0, 0, 2, 1 give ((0 * 128 + 0) * 128 + 2)
            // * 128 + 1 = 257. That size plus 14 must stay below ByteSize. HeaderSize receives it
            // even when this last test fails.
            if (ByteSize < 7 || Offset > ByteSize - 7)
            {
                return false;
            }
            if (*(pMem + Offset) >= 3 && *(pMem + Offset) <= 10)
            {
                if (*(pMem + Offset + 1) == 255)
                {
                    return false;
                }
                if (*(pMem + Offset + 2) != 0)
                {
                    return false;
                }
                System.UInt32 ulHeaderSize =
                    *(pMem + Offset + 6) +
                    ((*(pMem + Offset + 3) * 128u + *(pMem + Offset + 4)) * 128u + *(pMem + Offset + 5)) * 128u;
                HeaderSize = ulHeaderSize;
                if (ulHeaderSize + 14 >= ByteSize)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        private unsafe System.Boolean IsExeHeader(System.Byte* pMem, System.UInt64 ByteSize)
        {
            // The file must be longer than 520 bytes, and its first UInt16 must equal a fixed
            // constant. The UInt32 at byte 60 gives the offset of a second header, which must be
            // at most 516 and leave more than 264 bytes after it. The UInt32 at that offset must
            // equal another constant. An offset of 128 in a 1000-byte file passes the size checks,
            // because 1000 > 392.
            if (ByteSize <= 520)
            {
                return false;
            }
            if (((System.UInt16*)pMem)[0] != 23117)
            {
                return false;
            }
            System.UInt32 ulHeaderOffset = ((System.UInt32*)(pMem + 60))[0];
            if (ulHeaderOffset > 516)
            {
                return false;
            }
            if (ByteSize <= ulHeaderOffset + 264)
            {
                return false;
            }
            return ((System.UInt32*)(pMem + ulHeaderOffset))[0] == 17744;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        private unsafe System.Boolean IsRiffAconHeader(System.Byte* pMem, System.UInt64 ByteSize)
        {
            // Reached only from the first signature branch, after the wave test failed. The file
            // must be longer than 56 bytes, the size word at byte 4 must not exceed ByteSize, and
            // the word at byte 8 must equal a fixed constant.
            if (ByteSize <= 56)
            {
                return false;
            }
            if (((System.UInt32*)pMem)[0] != 1179011410)
            {
                return false;
            }
            if (((System.UInt32*)(pMem + 4))[0] > ByteSize)
            {
                return false;
            }
            return ((System.UInt32*)(pMem + 8))[0] == 1313817409;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        private unsafe System.Boolean IsIconHeader(System.Byte* pMem, System.UInt64 ByteSize)
        {
            // The file must be longer than 22 bytes, and three UInt16 fields are read: the first
            // must be 0, the third non-zero, and the second 1 or 2. Fields 0, 1, 3 are taken as an
            // icon; fields 0, 3, 1 are not.
            if (ByteSize <= 22)
            {
                return false;
            }
            if (((System.UInt16*)pMem)[0] != 0)
            {
                return false;
            }
            if (((System.UInt16*)pMem)[2] == 0)
            {
                return false;
            }
            System.UInt16 IconTypeID = ((System.UInt16*)pMem)[1];
            if (IconTypeID != 0 && IconTypeID <= 2)
            {
                return true;
            }
            return false;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        private unsafe System.Boolean IsHelpWriterHeader(System.Byte* pMem, System.UInt64 ByteSize)
        {
            // The file length must appear as a UInt64 at byte 8 or, for files of at least 24
            // bytes, at byte 16. A 100-byte file holding 100 at byte 8 passes at once; one holding
            // it only at byte 16 passes through the second test.
            if (ByteSize < 16)
            {
                return false;
            }
            if (((System.UInt64*)pMem)[1] == ByteSize)
            {
                return true;
            }
            if (ByteSize < 24)
            {
                return false;
            }
            if (((System.UInt64*)pMem)[2] != ByteSize)
            {
                return false;
            }
            return true;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        private unsafe System.Boolean IsTextWriterHeader(System.Byte* pMem, System.UInt64 ByteSize)
        {
            // After the four signature bytes, byte 4 must be non-zero, byte 5 at most 3 and byte 6
            // at most 15.
            if (ByteSize < 7)
            {
                return false;
            }
            if (*(pMem + 4) != 0 &&
                *(pMem + 5) <= 3 &&
                *(pMem + 6) <= 15)
            {
                return true;
            }
            return false;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        private unsafe System.Boolean IsPicturePaintImage(System.Byte* pMem, System.UInt64 ByteSize)
        {
            // Byte 4 must be 1, and the UInt64 starting at byte 5, an unaligned read, must equal
            // the file length.
            if (ByteSize < 13)
            {
                return false;
            }
            if (*(pMem + 4) != 1)
            {
                return false;
            }
            if (((System.UInt64*)(pMem + 5))[0] != ByteSize)
            {
                return false;
            }
            return true;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        private unsafe System.Boolean IsPicturePaintProject(System.Byte* pMem, System.UInt64 ByteSize)
        {
            // The UInt64 at byte 4 must equal the file length, and byte 12, the first byte after
            // it, must be 1.
            if (ByteSize < 13)
            {
                return false;
            }
            if (((System.UInt64*)(pMem + 4))[0] != ByteSize)
            {
                return false;
            }
            return (*(pMem + 12) == 1);
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        private unsafe System.Boolean IsPicturePaintCollection(System.Byte* pMem, System.UInt64 ByteSize)
        {
            // Same checks as IsPicturePaintProject; only the signature that leads here tells the
            // two apart.
            if (ByteSize < 13)
            {
                return false;
            }
            if (((System.UInt64*)(pMem + 4))[0] != ByteSize)
            {
                return false;
            }
            return (*(pMem + 12) == 1);
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        private unsafe System.Boolean IsPicturePaintAnimation(System.Byte* pMem, System.UInt64 ByteSize)
        {
            // Same checks as IsPicturePaintProject, but reached with no signature test, after the
            // Exe, Icon and PicturePaintImage tests failed.
            if (ByteSize < 13)
            {
                return false;
            }
            if (((System.UInt64*)(pMem + 4))[0] != ByteSize)
            {
                return false;
            }
            return (*(pMem + 12) == 1);
        }

        /// <summary>
        /// 釋放資源。
        /// </summary>
        public unsafe void Release()
        {
            // The header buffer pHeader is kept, so the same reader can call OpenSource again;
            // only Dispose or the finalizer frees it. All sizes and the header type return to
            // their empty values even when no file was open.
            void* _hFile = hFile;
            if (_hFile != null)
            {
                // 先將檔案關閉掉
                CRuntime.CloseHandle(_hFile);
                hFile = System.IntPtr.Zero.ToPointer();
            }
            byte* p = pNewMem;
            if (p != null)
            {
                // 再從記憶體中移除掉
                CRuntime.free(p);
                pNewMem = (System.Byte*)System.IntPtr.Zero.ToPointer();
            }
            MyHeaderType = TDHeaderType.Nothing;
            MyReadSize = 0;
            MyByteSize = 0;
            pMem = (System.Byte*)System.IntPtr.Zero.ToPointer();
        }

        /// <summary>
        /// 釋放系統資源。
        /// </summary>
        /// <param name="disposing">如果 disposing 等於 true 則釋放所有資源 (受控和非受控)；否則只有非受控資源。</param>
        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAsAttribute(UnmanagedType.U1)] System.Boolean disposing)
        {
            // The disposing branch closes the file, frees any other block and frees pHeader,
            // matching what the finalizer path does.
            if (disposing)
            {
                Release();
                System.Byte* p = pHeader;
                if (p != null)
                {
                    CRuntime.free(p);
                    pHeader = (System.Byte*)System.IntPtr.Zero.ToPointer();
                }
            }
            else
            {
                OnFinalize();
            }
        }

        /// <summary>
        /// 呼叫這個方法以釋放記憶體資源。
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// 類別 <seealso cref="TDSoundMemory"/> 取得或包裝聲音資料區塊。
    /// </summary>
    public partial class TDSoundMemory : System.IDisposable
    {
        /// <summary>
        /// Owned block, freed by Release, Dispose or the finalizer; its length is an Int32, unlike
        /// the Int64 lengths of the other wrappers.
        /// </summary>
        internal unsafe System.Byte* pMem;
        internal System.Int32 MyByteSize;

        /// <summary>
        /// 取得是否已取得資料指標，也就是資料是否有效。
        /// </summary>
        /// <value>如果已經取得資料指標，此屬性值為 true； 否則此屬性值為 false。</value>
        public unsafe System.Boolean HasMemory
        {
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            get
            {
                return (pMem != null);
            }
        }

        /// <summary>
        /// 取得資料記憶體指標。
        /// </summary>
        /// <value>此屬性型別為 <seealso cref="System.IntPtr"/>。</value>
        public unsafe System.IntPtr Memory
        {
            get
            {
                return new System.IntPtr(pMem);
            }
        }

        /// <summary>
        /// 取得資料可用的長度。
        /// </summary>
        public System.Int32 ByteSize
        {
            get
            {
                return MyByteSize;
            }
        }

        /// <summary>
        /// 取得 <seealso cref="TDMemoryPointer"/> 結構實例。
        /// </summary>
        public unsafe TDMemoryPointer MemoryPointer
        {
            get
            {
                // The view shares pMem, starts at offset 0 and widens the Int32 length to Int64.
                TDMemoryPointer MemPoint = new TDMemoryPointer();
                MemPoint.pMem = pMem;
                MemPoint.MyOffset = 0;
                MemPoint.MyByteSize = (System.Int64)MyByteSize;
                return MemPoint;
            }
        }

        /// <summary>
        /// 初始化這個類別的實例，並且載入指定路徑的聲音檔案。
        /// </summary>
        /// <param name="FilePath">要指定的檔案路徑。</param>
        public TDSoundMemory(System.String FilePath)
        {
            OpenSource(FilePath);
        }

        /// <summary>
        /// 初始化這個類別的實例。
        /// </summary>
        /// <param name="ByteArray">儲存聲音資料的陣列元素。</param>
        public unsafe TDSoundMemory(System.Byte[] ByteArray)
        {
            // A null or empty array leaves the object empty. pMem is written before the null test,
            // so after a failed malloc both the pointer and the length stay at zero and nothing is
            // copied.
            if (ByteArray != null)
            {
                Int32 ByteSize = ByteArray.Length;
                if (ByteSize != 0)
                {
                    System.Byte* p = (System.Byte*)CRuntime.malloc((System.UInt32)ByteSize);
                    pMem = p;
                    if (p != null)
                    {
                        MyByteSize = ByteSize;
                        Marshal.Copy(ByteArray, 0, new System.IntPtr(p), MyByteSize);
                    }
                }
            }
        }

        /// <summary>
        /// 初始化這個類別的實例。
        /// </summary>
        /// <param name="ByteSize">要配置的聲音資料緩衝區的大小。</param>
        public unsafe TDSoundMemory(System.Int32 ByteSize)
        {
            // Sizes below 1 leave the object empty. The buffer is not cleared, so its contents are
            // undefined until written.
            if (ByteSize >= 1)
            {
                System.Byte* p = (System.Byte*)CRuntime.malloc((System.UInt32)ByteSize);
                pMem = p;
                if (p != null)
                {
                    MyByteSize = ByteSize;
                }
            }
        }

        /// <summary>
        /// 釋放資源，應該盡量避免使用這個釋構式，因為垃圾收集有機會在其他執行緒之後才執行這個釋構式，應該主動呼叫 <seealso cref="Release"/> 方法來釋放資源。
        /// </summary>
        unsafe ~TDSoundMemory()
        {
            // Same free-and-clear as Release; a block already freed is skipped because pMem is
            // null.
            byte* p = pMem;
            if (p != null)
            {
                CRuntime.free(p);
                pMem = (System.Byte*)System.IntPtr.Zero.ToPointer();
                MyByteSize = 0;
            }
        }

        private unsafe void OnDispose()
        {
            byte* p = pMem;
            if (p != null)
            {
                CRuntime.free(p);
                pMem = (System.Byte*)System.IntPtr.Zero.ToPointer();
                MyByteSize = 0;
            }
        }

        /// <summary>
        /// Reached through Dispose(false); it takes the same steps as Release.
        /// </summary>
        private unsafe void OnFinalize()
        {
            byte* p = pMem;
            if (p != null)
            {
                CRuntime.free(p);
                pMem = (System.Byte*)System.IntPtr.Zero.ToPointer();
                MyByteSize = 0;
            }
        }

        /// <summary>
        /// 釋放記憶體資源。
        /// </summary>
        public unsafe void Release()
        {
            // Afterwards HasMemory is false and ByteSize is 0, while a MemoryPointer taken earlier
            // still holds the old address.
            byte* p = pMem;
            if (p != null)
            {
                CRuntime.free(p);
                pMem = (System.Byte*)System.IntPtr.Zero.ToPointer();
                MyByteSize = 0;
            }
        }

        /// <summary>
        /// 判斷兩個 <seealso cref="TDSoundMemory"/> 類別是否相等。
        /// </summary>
        /// <param name="Sound">另一個 <seealso cref="TDSoundMemory"/> 類別實例。</param>
        /// <returns>如果兩個類別實例的緩衝區內容完全相等，則返回 true，否則返回 false。</returns>
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public unsafe System.Boolean EqualSound(TDSoundMemory Sound)
        {
            // Empty blocks never compare equal, not even two empty ones, and the lengths must
            // match before any byte is read.
            System.Byte* p1 = pMem;
            if (p1 == null)
            {
                return false;
            }
            if (Sound != null)
            {
                System.Byte* p2 = Sound.pMem;
                if (p2 != null)
                {
                    Int32 i32Size = MyByteSize;
                    if (Sound.MyByteSize != i32Size)
                    {
                        return false;
                    }
                    System.UInt32 ulSize = (System.UInt32)i32Size;
                    if (ulSize != 0)
                    {
                        // The roles are mirrored from TDFileMemory.IsEquals: p3 walks this block
                        // and i64Distance reaches the other one. A byte matches only when both the >= and
                        // the <= tests pass.
                        System.Byte* p3 = p1;
                        System.Byte b1 = *p2;
                        System.Byte b2 = *p3;
                        if (b1 >= b2)
                        {
                            System.Int64 i64Distance = p2 - p1;
                            while (b1 <= b2)
                            {
                                if (ulSize == 1)
                                {
                                    return true;
                                }
                                ulSize -= 1;
                                p3 += 1;
                                b1 = *(i64Distance + p3);
                                b2 = *p3;
                                if ((UInt32)b1 >= (UInt32)b2)
                                {
                                    continue;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 把緩衝區內容轉換為 .Net 的 Byte 陣列型態。
        /// </summary>
        /// <returns>返回一個 Byte 陣列的實例。</returns>
        public unsafe System.Byte[] ToByteArray()
        {
            // Unlike TDFileMemory.ToByteArray, an empty object gives a zero-length array, not
            // null. Otherwise a new array receives a copy of all MyByteSize bytes.
            System.Byte* p = pMem;
            if (p == null)
            {
                return new System.Byte[0];
            }
            System.Byte[] Sound = new System.Byte[MyByteSize];
            Marshal.Copy(new System.IntPtr(p), Sound, 0, MyByteSize);
            return Sound;
        }

        /// <summary>
        /// 釋放系統資源。
        /// </summary>
        /// <param name="disposing">如果 disposing 等於 true 則釋放所有資源 (受控和非受控)；否則只有非受控資源。</param>
        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAsAttribute(UnmanagedType.U1)] System.Boolean disposing)
        {
            // Both branches free pMem the same way, so an explicit Dispose and the finalizer path
            // release identical state.
            if (disposing)
            {
                byte * p = pMem;
                if (p != null)
                {
                    CRuntime.free(p);
                    pMem = (System.Byte*)System.IntPtr.Zero.ToPointer();
                    MyByteSize = 0;
                }
            }
            else
            {
                OnFinalize();
            }
        }

        /// <summary>
        /// 呼叫這個方法以釋放記憶體資源。
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
