/*
 * Pulls one image out of an icon or cursor file, an animated cursor, or an executable's resources
 * held in caller memory, and then draws it scaled into a caller's 32-bit pixel buffer. Each Open
 * method first clears earlier state and checks the leading header. It then walks the format's
 * nested structures by byte offset, and each offset is checked against the buffer size before it
 * is read. Every image that gets loaded passes through SetIconResource, which puts it in MyBitmap.
 * When a file holds several images, Width and Height steer the choice, so set them before opening;
 * MakeImage then fits the held bitmap into the target buffer.
 */
using System;

using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace ZendeLor
{
    /// <summary>
    /// Holds at most one decoded image at a time, plus a table of up to 20 icon locations that is
    /// filled and read during an executable walk.
    /// </summary>
    public class TDFileIcon : IDisposable
    {
        /// <summary>
        /// The single decoded image; non-null means an Open call produced something. Each
        /// successful SetIconResource replaces it, and Release disposes it.
        /// </summary>
        private Bitmap MyBitmap = null;
        /// <summary>
        /// Requested width used to choose among several images in one file; it is not the size of
        /// MyBitmap. While it is zero, an image matches exactly only if its header width is zero,
        /// so the smallest image larger in both dimensions usually wins.
        /// </summary>
        private int MyWidth;
        private int MyHeight;
        /// <summary>
        /// Number of valid slots in the two tables below; slots at or past this count are stale.
        /// Release and ReleaseIcon reset it to zero.
        /// </summary>
        private int MyIconCount = 0;
        /// <summary>
        /// Offset and byte size of each icon image found under an executable's type 3 resources,
        /// stored by SetIconResourceOffset in the order found. The array length of 20 is the cap;
        /// once it is reached, further icons are not recorded.
        /// </summary>
        private UInt64[] MyIconOffsets = new UInt64[20];
        private UInt32[] MyIconByteSizes = new UInt32[20];
        public Boolean HasImage
        {
            get
            {
                return this.MyBitmap != null;
            }
        }

        /// <summary>
        /// Target size for choosing an image. Selection happens while opening, so it must be set
        /// before an Open call to have any effect. MakeImage scales by its own arguments, not by
        /// this size.
        /// </summary>
        public System.Drawing.Size Size
        {
            get
            {
                return new System.Drawing.Size(this.MyWidth, this.MyHeight);
            }
            set
            {
                this.MyWidth = value.Width;
                this.MyHeight = value.Height;
            }
        }

        public int Width
        {
            get
            {
                return this.MyWidth;
            }
            set
            {
                this.MyWidth = value;
            }
        }

        public int Height
        {
            get
            {
                return this.MyHeight;
            }
            set
            {
                this.MyHeight = value;
            }
        }

        /// <summary>
        /// Runs only if Dispose was not called, because Dispose suppresses finalization. It takes
        /// the ReleaseIcon path, which drops references without calling Dispose on the bitmap.
        /// </summary>
        ~TDFileIcon()
        {
            this.ReleaseIcon();
        }

        /// <summary>
        /// Finalizer-side cleanup: clears the image reference and the icon count but, unlike
        /// Release, does not dispose the bitmap.
        /// </summary>
        private void ReleaseIcon()
        {
            this.MyBitmap = null;
            this.MyIconCount = 0;
        }

        /// <summary>
        /// True when Length bytes starting at Offset fit within ByteSize. It compares against
        /// ByteSize - Offset only after checking Offset &lt;= ByteSize, so Offset + Length is never
        /// formed and cannot wrap; e.g. Offset 90, Length 20, ByteSize 100 gives 20 &lt;= 10, so
        /// false.
        /// </summary>
        private static Boolean IsInRange(UInt64 Offset, UInt64 Length, UInt64 ByteSize)
        {
            return Offset <= ByteSize && Length <= ByteSize - Offset;
        }

        /// <summary>
        /// Decodes the ImageByteSize bytes at Offset into MyBitmap and reports success. Both the
        /// whole image and a 40-byte bitmap header must fit in the buffer before the header is
        /// read. On any failure MyBitmap keeps whatever it held before.
        /// </summary>
        private unsafe Boolean SetIconResource(byte* pMem, UInt32 ImageByteSize, UInt64 Offset, UInt64 ByteSize)
        {
            byte* pstart;
            tagBITMAPINFOHEADER* pHeader;
            IntPtr hicon;
            Bitmap bitmap;
            Boolean result = false;

            if (!IsInRange(Offset, ImageByteSize, ByteSize) || !IsInRange(Offset, (UInt64)sizeof(tagBITMAPINFOHEADER), ByteSize))
            {
                result = false;
            }
            else
            {
                unsafe
                {
                    hicon = IntPtr.Zero;
                    bitmap = null;
                    try
                    {
                        pstart = pMem + Offset;
                        pHeader = (tagBITMAPINFOHEADER*)(pstart);
                        // The wanted width and height come from the image's own header, so the
                        // icon is built at its stored size. The height is halved for the mask, as
                        // in the selection loops. The value 1 tells the call to build an icon.
                        hicon = NativeMethods.CreateIconFromResourceEx(pstart, ImageByteSize, 1, 0x30000, pHeader->biWidth, pHeader->biHeight / 2, 0);
                        if (hicon != IntPtr.Zero)
                        {
                            // ToBitmap yields a new Bitmap separate from the icon handle, so
                            // destroying the handle below does not affect MyBitmap.
                            bitmap = System.Drawing.Icon.FromHandle(hicon).ToBitmap();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // An exception from decoding is swallowed and leaves bitmap null, so the
                    // method returns false. The native icon is released whether or not the
                    // conversion worked.
                    if (hicon != IntPtr.Zero) NativeMethods.DestroyIcon(hicon);
                }
                if (bitmap == null)
                {
                    result = false;
                }
                else
                {
                    MyBitmap = bitmap;
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Records where one icon image lies instead of decoding it, so the icon group step can
        /// later choose among all recorded icons. It uses the same two range checks as
        /// SetIconResource. It returns false when the entry is out of range or all 20 slots are
        /// taken; pMem is not read.
        /// </summary>
        private unsafe Boolean SetIconResourceOffset(byte* pMem, UInt32 ImageByteSize, UInt64 Offset, UInt64 ByteSize)
        {
            int pos;
            Boolean result = false;

            if (!IsInRange(Offset, ImageByteSize, ByteSize) || !IsInRange(Offset, (UInt64)sizeof(tagBITMAPINFOHEADER), ByteSize))
            {
                result = false;
            }
            else
            {
                pos = MyIconCount;
                if (pos == 20)
                {
                    result = false;
                }
                else
                {
                    MyIconByteSizes[pos] = ImageByteSize;
                    MyIconOffsets[MyIconCount] = Offset;
                    MyIconCount = MyIconCount + 1;
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Chooses one of the icons recorded by SetIconResourceOffset and decodes it. The group
        /// header is six bytes, with its image count at byte 4. The first that many recorded icons
        /// are scored in recorded order; the group's own per-image entries are not read. Priority:
        /// an exact Width x Height match with the most bits per pixel, else the smallest image
        /// larger in both dimensions, else the largest image, else recorded icon 0.
        /// </summary>
        private unsafe Boolean HasResourceIconGroup(byte* pMem, UInt64 Offset, UInt64 ByteSize)
        {
            tagBITMAPINFOHEADER* pHeader;
            Boolean result;
            int HeaderCount;
            int i;
            int HeaderWidth;
            int HeaderHeight;
            int MatchIndex;
            UInt16 MatchBitCount;
            int NearlyIndex;
            int NearlyWidth;
            int NearlyHeight;
            UInt16 NearlyBitCount;
            int LargestIndex;
            int LargestWidth;
            int LargestHeight;
            UInt16 LargestBitCount;

            if (!IsInRange(Offset, 6UL, ByteSize))
            {
                return false;
            }
            // Capping the count keeps the loop inside the recorded table; e.g. a group claiming 9
            // images when only 6 icons were recorded scores icons 0 through 5.
            HeaderCount = (int)(*(UInt16*)(pMem + Offset + 4));
            if (HeaderCount > MyIconCount)
            {
                HeaderCount = MyIconCount;
            }

            MatchIndex = -1;
            MatchBitCount = 0;
            NearlyIndex = -1;
            // 1000 is the starting bound for the next-larger candidate, so an image 1000 pixels or
            // more in either dimension is never picked by that rule.
            NearlyWidth = 1000;
            NearlyHeight = 1000;
            NearlyBitCount = 0;
            LargestIndex = -1;
            LargestWidth = 0;
            LargestHeight = 0;
            LargestBitCount = 0;

            i = 0;
            if (0 < HeaderCount)
            {
                do
                {
                    // Each recorded offset was checked when stored to leave room for the 40-byte
                    // header read here.
                    pHeader = (tagBITMAPINFOHEADER*)(MyIconOffsets[i] + pMem);
                    // A PNG image (0x89 "PNG") has no BITMAPINFOHEADER: width -1 passes it over.
                    HeaderWidth = pHeader->biSize == 0x474E5089 ? -1 : pHeader->biWidth;
                    // The stored height covers both the colour image and its mask, so it is
                    // halved; e.g. biHeight 64 gives a 32-pixel-high icon.
                    HeaderHeight = pHeader->biHeight / 2;
                    if (HeaderWidth == MyWidth && HeaderHeight == MyHeight)
                    {
                        if (pHeader->biBitCount > MatchBitCount)
                        {
                            MatchBitCount = pHeader->biBitCount;
                            MatchIndex = i;
                        }
                    }
                    // Example with target 32x32 and images 16x16, 48x48 and 64x64: none matches
                    // exactly, 48x48 and 64x64 are both larger, 48x48 replaces the 1000x1000 start
                    // and then beats 64x64, so 48x48 is chosen.
                    if (HeaderWidth > MyWidth && HeaderHeight > MyHeight)
                    {
                        if (HeaderWidth < NearlyWidth && HeaderHeight < NearlyHeight || HeaderWidth == NearlyWidth && HeaderHeight == NearlyHeight && pHeader->biBitCount > NearlyBitCount)
                        {
                            NearlyBitCount = pHeader->biBitCount;
                            NearlyWidth = HeaderWidth;
                            NearlyHeight = HeaderHeight;
                            NearlyIndex = i;
                        }
                    }
                    // To win, an image must be larger in both dimensions, so a 64x32 image after a
                    // 48x48 one does not replace it. Equal sizes are decided by the higher bit
                    // count, as in the other two rules.
                    if ((HeaderWidth > LargestWidth && HeaderHeight > LargestHeight) || (HeaderWidth == LargestWidth && HeaderHeight == LargestHeight && pHeader->biBitCount > LargestBitCount))
                    {
                        LargestBitCount = pHeader->biBitCount;
                        LargestWidth = HeaderWidth;
                        LargestHeight = HeaderHeight;
                        LargestIndex = i;
                    }
                    ++i;
                }
                while (i < HeaderCount);
                if (MatchIndex != -1)
                {
                    result = this.SetIconResource(pMem, MyIconByteSizes[MatchIndex], MyIconOffsets[MatchIndex], ByteSize);
                }
                else if (NearlyIndex != -1)
                {
                    result = this.SetIconResource(pMem, MyIconByteSizes[NearlyIndex], MyIconOffsets[NearlyIndex], ByteSize);
                }
                else if (LargestIndex != -1)
                {
                    result = this.SetIconResource(pMem, MyIconByteSizes[LargestIndex], MyIconOffsets[LargestIndex], ByteSize);
                }
                else
                {
                    result = this.SetIconResource(pMem, MyIconByteSizes[0], MyIconOffsets[0], ByteSize);
                }
            }
            else
            {
                // With a zero count or no recorded icons, slot 0 is tried as it stands, and
                // SetIconResource's range checks decide whether that gives an image.
                result = this.SetIconResource(pMem, MyIconByteSizes[0], MyIconOffsets[0], ByteSize);
            }
            return result;
        }

        /// <summary>
        /// Handles the third (language) level under one resource. There must be exactly one entry,
        /// and it must be a numerically named data leaf. The leaf's address, which is relative to
        /// the loaded image, is turned into a buffer offset. Type 3 then records the icon, type 14
        /// chooses and decodes from the group, and any other type returns true and does nothing.
        /// </summary>
        private unsafe Boolean HasResourceDirectory(byte* pMem, UInt32 Type, UInt64 OffsetDir, UInt64 OffsetVir, UInt64 Offset, UInt64 ByteSize)
        {
            _IMAGE_RESOURCE_DIRECTORY* pDir;
            _IMAGE_RESOURCE_DIRECTORY_ENTRY* pEnt;
            _IMAGE_RESOURCE_DATA_ENTRY* pData;
            Boolean result;

            // 16 is the directory header size; the later 24 adds room for the single 8-byte entry
            // that follows it.
            if (ByteSize <= Offset + 16UL)
            {
                result = false;
            }
            else
            {
                pDir = (_IMAGE_RESOURCE_DIRECTORY*)(Offset + pMem);
                if (pDir->NumberOfIdEntries + pDir->NumberOfNamedEntries != 1)
                {
                    result = false;
                }
                else
                {
                    if (ByteSize <= Offset + 24UL)
                    {
                        result = false;
                    }
                    else
                    {
                        pEnt = (_IMAGE_RESOURCE_DIRECTORY_ENTRY*)(((byte*)pDir) + 16);
                        UInt32 Data = pEnt->OffsetToData;
                        // A set high bit means the entry points to yet another directory rather
                        // than to data, and that is refused at this level.
                        if ((Data & 0x80000000U) != 0U)
                        {
                            result = false;
                        }
                        else
                        {
                            if ((pEnt->Name & 0x80000000U) != 0U)
                            {
                                result = false;
                            }
                            else
                            {
                                // The data entry is 16 bytes long, and Data counts from the start
                                // of the resource section, OffsetDir.
                                if (ByteSize <= Data + OffsetDir + 16UL)
                                {
                                    result = false;
                                }
                                else
                                {
                                    switch (Type)
                                    {
                                        case 3:
                                            {
                                                pData = (_IMAGE_RESOURCE_DATA_ENTRY*)(OffsetDir + Data + pMem);
                                                // Converts the address from the loaded image to a
                                                // buffer position: subtract the section's virtual
                                                // address, then add the section's raw-data position.
                                                // E.g. data at 0x4230 in a section at 0x4000, stored
                                                // at 0x1C00, lands at 0x1E30. In an unchecked
                                                // context, an address below the section start wraps
                                                // to a huge value, and the range checks then refuse
                                                // it.
                                                return this.SetIconResourceOffset(pMem, pData->Size, pData->OffsetToData - OffsetVir + OffsetDir, ByteSize);
                                            }
                                        case 14:
                                            {
                                                pData = (_IMAGE_RESOURCE_DATA_ENTRY*)(OffsetDir + Data + pMem);
                                                return this.HasResourceIconGroup(pMem, pData->OffsetToData - OffsetVir + OffsetDir, ByteSize);
                                            }
                                    }
                                    result = true;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Walks the second (per-resource) level under one type. For type 3, every numerically
        /// named entry that points to a language directory is passed on so that its icon is
        /// recorded, stopping once 20 are held. For type 14, only the first entry with a
        /// subdirectory is followed and its result returned, so at most one icon group is used.
        /// Running off the end returns true whether or not anything was found.
        /// </summary>
        private unsafe Boolean HasSubDirectory(byte* pMem, UInt32 Type, UInt64 OffsetDir, UInt64 OffsetVir, UInt64 Offset, UInt64 ByteSize)
        {
            _IMAGE_RESOURCE_DIRECTORY* pDir;
            _IMAGE_RESOURCE_DIRECTORY_ENTRY* pEnt;
            _IMAGE_RESOURCE_DIRECTORY_ENTRY* pCur;
            UInt32 Data;
            UInt32 CurIndex;
            UInt32 EntryCount;
            Boolean result;

            if (ByteSize <= Offset + 16UL)
            {
                result = false;
            }
            else
            {
                pDir = (_IMAGE_RESOURCE_DIRECTORY*)(Offset + pMem);
                EntryCount = (UInt32)pDir->NumberOfIdEntries + (UInt32)pDir->NumberOfNamedEntries;
                if (EntryCount == 0U)
                {
                    result = true;
                }
                else
                {
                    // Entries are 8 bytes each and follow the 16-byte header; e.g. 5 entries need
                    // more than 16 + 40 bytes past Offset.
                    if (ByteSize <= ((UInt64)EntryCount << 3) + Offset + 16UL)
                    {
                        result = false;
                    }
                    else
                    {
                        pEnt = (_IMAGE_RESOURCE_DIRECTORY_ENTRY*)(((byte*)pDir) + 16);
                        CurIndex = 0U;
                        if (0U < EntryCount)
                        {
                            do
                            {
                                pCur = pEnt + CurIndex;
                                // Icons have numbers; an icon group may have a name ("MAINICON").
                                if ((pCur->Name & 0x80000000U) == 0U || Type == 14U)
                                {
                                    if (Type == 3U)
                                    {
                                        Data = pCur->OffsetToData;
                                        if ((Data & 0x80000000U) != 0U)
                                        {
                                            // The result is ignored, so a bad icon entry is simply
                                            // not recorded and the walk goes on to the next one.
                                            this.HasResourceDirectory(pMem, 3U, OffsetDir, OffsetVir, ((UInt64)(Data & 0x7FFFFFFF)) + OffsetDir, ByteSize);
                                        }
                                        // Once the 20-slot table is full, no further icon could be
                                        // stored, so the walk ends here.
                                        if (MyIconCount == 20)
                                        {
                                            return true;
                                        }
                                    }
                                    else
                                    {
                                        if (Type == 14U)
                                        {
                                            if ((pCur->OffsetToData & 0x80000000U) != 0U)
                                            {
                                                // The low 31 bits give the subdirectory's offset
                                                // from the section start; the high bit only marks it
                                                // as a directory.
                                                return this.HasResourceDirectory(pMem, 14U, OffsetDir, OffsetVir, ((UInt64)(pCur->OffsetToData & 0x7FFFFFFF)) + OffsetDir, ByteSize);
                                            }
                                        }
                                    }
                                }
                                ++CurIndex;
                            }
                            while (CurIndex < EntryCount);
                            return true;
                        }
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Walks the root of the resource tree at Offset, the raw-data start of the chosen section.
        /// Only numeric type IDs are examined: type 3 entries are walked to record icons, and type
        /// 14 entries to choose and decode one. The group step reads only icons already recorded,
        /// so a type 3 entry must come before the type 14 entry. The walk returns as soon as a type
        /// 14 subdirectory has been handled.
        /// </summary>
        private unsafe Boolean HasDirectory(byte* pMem, UInt64 Offset, UInt64 OffsetVir, UInt64 ByteSize)
        {
            _IMAGE_RESOURCE_DIRECTORY* pDir;
            _IMAGE_RESOURCE_DIRECTORY_ENTRY* pEnt;
            UInt32 EntryCount;
            UInt32 TypeId;
            UInt32 Data;
            UInt32 CurIndex;
            _IMAGE_RESOURCE_DIRECTORY_ENTRY* pCur;
            Boolean result;

            if (ByteSize <= Offset + 16UL)
            {
                result = false;
            }
            else
            {
                pDir = (_IMAGE_RESOURCE_DIRECTORY*)(Offset + pMem);
                EntryCount = (UInt32)pDir->NumberOfIdEntries + (UInt32)pDir->NumberOfNamedEntries;
                if (EntryCount == 0U)
                {
                    result = true;
                }
                else
                {
                    if (ByteSize <= ((UInt64)EntryCount << 3) + Offset + 16UL)
                    {
                        result = false;
                    }
                    else
                    {
                        pEnt = (_IMAGE_RESOURCE_DIRECTORY_ENTRY*)(((byte*)pDir) + 16);
                        CurIndex = 0U;
                        if (0U < EntryCount)
                        {
                            do
                            {
                                pCur = pEnt + CurIndex;
                                TypeId = pCur->Name;
                                if ((TypeId & 0x80000000U) == 0U)
                                {
                                    switch (TypeId)
                                    {
                                        case 3:
                                            {
                                                Data = pCur->OffsetToData;
                                                if ((Data & 0x80000000U) != 0U)
                                                {
                                                    // Offset is passed as OffsetDir because every offset
                                                    // inside the resource tree counts from the section
                                                    // start.
                                                    this.HasSubDirectory(pMem, TypeId, Offset, OffsetVir, ((UInt64)(Data & 0x7FFFFFFF)) + Offset, ByteSize);
                                                }
                                                // A full icon table still goes on to the icon group.
                                                break;
                                            }
                                        case 14:
                                            {
                                                if ((pCur->OffsetToData & 0x80000000U) != 0U)
                                                {
                                                    return this.HasSubDirectory(pMem, TypeId, Offset, OffsetVir, ((UInt64)(pCur->OffsetToData & 0x7FFFFFFF)) + Offset, ByteSize);
                                                }
                                                break;
                                            }
                                    }
                                }
                                ++CurIndex;
                            }
                            while (CurIndex < EntryCount);
                            return true;
                        }
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the section to walk as a resource tree. Each section header is 40 bytes, so Count
        /// headers must fit after Offset. Sections are scanned in order for the first whose 8-byte
        /// name, read as one 64-bit number, equals a fixed constant. That section's raw-data
        /// position and virtual address go to HasDirectory. Once the table fits, the result is true
        /// whether or not such a section exists or yields an icon.
        /// </summary>
        private unsafe Boolean HasSectionHeader(Boolean Use64Bit, UInt16 Count, byte* pMem, UInt64 Offset, UInt64 ByteSize)
        {
            _IMAGE_SECTION_HEADER* pHeader;
            UInt16 i;
            Boolean result;

            if (ByteSize <= (UInt32)(Count * 40) + Offset)
            {
                result = false;
            }
            else
            {
                pHeader = (_IMAGE_SECTION_HEADER*)(Offset + pMem);
                i = 0;
                if (0U < Count)
                {
                    while (*(Int64*)(pHeader + i) != 427121930798L)
                    {
                        ++i;
                        if (i >= Count)
                        {
                            return true;
                        }
                    }
                    this.HasDirectory(pMem, (UInt64)pHeader[i].PointerToRawData, (UInt64)pHeader[i].VirtualAddress, ByteSize);
                    result = true;
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Checks the NT header signature at Offset and works out where the section table starts.
        /// The 24 covers the 4-byte signature plus the 20-byte file header, and adding the declared
        /// optional-header size lands just past that header. E.g. an NT header at 128 with a
        /// 224-byte optional header puts the section table at 376. Only two magic values are
        /// accepted, setting Use64Bit to false or true.
        /// </summary>
        private unsafe Boolean HasImageHeader(byte* pMem, UInt64 Offset, UInt64 ByteSize)
        {
            _IMAGE_NT_HEADERS* pHeader;
            UInt16 Magic;
            Boolean result;

            // At least 265 bytes must remain from Offset. Testing Offset >= ByteSize first keeps
            // ByteSize - Offset from wrapping.
            if (Offset >= ByteSize || ByteSize - Offset <= 264UL)
            {
                result = false;
            }
            else
            {
                pHeader = (_IMAGE_NT_HEADERS*)(Offset + pMem);
                if (pHeader->Signature != 0x4550U)
                {
                    result = false;
                }
                else
                {
                    Offset = Offset + (UInt64)(pHeader->FileHeader.SizeOfOptionalHeader + 24);
                    Magic = pHeader->OptionalHeader.Magic;
                    if (Magic == 267)
                    {
                        Boolean Use64Bit = false;
                        return this.HasSectionHeader(Use64Bit, pHeader->FileHeader.NumberOfSections, pMem, Offset, ByteSize);
                    }
                    if (Magic == 523)
                    {
                        Boolean Use64Bit = true;
                        return this.HasSectionHeader(Use64Bit, pHeader->FileHeader.NumberOfSections, pMem, Offset, ByteSize);
                    }
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the NT header position from the 32-bit field at byte 60. A negative value becomes
        /// a huge UInt64 here, and HasImageHeader's Offset &gt;= ByteSize test refuses it.
        /// </summary>
        private unsafe Boolean HasDosHeader(byte* pMem, UInt64 ByteSize)
        {
            Boolean result;
            UInt64 Offset;

            if (ByteSize <= 64UL)
            {
                result = false;
            }
            else
            {
                if (*(UInt16*)pMem != 0x5A4D)
                {
                    result = false;
                }
                else
                {
                    Offset = (UInt64)(*(Int32*)(pMem + 60));
                    result = this.HasImageHeader(pMem, Offset, ByteSize);
                }
            }
            return result;
        }

        /// <summary>
        /// Chooses and decodes one image from an icon directory. FileOffset is where the icon data
        /// begins, and each image offset counts from it. Offset is where the 16-byte entries start,
        /// just after the 6-byte header. An entry whose image header would not fit in the buffer is
        /// left out of the scoring. The choice order matches HasResourceIconGroup: exact size with
        /// the most bits per pixel, else the smallest larger, else the largest, else the first
        /// entry.
        /// </summary>
        private unsafe Boolean HasIconHeader(byte* pMem, UInt64 FileOffset, UInt16 Count, UInt64 Offset, UInt64 ByteSize)
        {
            ICONDIRENTRY* pEnt;
            tagBITMAPINFOHEADER* pHeader;
            Boolean result;
            int MatchIndex;
            UInt16 MatchBitCount;
            int NearlyIndex;
            int NearlyWidth;
            int NearlyHeight;
            UInt16 NearlyBitCount;
            int LargestIndex;
            int LargestWidth;
            int LargestHeight;
            UInt16 LargestBitCount;
            int HeaderWidth;
            int HeaderHeight;
            UInt16 Index;
            Int32 FileOffset32;

            // The whole entry table must lie inside the buffer before any entry is read, at 16
            // bytes per entry.
            if (ByteSize <= (UInt32)(Count * 16) + Offset)
            {
                result = false;
            }
            else
            {
                pEnt = (ICONDIRENTRY*)(Offset + pMem);
                // Only the first entry's reserved byte is checked; a nonzero value rejects the
                // whole directory.
                if (pEnt->bReserved != 0)
                {
                    result = false;
                }
                else
                {
                    MatchIndex = -1;
                    MatchBitCount = 0;
                    NearlyIndex = -1;
                    NearlyWidth = 1000;
                    NearlyHeight = 1000;
                    NearlyBitCount = 0;
                    LargestIndex = -1;
                    LargestWidth = 0;
                    LargestHeight = 0;
                    LargestBitCount = 0;
                    Index = 0;
                    if (0U < Count)
                    {
                        // FileOffset32 is used only to form the header pointer; the range check
                        // that guards it uses the full 64-bit sum.
                        FileOffset32 = (Int32)FileOffset;
                        do
                        {
                            if (IsInRange((UInt64)pEnt[Index].dwImageOffset + FileOffset, (UInt64)sizeof(tagBITMAPINFOHEADER), ByteSize))
                            {
                                pHeader = (tagBITMAPINFOHEADER*)((Int32)pEnt[Index].dwImageOffset + FileOffset32 + pMem);
                                // A PNG image (0x89 "PNG") has no BITMAPINFOHEADER: width -1 passes it over.
                                HeaderWidth = pHeader->biSize == 0x474E5089 ? -1 : pHeader->biWidth;
                                HeaderHeight = pHeader->biHeight / 2;
                                if (HeaderWidth == MyWidth && HeaderHeight == MyHeight)
                                {
                                    if (pHeader->biBitCount > MatchBitCount)
                                    {
                                        MatchBitCount = pHeader->biBitCount;
                                        MatchIndex = Index;
                                    }
                                }
                                if (HeaderWidth > MyWidth && HeaderHeight > MyHeight)
                                {
                                    if (HeaderWidth < NearlyWidth && HeaderHeight < NearlyHeight || HeaderWidth == NearlyWidth && HeaderHeight == NearlyHeight && pHeader->biBitCount > NearlyBitCount)
                                    {
                                        NearlyBitCount = pHeader->biBitCount;
                                        NearlyWidth = HeaderWidth;
                                        NearlyHeight = HeaderHeight;
                                        NearlyIndex = Index;
                                    }
                                }
                                if ((HeaderWidth > LargestWidth && HeaderHeight > LargestHeight) || (HeaderWidth == LargestWidth && HeaderHeight == LargestHeight && pHeader->biBitCount > LargestBitCount))
                                {
                                    LargestBitCount = pHeader->biBitCount;
                                    LargestWidth = HeaderWidth;
                                    LargestHeight = HeaderHeight;
                                    LargestIndex = Index;
                                }
                            }
                            ++Index;
                        }
                        while ((uint)Index < (uint)Count);
                        if (MatchIndex != -1)
                        {
                            return this.SetIconResource(pMem, pEnt[MatchIndex].dwImageSize, (UInt64)pEnt[MatchIndex].dwImageOffset + FileOffset, ByteSize);
                        }
                        if (NearlyIndex != -1)
                        {
                            return this.SetIconResource(pMem, pEnt[NearlyIndex].dwImageSize, (UInt64)pEnt[NearlyIndex].dwImageOffset + FileOffset, ByteSize);
                        }
                        if (LargestIndex != -1)
                        {
                            return this.SetIconResource(pMem, pEnt[LargestIndex].dwImageSize, (UInt64)pEnt[LargestIndex].dwImageOffset + FileOffset, ByteSize);
                        }
                    }
                    // Reached when Count is zero or no entry could be scored. The first entry is
                    // tried, and SetIconResource's own range checks decide the outcome.
                    result = this.SetIconResource(pMem, pEnt->dwImageSize, (UInt64)pEnt->dwImageOffset + FileOffset, ByteSize);
                }
            }
            return result;
        }

        /// <summary>
        /// Makes the same choice as HasIconHeader, but over cursor entries. These are also 16
        /// bytes, with image size and offset in the same places, so the bounds and pointer math
        /// carry over. The hotspot fields are never read, and the chosen image is decoded the same
        /// way as an icon.
        /// </summary>
        private unsafe Boolean HasCursorHeader(byte* pMem, UInt64 FileOffset, UInt16 Count, UInt64 Offset, UInt64 ByteSize)
        {
            CURSORDIRENTRY* pEnt;
            tagBITMAPINFOHEADER* pHeader;
            Boolean result;
            int MatchIndex;
            UInt16 MatchBitCount;
            int NearlyIndex;
            int NearlyWidth;
            int NearlyHeight;
            UInt16 NearlyBitCount;
            int LargestIndex;
            int LargestWidth;
            int LargestHeight;
            UInt16 LargestBitCount;
            int HeaderWidth;
            int HeaderHeight;
            UInt16 Index;
            Int32 FileOffset32;

            if (ByteSize <= (UInt32)(Count * 16) + Offset)
            {
                result = false;
            }
            else
            {
                pEnt = (CURSORDIRENTRY*)(Offset + pMem);
                if (pEnt->bReserved != 0)
                {
                    result = false;
                }
                else
                {
                    MatchIndex = -1;
                    MatchBitCount = 0;
                    NearlyIndex = -1;
                    NearlyWidth = 1000;
                    NearlyHeight = 1000;
                    NearlyBitCount = 0;
                    LargestIndex = -1;
                    LargestWidth = 0;
                    LargestHeight = 0;
                    LargestBitCount = 0;
                    Index = 0;
                    if (0U < Count)
                    {
                        FileOffset32 = (Int32)FileOffset;
                        do
                        {
                            if (IsInRange((UInt64)pEnt[Index].dwImageOffset + FileOffset, (UInt64)sizeof(tagBITMAPINFOHEADER), ByteSize))
                            {
                                pHeader = (tagBITMAPINFOHEADER*)((Int32)pEnt[Index].dwImageOffset + FileOffset32 + pMem);
                                // A PNG image (0x89 "PNG") has no BITMAPINFOHEADER: width -1 passes it over.
                                HeaderWidth = pHeader->biSize == 0x474E5089 ? -1 : pHeader->biWidth;
                                HeaderHeight = pHeader->biHeight / 2;
                                if (HeaderWidth == MyWidth && HeaderHeight == MyHeight)
                                {
                                    if (pHeader->biBitCount > MatchBitCount)
                                    {
                                        MatchBitCount = pHeader->biBitCount;
                                        MatchIndex = Index;
                                    }
                                }
                                if (HeaderWidth > MyWidth && HeaderHeight > MyHeight)
                                {
                                    if (HeaderWidth < NearlyWidth && HeaderHeight < NearlyHeight || HeaderWidth == NearlyWidth && HeaderHeight == NearlyHeight && pHeader->biBitCount > NearlyBitCount)
                                    {
                                        NearlyBitCount = pHeader->biBitCount;
                                        NearlyWidth = HeaderWidth;
                                        NearlyHeight = HeaderHeight;
                                        NearlyIndex = Index;
                                    }
                                }
                                if ((HeaderWidth > LargestWidth && HeaderHeight > LargestHeight) || (HeaderWidth == LargestWidth && HeaderHeight == LargestHeight && pHeader->biBitCount > LargestBitCount))
                                {
                                    LargestBitCount = pHeader->biBitCount;
                                    LargestWidth = HeaderWidth;
                                    LargestHeight = HeaderHeight;
                                    LargestIndex = Index;
                                }
                            }
                            ++Index;
                        }
                        while ((uint)Index < (uint)Count);
                        if (MatchIndex != -1)
                        {
                            return this.SetIconResource(pMem, pEnt[MatchIndex].dwImageSize, (UInt64)pEnt[MatchIndex].dwImageOffset + FileOffset, ByteSize);
                        }
                        if (NearlyIndex != -1)
                        {
                            return this.SetIconResource(pMem, pEnt[NearlyIndex].dwImageSize, (UInt64)pEnt[NearlyIndex].dwImageOffset + FileOffset, ByteSize);
                        }
                        if (LargestIndex != -1)
                        {
                            return this.SetIconResource(pMem, pEnt[LargestIndex].dwImageSize, (UInt64)pEnt[LargestIndex].dwImageOffset + FileOffset, ByteSize);
                        }
                    }
                    result = this.SetIconResource(pMem, pEnt->dwImageSize, (UInt64)pEnt->dwImageOffset + FileOffset, ByteSize);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the 6-byte directory header at Offset and sends type 1 to the icon reader and type
        /// 2 to the cursor reader. The callee gets this Offset as its FileOffset (the base for
        /// image offsets) and the local FileOffset, Offset + 6, as its Offset (where the entries
        /// start). A zero count or a nonzero reserved field returns false; any other type returns
        /// true with no image.
        /// </summary>
        private unsafe Boolean HasIconCursorHeader(byte* pMem, UInt64 Offset, UInt64 ByteSize)
        {
            UInt16 Count;
            Boolean result;
            ICONDIR* pHeader;
            UInt64 FileOffset;

            FileOffset = Offset + 6UL;
            // Only the 6 header bytes are checked here; each callee checks its own entry table.
            if (ByteSize <= FileOffset)
            {
                result = false;
            }
            else
            {
                pHeader = (ICONDIR*)(Offset + pMem);
                if (pHeader->idReserved != 0)
                {
                    result = false;
                }
                else
                {
                    Count = pHeader->idCount;
                    if (Count == 0)
                    {
                        result = false;
                    }
                    else
                    {
                        UInt16 Type = pHeader->idType;
                        if (Type == 1)
                        {
                            return this.HasIconHeader(pMem, Offset, Count, FileOffset, ByteSize);
                        }
                        if (Type == 2)
                        {
                            return this.HasCursorHeader(pMem, Offset, Count, FileOffset, ByteSize);
                        }
                        result = true;
                    }
                }
            }
            return result;
        }

        private unsafe void HasRiffFrame(byte* pMem, UInt64 LastOffset, UInt64 Offset, UInt64 ByteSize)
        {
            if (IsInRange(Offset, 4UL, ByteSize) && *(int*)(Offset + pMem) == 1852793705)
            {
                this.HasIconCursorHeader(pMem, Offset + 8UL, ByteSize);
            }
        }

        private unsafe void HasRiffList(byte* pMem, UInt64 LastOffset, UInt64 Offset, UInt64 ByteSize)
        {
            if (IsInRange(Offset, 8UL, ByteSize) && *(int*)(Offset + pMem) == 1835102822)
            {
                Offset = Offset + 4UL;
                if (*(int*)(Offset + pMem) == 1852793705)
                {
                    this.HasIconCursorHeader(pMem, Offset + 8UL, ByteSize);
                }
            }
        }

        /// <summary>
        /// Walks the top-level chunks that follow the 12-byte file header. Each chunk is an 8-byte
        /// id and size, followed by data padded to an even length. A chunk qualifies when its id,
        /// its list type and its first subchunk id each match a constant; that subchunk's data then
        /// goes to HasIconCursorHeader as an icon directory. Every qualifying chunk that decodes
        /// replaces MyBitmap, so the last one to decode wins.
        /// </summary>
        private unsafe void HasRiffHeader(byte* pMem, UInt64 ByteSize)
        {
            Boolean IsList;
            UInt64 Offset;

            Offset = 12UL;
            do
            {
                unsafe
                {
                    // The walk stops when an 8-byte chunk header would not fit in the buffer.
                    if (!IsInRange(Offset, 8UL, ByteSize))
                    {
                        break;
                    }
                    uint* dw = (uint*)(Offset + pMem);
                    if ((IsList = (*dw == 1414744396)) == true)
                    {
                        Offset = Offset + 8UL;
                        // The list type sits right after the chunk header, the first subchunk's id
                        // follows 4 bytes later, and that subchunk's data begins 8 bytes after its
                        // id.
                        if (IsInRange(Offset, 8UL, ByteSize) && *(int*)(Offset + pMem) == 1835102822)
                        {
                            Offset = Offset + 4UL;
                            if (*(int*)(Offset + pMem) == 1852793705)
                            {
                                this.HasIconCursorHeader(pMem, Offset + 8UL, ByteSize);
                            }
                        }
                        // Goes back to the chunk start so that the size below is read from this
                        // chunk's own header, not from inside the list.
                        Offset = (UInt64)((byte*)dw - pMem);
                    }
                    // The next chunk starts at start + 8 + size, rounded up to even by adding 1
                    // and clearing the low bit. E.g. start 12 and size 21 give 29 + 12 + 1 = 42,
                    // which stays 42; size 20 gives 41, which becomes 40. Unchecked, so a wrapping
                    // size does not throw.
                    UInt64 Next = unchecked(((UInt32)(*(Int32*)(dw + 1) + 8) + Offset + 1UL) >> 1 << 1);
                    // A size that wraps can give a next offset at or before the current one; e.g.
                    // a size field of -8 makes size + 8 zero, so Next equals Offset. Stopping here
                    // keeps the loop from spinning.
                    if (Next <= Offset)
                    {
                        break;
                    }
                    Offset = Next;
                }
            }
            while (Offset < ByteSize);
        }

        /// <summary>
        /// A quick test that the buffer looks like an executable. It needs a two-byte signature at
        /// byte 0 and an NT header position at byte 60 between 0 and 516. At least 265 bytes must
        /// remain from that position, and a four-byte signature must sit there. It decodes nothing.
        /// </summary>
        private unsafe Boolean IsExecute(byte* pMem, UInt64 ByteSize)
        {
            Boolean result;

            if (ByteSize <= 520UL)
            {
                result = false;
            }
            else
            {
                if (*(UInt16*)pMem != 0x5A4D)
                {
                    result = false;
                }
                else
                {
                    UInt32 Offset;
                    int NtHeaderOffset;

                    NtHeaderOffset = *(Int32*)(pMem + 60);
                    if (NtHeaderOffset < 0 || NtHeaderOffset > 516)
                    {
                        result = false;
                    }
                    else
                    {
                        Offset = (UInt32)NtHeaderOffset;
                        if (ByteSize <= Offset + 264U)
                        {
                            result = false;
                        }
                        else
                        {
                            if (*(UInt32*)(NtHeaderOffset + pMem) == 0x00004550U)
                            {
                                result = true;
                            }
                            else
                            {
                                result = false;
                            }
                        }
                    }
                }
            }
            return result;
        }

        private unsafe Boolean IsAnimate(byte* pMem, UInt64 ByteSize)
        {
            Boolean result;

            if (ByteSize <= 56UL)
            {
                result = false;
            }
            else
            {
                if (*(UInt32*)pMem != 0x46464952U)
                {
                    result = false;
                }
                else
                {
                    UInt32 dwSize = *(UInt32*)(pMem + 4);
                    if (dwSize > ByteSize)
                    {
                        result = false;
                    }
                    else
                    {
                        if (*(UInt32*)(pMem + 8) == 1313817409U)
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
            }
            return result;
        }

        private unsafe Boolean IsIcon(byte* pMem, UInt64 ByteSize)
        {
            Boolean result;

            if (ByteSize <= 22UL)
            {
                result = false;
            }
            else
            {
                if (*(UInt16*)pMem != 0)
                {
                    result = false;
                }
                else
                {
                    if (*(UInt16*)(pMem + 4) == 0)
                    {
                        result = false;
                    }
                    else
                    {
                        UInt16 wType = *(UInt16*)(pMem + 2);
                        if (wType != 0 && wType <= 2U)
                        {
                            return true;
                        }
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fits a Width x Height image into NewWidth x NewHeight, keeping its aspect ratio and
        /// centring it along the axis with spare room. A portrait image first tries the full target
        /// height. Otherwise the full target width is tried, and if that is too tall, the full
        /// height is used instead. Products are computed as long, so they cannot overflow int
        /// before the division.
        /// </summary>
        private Rectangle GetImageRect(int Width, int Height, int NewWidth, int NewHeight)
        {
            long ScaledWidth;
            long ScaledHeight;
            long FallbackWidth;
            Rectangle rect;

            if (Width < Height)
            {
                // E.g. 32x64 into 100x100: 32 * 100 / 64 = 50, which fits, giving a 50x100
                // rectangle at x 25.
                ScaledWidth = (long)Width * (long)NewHeight / Height;
                // Keeps very thin images visible: 1x1000 into 10x10 would otherwise get width 0.
                if (ScaledWidth == 0L) ScaledWidth = 1L;
                if (ScaledWidth <= NewWidth)
                {
                    rect = new Rectangle((int)(NewWidth - ScaledWidth) / 2, 0, (int)ScaledWidth, NewHeight);
                    return rect;
                }
            }
            // E.g. 64x32 into 100x100 gives height 50 at y 25. A portrait 32x64 into 20x100 fails
            // the branch above (50 > 20) and ends up here as 20x40 at y 30.
            ScaledHeight = ((long)Height) * NewWidth / Width;
            if (ScaledHeight == 0L) ScaledHeight = 1L;
            if (ScaledHeight <= NewHeight)
            {
                rect = new Rectangle(0, (int)(NewHeight - ScaledHeight) / 2, NewWidth, (int)ScaledHeight);
                return rect;
            }
            // E.g. 64x64 into 200x100: full width would need height 200, so the full height of 100
            // is used, giving width 100 at x 50.
            FallbackWidth = (long)NewHeight * Width / Height;
            if (FallbackWidth == 0L) FallbackWidth = 1L;
            rect = new Rectangle((int)(NewWidth - FallbackWidth) / 2, 0, (int)FallbackWidth, NewHeight);
            return rect;
        }

        /// <summary>
        /// Disposes the held bitmap and clears the icon table. Each Open method calls this first,
        /// so a failed open never leaves an image from an earlier call.
        /// </summary>
        public void Release()
        {
            if (MyBitmap != null) MyBitmap.Dispose();
            MyBitmap = null;
            MyIconCount = 0;
        }

        /// <summary>
        /// Loads an image from an animated cursor held in Memory. The buffer must be over 100 bytes
        /// and start with a fixed four-byte tag. It must declare a size no greater than the buffer
        /// and carry the expected form tag at byte 8; only then does the chunk walk start. Returns
        /// whether an image was decoded.
        /// </summary>
        public unsafe Boolean OpenAniSource(TDMemoryPointer Memory)
        {
            Release();
            if (Memory.pMem == null)
            {
                return false;
            }
            else
            {
                // A negative MyByteSize becomes huge in this copy, but the signed <= 100 test
                // below refuses it first.
                UInt64 ByteSize = (UInt64)Memory.MyByteSize;
                if (Memory.MyByteSize <= 100L)
                {
                    return false;
                }
                else
                {
                    unsafe
                    {
                        uint* dw = (uint*)Memory.pMem;
                        if (ByteSize <= 56UL)
                        {
                            return false;
                        }
                        else
                        {
                            if (*dw != 0x46464952U)
                            {
                                return false;
                            }
                            else
                            {
                                UInt32 dwSize = *(UInt32*)(dw + 1);
                                if (dwSize > ByteSize)
                                {
                                    return false;
                                }
                                else
                                {
                                    if (*(UInt32*)(dw + 2) != 1313817409U)
                                    {
                                        return false;
                                    }
                                    else
                                    {
                                        // The walk returns nothing; success is judged only by
                                        // whether MyBitmap was set.
                                        this.HasRiffHeader(Memory.pMem, ByteSize);
                                        Boolean result;

                                        if (MyBitmap != null)
                                        {
                                            result = true;
                                        }
                                        else
                                        {
                                            result = false;
                                        }
                                        return result;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads an image from an icon or cursor file in Memory. The 6-byte header must have a zero
        /// reserved field, a nonzero count and type 1 or 2; then the whole buffer goes to
        /// HasIconCursorHeader at offset 0.
        /// </summary>
        public unsafe Boolean OpenIconSource(TDMemoryPointer Memory)
        {
            Release();
            if (Memory.pMem == null)
            {
                return false;
            }
            else
            {
                UInt64 ByteSize = (UInt64)Memory.MyByteSize;
                if (Memory.MyByteSize <= 100L)
                {
                    return false;
                }
                else
                {
                    unsafe
                    {
                        ICONDIR* pHeader = (ICONDIR*)Memory.pMem;
                        if (ByteSize <= 22UL)
                        {
                            return false;
                        }
                        else
                        {
                            if (pHeader->idReserved != 0)
                            {
                                return false;
                            }
                            else
                            {
                                if (pHeader->idCount == 0)
                                {
                                    return false;
                                }
                                else
                                {
                                    UInt16 wType = pHeader->idType;
                                    if (wType == 0 || wType > 2)
                                    {
                                        return false;
                                    }
                                    else
                                    {
                                        // The result is not used; success is judged only by
                                        // whether MyBitmap was set.
                                        this.HasIconCursorHeader(Memory.pMem, 0UL, ByteSize);
                                        Boolean result;

                                        if (MyBitmap != null)
                                        {
                                            result = true;
                                        }
                                        else
                                        {
                                            result = false;
                                        }
                                        return result;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads an icon from an executable's resources in Memory. IsExecute gates the walk.
        /// HasDosHeader then follows the headers to the section table and on into the resource
        /// tree, recording icons and decoding one picked through the first icon group. Success is
        /// judged only by MyBitmap being set.
        /// </summary>
        public unsafe Boolean OpenExeSource(TDMemoryPointer Memory)
        {
            Release();
            if (Memory.pMem == null)
            {
                return false;
            }
            else
            {
                UInt64 ByteSize = (UInt64)Memory.MyByteSize;
                if (Memory.MyByteSize <= 520L)
                {
                    return false;
                }
                else
                {
                    if (IsExecute(Memory.pMem, ByteSize) == true)
                    {
                        this.HasDosHeader(Memory.pMem, ByteSize);
                        Boolean result;

                        if (MyBitmap != null)
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                        return result;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the held image into caller memory treated as MemoryHeight rows of MemoryWidth
        /// 32-bit ARGB pixels. The stride is MemoryWidth * 4 bytes, so the block must be at least
        /// that large. The image is scaled with bicubic interpolation into the rectangle from
        /// GetImageRect and blended over existing pixels by the default compositing mode. Pixels
        /// outside that rectangle are left untouched, and the memory stays the caller's.
        /// </summary>
        public unsafe Boolean MakeImage(IntPtr Memory, int MemoryWidth, int MemoryHeight)
        {
            Rectangle image;
            Bitmap bitmap;

            if (Memory.ToPointer() == null)
            {
                return false;
            }
            else
            {
                if (MyBitmap == null)
                {
                    return false;
                }
                else
                {
                    // E.g. a 48x48 image into a 64x32 buffer gives a 32x32 rectangle at x 16.
                    image = GetImageRect(MyBitmap.Width, MyBitmap.Height, MemoryWidth, MemoryHeight);
                    bitmap = new Bitmap(MemoryWidth, MemoryHeight, MemoryWidth << 2, System.Drawing.Imaging.PixelFormat.Format32bppArgb, Memory);
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.DrawImage(MyBitmap, image);
                    }
                    // libgdiplus draws into a copy of caller memory behind a 32-bit ARGB
                    // bitmap; locking the bits writes the drawing back into that memory.
                    bitmap.UnlockBits(bitmap.LockBits(new Rectangle(0, 0, MemoryWidth, MemoryHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// A disposing value of true comes from Dispose() and disposes the bitmap; false is the
        /// finalizer path, which only drops references.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                Release();
            }
            else
            {
                this.ReleaseIcon();
            }
        }

        /// <summary>
        /// Suppressing finalization after Release means the finalizer never runs on an object that
        /// has already been disposed.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Windows user32 calls used by SetIconResource: one builds a native icon from raw image
        /// bytes and the other frees it.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            public static extern unsafe IntPtr CreateIconFromResourceEx(byte* pbIconBits, UInt32 cbIconBits, int fIcon, UInt32 dwVersion, int cxDesired, int cyDesired, UInt32 uFlags);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern Boolean DestroyIcon(IntPtr hIcon);
        }

        /// <summary>
        /// 40-byte image header laid out in file order, so a pointer into the buffer can be cast to
        /// it. Its size is the minimum room checked before any image header is read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct tagBITMAPINFOHEADER
        {
            public UInt32 biSize;
            public Int32 biWidth;
            public Int32 biHeight;
            public UInt16 biPlanes;
            public UInt16 biBitCount;
            public UInt32 biCompression;
            public UInt32 biSizeImage;
            public Int32 biXPelsPerMeter;
            public Int32 biYPelsPerMeter;
            public UInt32 biClrUsed;
            public UInt32 biClrImportant;
        }

        /// <summary>
        /// 6-byte header at the start of an icon or cursor directory; idType 1 selects icon entries
        /// and 2 selects cursor entries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ICONDIR
        {
            public UInt16 idReserved;
            public UInt16 idType;
            public UInt16 idCount;
        }

        /// <summary>
        /// 16 bytes per entry, matching the Count * 16 bound. Only bReserved, dwImageSize and
        /// dwImageOffset are read; the image size is taken from the image's own header instead of
        /// bWidth and bHeight.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ICONDIRENTRY
        {
            public Byte bWidth;
            public Byte bHeight;
            public Byte bColorCount;
            public Byte bReserved;
            public UInt16 wPlanes;
            public UInt16 wBitCount;
            public UInt32 dwImageSize;
            public UInt32 dwImageOffset;
        }

        /// <summary>
        /// Same 16-byte shape as ICONDIRENTRY, with hotspot values where that entry has planes and
        /// bit count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CURSORDIRENTRY
        {
            public Byte bWidth;
            public Byte bHeight;
            public Byte bColorCount;
            public Byte bReserved;
            public UInt16 wXHotspot;
            public UInt16 wYHotspot;
            public UInt32 dwImageSize;
            public UInt32 dwImageOffset;
        }

        /// <summary>
        /// 20 bytes; together with the 4-byte signature it makes up the 24 that HasImageHeader
        /// adds.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct _IMAGE_FILE_HEADER
        {
            public UInt16 Machine;
            public UInt16 NumberOfSections;
            public UInt32 TimeDateStamp;
            public UInt32 PointerToSymbolTable;
            public UInt32 NumberOfSymbols;
            public UInt16 SizeOfOptionalHeader;
            public UInt16 Characteristics;
        }

        /// <summary>
        /// Declares only the leading Magic field. The real header length comes from
        /// SizeOfOptionalHeader, so this struct is never used for sizing.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct _IMAGE_OPTIONAL_HEADER
        {
            public UInt16 Magic;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct _IMAGE_NT_HEADERS
        {
            public UInt32 Signature;
            public _IMAGE_FILE_HEADER FileHeader;
            public _IMAGE_OPTIONAL_HEADER OptionalHeader;
        }

        /// <summary>
        /// 40 bytes, matching the Count * 40 bound; Name is read as one 64-bit value when looking
        /// up the section.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct _IMAGE_SECTION_HEADER
        {
            public UInt64 Name;
            public UInt32 VirtualSize;
            public UInt32 VirtualAddress;
            public UInt32 SizeOfRawData;
            public UInt32 PointerToRawData;
            public UInt32 PointerToRelocations;
            public UInt32 PointerToLinenumbers;
            public UInt16 NumberOfRelocations;
            public UInt16 NumberOfLinenumbers;
            public UInt32 Characteristics;
        }

        /// <summary>
        /// 16-byte directory header with its 8-byte entries directly after it, which the + 16 and
        /// EntryCount &lt;&lt; 3 bounds rely on.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct _IMAGE_RESOURCE_DIRECTORY
        {
            public UInt32 Characteristics;
            public UInt32 TimeDateStamp;
            public UInt16 MajorVersion;
            public UInt16 MinorVersion;
            public UInt16 NumberOfNamedEntries;
            public UInt16 NumberOfIdEntries;
        }

        /// <summary>
        /// The high bit of Name marks a string name, and the high bit of OffsetToData marks a
        /// subdirectory. The low 31 bits of OffsetToData count from the resource section start.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct _IMAGE_RESOURCE_DIRECTORY_ENTRY
        {
            public UInt32 Name;
            public UInt32 OffsetToData;
        }

        /// <summary>
        /// 16-byte leaf whose OffsetToData is an address in the loaded image, not a position in the
        /// file, which is why HasResourceDirectory converts it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct _IMAGE_RESOURCE_DATA_ENTRY
        {
            public UInt32 OffsetToData;
            public UInt32 Size;
            public UInt32 CodePage;
            public UInt32 Reserved;
        }
    }
}
