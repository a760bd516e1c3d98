/*
 * Parses the start of an audio file held in memory and copies out what it finds: an ID3v2 tag
 * followed by an MPEG frame header, a bare MPEG frame header, a RIFF container, or an ASF header.
 * It extracts text tags, an embedded picture and format details, and on request keeps unrecognised
 * items as raw bytes. OpenSource first calls Release to reset every parsed field, then picks one
 * format by its leading bytes. It hands offsets and end bounds to the matching private readers,
 * which write into the shared My... fields and set MyHasError when a length runs past its bound.
 * The Use... flags must be set before OpenSource, because the readers consult them to decide what
 * to extract, and Release leaves them as they are. Every string, picture and extra item is copied
 * out of the buffer, so the MakeImage methods can later draw the stored picture into a caller's
 * 32-bit ARGB pixel buffer after the source memory is gone.
 */
namespace ZendeLor 
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Text;
    using System.Drawing.Imaging;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    
    public unsafe partial class TDAudioThumbnail : IDisposable
    {
        /// <summary>
        /// When true, each reader adds the items it does not map to a named property to
        /// MyInfoExtraList; change it only through UseInfoExtra, so that the list exists whenever
        /// this is true.
        /// </summary>
        private bool MyUseInfoExtra;
        /// <summary>
        /// Native bitmap pointer; Release calls its Release and then sets it to null, so a second
        /// Release does not call it again.
        /// </summary>
        private unsafe ID2D1Bitmap* pBitmap;
        /// <summary>
        /// Null while UseInfoExtra is off; otherwise a list that Release empties but keeps, so one
        /// instance can be reused across several OpenSource calls.
        /// </summary>
        private List<TDAudioInfoExtra> MyInfoExtraList;
        
        /* Common */
        private bool MyHasError;
        /// <summary>
        /// Set by any reader that meets a size running past its bound, a rejected frame header or a
        /// picture that fails to decode; only Release resets it, and OpenSource calls Release
        /// first, so it describes the last open only.
        /// </summary>
        public bool HasError
        {
            // MarshalAs U1 makes the bool cross an interop boundary as a single byte; every bool
            // member of the class uses the same pattern.
            [return: MarshalAs(UnmanagedType.U1)] get { return MyHasError; }
            [param: MarshalAs(UnmanagedType.U1)] set { MyHasError = value; }
        }

        private bool MyUseImage;
        /// <summary>
        /// Read by the APIC branch of GetID3Header and the WM/Picture branch of
        /// GetAsfExtendedContentDescription; when false the picture bytes are stepped over and
        /// Image stays null.
        /// </summary>
        public bool UseImage
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return MyUseImage; }
            [param: MarshalAs(UnmanagedType.U1)] set { MyUseImage = value; }
        }

        private bool MyUseInfoText;
        /// <summary>
        /// Gates the text readers: ID3 text frames, the ASF content description and extended text
        /// items, and the RIFF list chunk. The parameterless constructor turns it on.
        /// </summary>
        public bool UseInfoText
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return MyUseInfoText; }
            [param: MarshalAs(UnmanagedType.U1)] set { MyUseInfoText = value; }
        }

        private bool MyUseInfoAudio;
        /// <summary>
        /// Gates reading of the RIFF format chunk into the audio fields; it is false after both
        /// constructors, so it must be set before OpenSource for HasInfoAudio to become true.
        /// </summary>
        public bool UseInfoAudio
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return MyUseInfoAudio; }
            [param: MarshalAs(UnmanagedType.U1)] set { MyUseInfoAudio = value; }
        }

        public bool UseInfoExtra
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return MyUseInfoExtra; }
            [param: MarshalAs(UnmanagedType.U1)] set 
            {
                // Only a real change touches the list: turning it on creates an empty list, and
                // turning it off drops the list together with its collected items. Setting the
                // same value again keeps the list and its contents.
                if (MyUseInfoExtra != value) // Changed?
                {
                    if (value) MyInfoExtraList = new List<TDAudioInfoExtra>();
                    else MyInfoExtraList = null;
                    MyUseInfoExtra = value;
                }
            }
        }

        private bool MyUseInfoHeader;
        /// <summary>
        /// When false, IsID3Header still checks the tag and returns its size, but leaves
        /// HasID3v2TagHeader and the version, revision, flags and size fields at their reset
        /// values.
        /// </summary>
        public bool UseInfoHeader
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return MyUseInfoHeader; }
            [param: MarshalAs(UnmanagedType.U1)] set { MyUseInfoHeader = value; }
        }

        /* Text Data */
        private bool MyHasInfoText;
        /// <summary>
        /// Set by the text readers when a text is longer than its terminator; the ASF extended
        /// reader also sets it for any item whose name is longer than that, so it can be true
        /// without any named text property being filled.
        /// </summary>
        public bool HasInfoText
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return MyHasInfoText; }
            [param: MarshalAs(UnmanagedType.U1)] set { MyHasInfoText = value; }
        }

        private string MyArtist;
        public string Artist
        {
            get { return MyArtist; }
            set { MyArtist = value; }
        }

        private string MyBand;
        public string Band
        {
            get { return MyBand; }
            set { MyBand = value; }
        }

        private string MyGenre;
        public string Genre
        {
            get { return MyGenre; }
            set { MyGenre = value; }
        }

        private string MyTitle;
        public string Title
        {
            get { return MyTitle; }
            set { MyTitle = value; }
        }

        private string MyAlbum;
        public string Album
        {
            get { return MyAlbum; }
            set { MyAlbum = value; }
        }

        private string MyNumber;
        public string Number
        {
            get { return MyNumber; }
            set { MyNumber = value; }
        }

        private string MyYear;
        public string Year
        {
            get { return MyYear; }
            set { MyYear = value; }
        }

        private string MyCopyright;
        public string Copyright
        {
            get { return MyCopyright; }
            set { MyCopyright = value; }
        }

        private Bitmap MyImage;
        /// <summary>
        /// Owned by this object: Release disposes it, so a caller that needs the Bitmap after the
        /// next OpenSource or Release must copy it first.
        /// </summary>
        public Bitmap Image
        {
            get { return MyImage; }
            set { MyImage = value; }
        }

        private string MyImageMIME;
        public string ImageMIME
        {
            get { return MyImageMIME; }
            set { MyImageMIME = value; }
        }

        private string MyImageDescription;
        public string ImageDescription
        {
            get { return MyImageDescription; }
            set { MyImageDescription = value; }
        }

        /// <summary>
        /// Filled from the picture-type byte of an ID3 APIC frame or an ASF picture, cast directly
        /// from that byte; Release sets it back to Other.
        /// </summary>
        private TDAudioImageType MyImageType;
        public TDAudioImageType ImageType
        {
            get { return MyImageType; }
            set { MyImageType = value; }
        }

        /// <summary>
        /// Null unless UseInfoExtra is on; entries are appended in the order the items appear in
        /// the data, and each holds its own copy of the bytes.
        /// </summary>
        public List<TDAudioInfoExtra> InfoExtraList
        {
            get { return MyInfoExtraList; }
        }

        /* MP3 */
        private bool MyHasMP3SyncWord;
        /// <summary>
        /// True when the four bytes read by GetMP3Header start with twelve set bits; it stays true
        /// even when the rest of that header is then rejected.
        /// </summary>
        public bool HasMP3SyncWord
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return MyHasMP3SyncWord; }
            [param: MarshalAs(UnmanagedType.U1)] set { MyHasMP3SyncWord = value; }
        }

        private TDMP3Mpeg MyMP3Mpeg;
        /// <summary>
        /// The MPEG fields keep the masked header bits in place instead of shifting them down, so
        /// each enum value equals the raw bits; for example, layer bits 01 are stored as
        /// 0x00020000.
        /// </summary>
        public TDMP3Mpeg MP3Mpeg
        {
            get { return MyMP3Mpeg; }
            set { MyMP3Mpeg = value; }
        }

        private TDMP3Layer MyMP3Layer;
        public TDMP3Layer MP3Layer
        {
            get { return MyMP3Layer; }
            set { MyMP3Layer = value; }
        }

        private bool MyMP3ProtectedByCRC;
        public bool MP3ProtectedByCRC
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return MyMP3ProtectedByCRC; }
            [param: MarshalAs(UnmanagedType.U1)] set { MyMP3ProtectedByCRC = value; }
        }

        private TDMP3Mode MyMP3Mode;
        public TDMP3Mode MP3Mode
        {
            get { return MyMP3Mode; }
            set { MyMP3Mode = value; }
        }

        private TDMP3BitRateMpeg1 MyMP3BitRateMpeg1;
        /// <summary>
        /// The same four bit-rate bits are stored here and in MP3BitRateMpeg2, each cast to its own
        /// enum.
        /// </summary>
        public TDMP3BitRateMpeg1 MP3BitRateMpeg1
        {
            get { return MyMP3BitRateMpeg1; }
            set { MyMP3BitRateMpeg1 = value; }
        }

        private TDMP3BitRateMpeg2 MyMP3BitRateMpeg2;
        public TDMP3BitRateMpeg2 MP3BitRateMpeg2 
        {
            get { return MyMP3BitRateMpeg2; }
            set { MyMP3BitRateMpeg2 = value; }
        }

        private TDMP3SampleFreq MyMP3SampleFreq;
        public TDMP3SampleFreq MP3SampleFreq
        {
            get { return MyMP3SampleFreq; }
            set { MyMP3SampleFreq = value; }
        }

        private bool MyMP3Copyright;
        public bool MP3Copyright
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return MyMP3Copyright; }
            [param: MarshalAs(UnmanagedType.U1)] set { MyMP3Copyright = value; }
        }

        private TDMP3Orginal MyMP3Orginal;
        public TDMP3Orginal MP3Orginal
        {
            get { return MyMP3Orginal; }
            set { MyMP3Orginal = value; }
        }

        /* Audio Format Header */
        private TDAudioHeaderType MyAudioHeaderType;
        /// <summary>
        /// Records which of the four branches of OpenSource matched; it is Unknown after Release or
        /// a failed open.
        /// </summary>
        public TDAudioHeaderType AudioHeaderType
        {
            get { return MyAudioHeaderType; }
            set { MyAudioHeaderType = value; }
        }

        private bool MyHasID3v2TagHeader;
        public bool HasID3v2TagHeader
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return MyHasID3v2TagHeader; }
            [param: MarshalAs(UnmanagedType.U1)] set { MyHasID3v2TagHeader = value; }
        }

        private uint MyID3v2TagHeaderSize;
        /// <summary>
        /// Holds the syncsafe-decoded tag size, which excludes the ten-byte tag header, so the
        /// first byte after the tag lies at this value plus ten.
        /// </summary>
        public uint ID3v2TagHeaderSize
        {
            get { return MyID3v2TagHeaderSize; }
            set { MyID3v2TagHeaderSize = value; }
        }

        private byte MyID3v2TagVersion;
        public byte ID3v2TagVersion
        {
            get { return MyID3v2TagVersion; }
            set { MyID3v2TagVersion = value; }
        }

        private byte MyID3v2TagRevision;
        public byte ID3v2TagRevision
        {
            get { return MyID3v2TagRevision; }
            set { MyID3v2TagRevision = value; }
        }

        private byte MyID3v2TagFlags;
        public byte ID3v2TagFlags
        {
            get { return MyID3v2TagFlags; }
            set { MyID3v2TagFlags = value; }
        }

        private bool MyHasRiffHeader;
        /// <summary>
        /// Set by IsRiffHeader once the size and form-type checks pass, before any chunk is read.
        /// </summary>
        public bool HasRiffHeader
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return MyHasRiffHeader; }
            [param: MarshalAs(UnmanagedType.U1)] set { MyHasRiffHeader = value; }
        }

        private bool MyHasRiffInfoText;
        /// <summary>
        /// Holds the result of GetRiffInfo, which is true even for an empty list and false on a
        /// zero-sized or overrunning sub-chunk.
        /// </summary>
        public bool HasRiffInfoText
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return MyHasRiffInfoText; }
            [param: MarshalAs(UnmanagedType.U1)] set { MyHasRiffInfoText = value; }
        }

        private bool MyHasInfoAudio;
        /// <summary>
        /// True once a format chunk of at least 16 bytes has been read; the six audio fields below
        /// carry meaning only then.
        /// </summary>
        public bool HasInfoAudio
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return MyHasInfoAudio; }
            [param: MarshalAs(UnmanagedType.U1)] set { MyHasInfoAudio = value; }
        }

        private ushort MyAudioFormat;
        public ushort AudioFormat
        {
            get { return MyAudioFormat; }
            set { MyAudioFormat = value; }
        }

        private ushort MyNumChannels;
        public ushort NumChannels
        {
            get { return MyNumChannels; }
            set { MyNumChannels = value; }
        }

        private uint MySampleRate;
        public uint SampleRate
        {
            get { return MySampleRate; }
            set { MySampleRate = value; }
        }

        private uint MyByteRate;
        public uint ByteRate
        {
            get { return MyByteRate; }
            set { MyByteRate = value; }
        }

        private ushort MyBlockAlign;
        public ushort BlockAlign
        {
            get { return MyBlockAlign; }
            set { MyBlockAlign = value; }
        }

        private ushort MyBitsPerSample;
        public ushort BitsPerSample
        {
            get { return MyBitsPerSample; }
            set { MyBitsPerSample = value; }
        }

        private bool MyHasAsfHeader;
        /// <summary>
        /// Set as soon as the leading GUID matches; the two content flags follow only when their
        /// objects' sizes fit inside the header.
        /// </summary>
        public bool HasAsfHeader
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return MyHasAsfHeader; }
            [param: MarshalAs(UnmanagedType.U1)] set { MyHasAsfHeader = value; }
        }

        private bool MyHasAsfContent;
        public bool HasAsfContent
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return MyHasAsfContent; }
            [param: MarshalAs(UnmanagedType.U1)] set { MyHasAsfContent = value; }
        }

        private bool MyHasAsfExtendedContent;
        public bool HasAsfExtendedContent
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return MyHasAsfExtendedContent; }
            [param: MarshalAs(UnmanagedType.U1)] set { MyHasAsfExtendedContent = value; }
        }

        /* Construction */
        public TDAudioThumbnail([MarshalAs(UnmanagedType.U1)] bool UseImage, [MarshalAs(UnmanagedType.U1)] bool UseInfoText)
        {
            // Only picture and text reading are chosen here; audio, header and extra reading stay
            // off until their properties are set.
            this.MyUseImage = UseImage;
            this.MyUseInfoText = UseInfoText;
        }
        
        public TDAudioThumbnail()
        {
            // The default instance reads pictures and text, but not the audio format, the ID3
            // header details or extra items.
            MyUseImage = true;
            MyUseInfoText = true;
        }

        /* Destruction */
        ~TDAudioThumbnail()
        {
            // Finalizer path: frees the native bitmap and disposes the picture when Dispose was
            // never called.
            Release();
        }

        /* Release: clears what an open set (not the Use... settings) */
        public unsafe void Release()
        {
            // Called at the start of both OpenSource overloads and again when no format matched,
            // so that no value from a previous file survives into the next result.
            if (pBitmap != null) { pBitmap->Release(); pBitmap = null; }
            if (MyImage != null) { MyImage.Dispose(); MyImage = null; }
            // Cleared rather than set to null: the list must exist while MyUseInfoExtra is true,
            // because the readers add to it without a null check.
            if (MyInfoExtraList != null) MyInfoExtraList.Clear();
            MyHasError = false; MyHasInfoText = false;
            MyArtist = MyBand = MyGenre = MyTitle = MyAlbum = MyNumber = MyYear = MyCopyright = null;
            MyImageMIME = MyImageDescription = null; MyImageType = TDAudioImageType.Other;
            MyHasMP3SyncWord = false; MyMP3Mpeg = 0; MyMP3Layer = 0; MyMP3ProtectedByCRC = false; MyMP3Mode = 0;
            MyMP3BitRateMpeg1 = 0; MyMP3BitRateMpeg2 = 0; MyMP3SampleFreq = 0; MyMP3Copyright = false; MyMP3Orginal = 0;
            MyAudioHeaderType = TDAudioHeaderType.Unknown;
            MyHasID3v2TagHeader = false; MyID3v2TagHeaderSize = 0; MyID3v2TagVersion = MyID3v2TagRevision = MyID3v2TagFlags = 0;
            MyHasRiffHeader = MyHasRiffInfoText = MyHasInfoAudio = false;
            MyAudioFormat = MyNumChannels = MyBlockAlign = MyBitsPerSample = 0; MySampleRate = MyByteRate = 0;
            MyHasAsfHeader = MyHasAsfContent = MyHasAsfExtendedContent = false;
        }

        /* Open */
        private static readonly Guid AsfHeaderID = new Guid("75B22630-668E-11CF-A6D9-00AA0062CE6C");
        /// <summary>
        /// Each GUID is compared against 16 buffer bytes read as a Guid. AsfHeaderID must match at
        /// offset 0; the other two identify child objects inside the header.
        /// </summary>
        private static readonly Guid AsfContentID = new Guid("75B22633-668E-11CF-A6D9-00AA0062CE6C");
        private static readonly Guid AsfExtendedContentID = new Guid("D2D0A440-E307-11D2-97F0-00A0C95EA850");

        /// <summary>
        /// Loads the whole file into native memory, parses it through the memory overload, and
        /// frees the buffer before returning; this works because the parse copies out everything it
        /// keeps. A failed load returns false after Release has already cleared the previous state.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool OpenSource(string FilePath)
        {
            Release();
            long ByteSize = 0;
            // LoadFile returns a native buffer and fills in ByteSize, which then bounds every read
            // in the memory overload.
            byte* p = TDFileMemory.LoadFile(FilePath, ref ByteSize);
            if (p == null) return false;
            bool b = OpenSource(new TDMemoryPointer(p, ByteSize));
            // Freed on success and failure alike, once the memory overload has returned.
            CRuntime.free(p);
            return b;
        }

        /// <summary>
        /// Reads an ID3v2 tag and the MPEG frame header after it, a bare MPEG frame header, a RIFF
        /// WAVE file's fmt and INFO chunks, or an ASF header's content descriptions. Returns whether
        /// the data was one of them; HasError tells of a damaged part.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool OpenSource(TDMemoryPointer Memory)
        {
            // Release comes first, so that a buffer which matches no format still leaves the
            // object empty instead of describing the previous file.
            Release();
            byte* pMem = Memory.pMem;
            ulong ByteSize = (ulong)Memory.MyByteSize;
            if (pMem == null) return false;
            uint HeaderSize = 0;
            // The format tests form one else-if chain, so a buffer starting with the three ID3
            // letters whose tag header fails IsID3Header is rejected outright and never retried as
            // a bare MPEG frame. ByteSize > 10 ensures the ten-byte tag header can be read.
            if ((ByteSize > 10) && (pMem[0] == 'I') && (pMem[1] == 'D') && (pMem[2] == '3'))
            {
                if (IsID3Header(pMem, 3, ByteSize, ref HeaderSize))
                {
                    MyAudioHeaderType = TDAudioHeaderType.ID3;
                    // Frames are read from byte 10, just after the tag header, up to HeaderSize +
                    // 10. OpenSource returns true whatever the two readers return, so damage shows
                    // only in HasError.
                    GetID3Header(pMem, 10, HeaderSize + 10);
                    // IsID3Header demands tagSize + 14 < ByteSize, so the four bytes read here
                    // exist. For example, a 100-byte tag needs at least 115 bytes in all, and
                    // bytes 110 to 113 are then inside the buffer.
                    GetMP3Header(pMem, HeaderSize + 10UL);
                    return true;
                }
            }
            else if ((ByteSize > 12) && (*(uint*)pMem == 0x46464952) && IsRiffHeader(pMem, 4, ByteSize))
            {
                /* RIFF */
                MyAudioHeaderType = TDAudioHeaderType.Riff;
                // Chunks are walked from offset 12, past the RIFF id, size and form type, up to
                // the end of the buffer.
                GetRiffHeader(pMem, 12, ByteSize);
                return true;
            }
            else if ((ByteSize > 30) && (*(Guid*)pMem == AsfHeaderID))
            {
                MyAudioHeaderType = TDAudioHeaderType.Asf;
                MyHasAsfHeader = true;
                // The header object's own 64-bit size, at byte 16, limits the child walk; taking
                // the minimum with ByteSize keeps a declared size larger than the buffer from
                // moving reads beyond it.
                ulong HeaderEnd = Math.Min(*(ulong*)(pMem + 16), ByteSize);
                // Children start at byte 30: after the 16-byte GUID, the 8-byte size and six more
                // bytes of header fields.
                ulong Offset = 30;
                // Each child needs at least 24 bytes for its GUID and size, so the loop stops when
                // fewer remain.
                while (Offset + 24 <= HeaderEnd)
                {
                    ulong ObjectSize = *(ulong*)(pMem + Offset + 16);
                    // A child size below 24 would not advance past the child's own fields, and one
                    // beyond HeaderEnd would overrun. Either ends the walk with HasError set,
                    // while values already read are kept and true is still returned. HeaderEnd -
                    // Offset cannot wrap, because the loop test keeps Offset + 24 at or below
                    // HeaderEnd.
                    if ((ObjectSize < 24) || (ObjectSize > HeaderEnd - Offset)) { MyHasError = true; break; }
                    Guid ID = *(Guid*)(pMem + Offset);
                    // The content description is skipped entirely when text is off, while the
                    // extended object is always visited, because it also carries the picture and
                    // the extra items.
                    if (ID == AsfContentID) { if (MyUseInfoText) GetAsfContentDescription(pMem, Offset, HeaderEnd); }
                    else if (ID == AsfExtendedContentID) GetAsfExtendedContentDescription(pMem, Offset, HeaderEnd);
                    Offset = Offset + ObjectSize;
                }
                return true;
            }
            else if ((ByteSize >= 4) && GetMP3Header(pMem, 0))
            {
                // Reached only when no container matched and the first four bytes form a valid
                // MPEG frame header; GetMP3Header has already filled the MP3 fields.
                MyAudioHeaderType = TDAudioHeaderType.MP3;
                return true;
            }
            // A rejected MPEG header may have set HasMP3SyncWord or HasError; this second Release
            // clears them, so a false result leaves no partial state.
            Release();
            return false;
        }

        /* Private functions */
        private unsafe string GetAsfText(byte* pMem, ulong Offset, uint Size)
        {
            // Size counts the bytes of a UTF-16 string including its two-byte terminator, so a
            // Size of 10 yields (10 >> 1) - 1 = 4 characters. A Size of 2 or less holds only the
            // terminator and reads as empty, and an odd Size loses its last byte in the shift.
            if (Size <= 2) return string.Empty;
            MyHasInfoText = true;
            return new string((char*)(Offset + pMem), 0, (int)(Size >> 1) - 1);
        }
        
        /// <summary>
        /// Reads an ASF picture value in order: a picture-type byte, a 4-byte data length, a
        /// zero-terminated UTF-16 MIME string, a zero-terminated UTF-16 description, then the image
        /// bytes, which are decoded into MyImage. A length running past Offset + Size, or any
        /// exception while decoding, sets HasError and returns false; the MIME type and description
        /// read up to that point stay set.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool GetAsfImage(byte* pMem, ulong Offset, uint Size)
        {
            try
            {
                // Five bytes cover the type byte and the length field; anything shorter cannot
                // hold a picture header.
                if (Size < 5) { MyHasError = true; return false; }
                ulong End = Offset + Size;
                byte* pos = pMem + Offset;
		        /* image type? */
		        MyImageType = (TDAudioImageType)(*pos);
		        /* byteCount */
		        uint byteCount = *(uint*)(pos + 1); Offset = Offset + 5;
		        /* Type */
		        int typeLength = GetAsfStringLength(Offset + pMem, End - Offset);
		        // GetAsfStringLength searches only up to End, so a MIME string without a
		        // terminator comes back as -1 instead of being read beyond the value.
		        if (typeLength < 0) { MyHasError = true; return false; }
		        string type = new string((char*)(Offset + pMem), 0, typeLength);
		        // Advancing by length * 2 + 2 steps over the characters and the two-byte
		        // terminator; for "image/png" that is 9 * 2 + 2 = 20 bytes.
		        MyImageMIME = type; Offset = Offset + (ulong)(type.Length * 2 + 2);
		        /* description */
		        int descriptionLength = GetAsfStringLength(Offset + pMem, End - Offset);
		        if (descriptionLength < 0) { MyHasError = true; return false; }
		        string description = new string((char*)(Offset + pMem), 0, descriptionLength);
		        MyImageDescription = description; Offset = Offset + (ulong)(description.Length * 2 + 2);
		        /* image data (bitmap from memory) */
		        if ((byteCount >= Size) || ((ulong)byteCount > (End - Offset))) { MyHasError = true; return false; }
		        // The image bytes are copied into a managed array before decoding, so the bitmap
		        // does not depend on the native buffer, which the string overload of OpenSource
		        // frees after parsing.
		        byte[] bytes = new byte[byteCount];
		        Marshal.Copy(new IntPtr(Offset + pMem), bytes, 0, (int)byteCount);
		        MemoryStream memStream = new MemoryStream(bytes, 0, (int)byteCount);
		        MyImage = new Bitmap(memStream);
            }
            catch (Exception e)
            {
                MyHasError = true;
                return false; 
            }
            return true;
        }

        /// <summary>
        /// Scans two bytes at a time for a zero UTF-16 unit and returns the number of characters
        /// before it, or -1 when no unit lies wholly within Limit bytes. With Limit 8 and a zero
        /// unit at byte 4 the result is 2; with Limit 1 no unit fits, so -1 is returned.
        /// </summary>
        private static unsafe int GetAsfStringLength(byte* p, ulong Limit)
        {
            for (ulong n = 0; (n + 1) < Limit; n = n + 2)
            {
                if (*(char*)(p + n) == 0) return (int)(n >> 1);
            }
            return -1;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool GetAsfContentDescription(byte* pMem, ulong Offset, ulong HeaderEnd)
        {
            ASFCONTENT* pContent = (ASFCONTENT*)(Offset + pMem);
            // ContentEnd, the object's end inside the buffer, bounds the sum of the string lengths
            // below.
            ulong ContentEnd = (ulong)pContent->ObjectSize + Offset;
            if (ContentEnd > HeaderEnd) { MyHasError = true; return false; }
            // 34 is where the first string starts: the 24-byte object header plus the five length
            // fields.
            Offset = Offset + 34;
            // The lengths are widened to ulong before adding, so the sum cannot wrap.
            if (((ulong)pContent->TitleSize + (ulong)pContent->AuthorSize + (ulong)pContent->CopyrightSize + (ulong)pContent->DescriptionSize + (ulong)pContent->RatingSize + Offset) > ContentEnd) 
            { MyHasError = true; return false; }
            // Lengths are in bytes and include the two-byte terminator, so (size >> 1) - 1 is the
            // character count; a 12-byte title becomes 5 characters.
            if (pContent->TitleSize <= 2) MyTitle = string.Empty;
            else
            {
                MyHasInfoText = true;
                MyTitle = new string((char*)(Offset + pMem), 0, (pContent->TitleSize >> 1) - 1);
            }
            // Each string is skipped by its full byte length whether or not it was read, which
            // keeps the next string's start correct.
            Offset = Offset + pContent->TitleSize;
            if (pContent->AuthorSize <= 2) MyArtist = string.Empty;
            else
            {
                MyHasInfoText = true;
                MyArtist = new string((char*)(Offset + pMem), 0, (pContent->AuthorSize >> 1) - 1);
            }
            Offset = Offset + pContent->AuthorSize;
            if (pContent->CopyrightSize <= 2) MyCopyright = string.Empty;
            else
            {
                MyHasInfoText = true;
                MyCopyright = new string((char*)(Offset + pMem), 0, (pContent->CopyrightSize >> 1) - 1);
            }
            MyHasAsfContent = true;
            return true;
        }
        
        /// <summary>
        /// Walks the descriptor list of the extended content object: a 16-bit count, then for each
        /// item a name length, the UTF-16 name, a 16-bit data type, a 16-bit data length and the
        /// data. Known WM/ text names fill the text properties and WM/Picture fills the image.
        /// Anything else becomes an extra item, with its name, offset and a copy of its bytes, when
        /// UseInfoExtra is on. The first length that runs past the object end sets HasError and
        /// stops the walk, keeping what was already read.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool GetAsfExtendedContentDescription(byte* pMem, ulong Offset, ulong HeaderEnd)
        {
            ulong ObjectSize = *(ulong*)(pMem + Offset + 16);
            // The first test catches sizes so large that Offset + ObjectSize could wrap.
            if ((ObjectSize > HeaderEnd) || ((Offset + ObjectSize) > HeaderEnd)) { MyHasError = true; return false; }
            ulong ObjectEnd = Offset + ObjectSize;
            // Set before the items are read, so it stays true even if a later item fails.
            MyHasAsfExtendedContent = true;
            Offset = (Offset + 24);
            if ((Offset + 2) > ObjectEnd) { MyHasError = true; return false; }
            /* Anzahl der Elemente */
            ushort Count = *(ushort*)(Offset + pMem); Offset = Offset + 2;
            ushort nameSize; ushort dataSize; ushort dataType;
            string name;
            bool handled;
            byte[] bytes;
            for (ushort i = 0; i < Count; i++)
            {
                /* Namenlaenge */
                if ((Offset + 2) > ObjectEnd) { MyHasError = true; return false; }
                nameSize = *(ushort*)(Offset + pMem); Offset = Offset + 2;
                // The check adds 4 for the type and length words after the name, so both can be
                // read without another bound check.
                if (((ulong)nameSize + 4 + Offset) > ObjectEnd) { MyHasError = true; return false; }
                if (nameSize <= 2) name = string.Empty;
                else
                {
                    MyHasInfoText = true;
                    name = new string((char*)(Offset + pMem), 0, (nameSize >> 1) - 1);
                }
                // The name is skipped by its declared byte length even when it was read as empty.
                Offset = (Offset + nameSize);
                /* Datenelement */
                byte* pSource = pMem + Offset;
                dataType = *(ushort*)pSource;
                dataSize = *(ushort*)(pSource + 2); Offset = Offset + 4;
                if (((ulong)dataSize + Offset) > ObjectEnd) { MyHasError = true; return false; }
                handled = false;
                // Names start with "WM/", so the fourth character picks the group. A nameSize of
                // at least 14 gives (14 >> 1) - 1 = 6 characters, enough for name[3] to exist.
                // Only data type 0 is read as text here.
                if ((nameSize >= 14) && (dataType == 0))
                {
                    switch (name[3])
                    {
                        case 'A':
                            if (name == "WM/AlbumTitle")
                            {
                                // The item counts as handled even when text is off, so it is then
                                // neither read nor added as an extra item.
                                if (MyUseInfoText) MyAlbum = GetAsfText(pMem, Offset, dataSize);
                                handled = true;
                            }
                            else if (name == "WM/AlbumArtist")
                            {
                                if (MyUseInfoText) MyBand = GetAsfText(pMem, Offset, dataSize);
                                handled = true;
                            }
                            break;
                        case 'G':
                            if (name == "WM/Genre")
                            {
                                if (MyUseInfoText) MyGenre = GetAsfText(pMem, Offset, dataSize);
                                handled = true;
                            }
                            break;
                        case 'T':
                            if (name == "WM/TrackNumber")
                            {
                                if (MyUseInfoText) MyNumber = GetAsfText(pMem, Offset, dataSize);
                                handled = true;
                            }
                            break;
                        case 'Y':
                            if (name == "WM/Year")
                            {
                                if (MyUseInfoText) MyYear = GetAsfText(pMem, Offset, dataSize);
                                handled = true;
                            }
                            break;
                    }
                }
                // The picture is recognised only with data type 1; under any other type it falls
                // through to the extra list.
                if ((dataType == 1) && (name == "WM/Picture"))
                {
                    if (MyUseImage) GetAsfImage(pMem, Offset, dataSize);
                    handled = true;
                }
                if (MyUseInfoExtra && !handled)
                {
                    // dataSize was already checked against ObjectEnd, so the copy stays inside the
                    // object.
                    bytes = new byte[(int)dataSize];
                    Marshal.Copy(new IntPtr(Offset + pMem), bytes, 0, (int)dataSize);
                    MyInfoExtraList.Add(new TDAudioInfoExtra((name), Offset, (ulong)dataSize, bytes));
                }
                // Advancing by the declared data length puts Offset on the next item's name
                // length.
                Offset = Offset + dataSize;
            }
            return true;
        }
        
        /// <summary>
        /// Offset points at the RIFF size field, and the form type follows it. The declared size
        /// plus the 8 bytes of id and size must reach at least ByteSize: with ByteSize 1000, a size
        /// of 992 passes and 900 fails, since 908 &lt; 1000. A larger declared size is accepted.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool IsRiffHeader(byte* pMem, ulong Offset, ulong ByteSize)
        {
            uint* sizes = (uint*)(Offset + pMem);
            if (((ulong)(*sizes) + 8) < ByteSize) return false;
            // The form type must equal this constant; otherwise false is returned and OpenSource
            // goes on to its remaining tests.
            if (sizes[1] != 1163280727) return false;
            MyHasRiffHeader = true;
            return true;
        }

        /// <summary>
        /// RIFF text sizes include a terminating zero byte, so Size - 1 bytes are converted, and a
        /// Size of 1 holds only the terminator and gives an empty string. GetRiffInfo rejects a
        /// size of 0 before calling here.
        /// </summary>
        private unsafe string GetRiffText(byte* pMem, ulong Offset, uint Size)
        {
            if (Size == 1) return string.Empty;
            MyHasInfoText = true;
            return new string((sbyte*)(Offset + pMem), 0, (int)Size - 1);
        }

        /// <summary>
        /// Walks the sub-chunks of a list from Offset to InfoEnd, each an id, a size and data
        /// padded to an even length. Seven ids fill the text properties; others become extra items
        /// when UseInfoExtra is on. A zero size or a chunk past InfoEnd sets HasError and returns
        /// false, keeping the values already read.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool GetRiffInfo(byte* pMem, ulong Offset, ulong InfoEnd)
        {
            uint id, size;
            if (InfoEnd > Offset)
            {
	            do 
	            {
		            uint* ids = (uint*)(Offset + pMem); id = ids[0]; size = ids[1]; Offset = Offset + 8;
		            if (size == 0) { MyHasError = true; return false; }
		            // size and Offset add as ulong, so this test cannot wrap.
		            if ((size + Offset) > InfoEnd) { MyHasError = true; return false; }
		            switch (id) 
		            {
                        case 0x4D414E49: /* INAM */ MyTitle = GetRiffText(pMem, Offset, size); break;
                        case 0x44524349: /* ICRD */ MyYear = GetRiffText(pMem, Offset, size); break;
                        case 0x44525049: /* IPRD */ MyAlbum = GetRiffText(pMem, Offset, size); break;
                        case 0x4B525449: /* ITRK */ MyNumber = GetRiffText(pMem, Offset, size); break;
                        case 0x504F4349: /* ICOP */ MyCopyright = GetRiffText(pMem, Offset, size); break;
                        case 0x524E4749: /* IGNR */ MyGenre = GetRiffText(pMem, Offset, size); break;
                        case 0x54524149: /* IART */ MyArtist = GetRiffText(pMem, Offset, size); break;
			            default:
				            if (MyUseInfoExtra)
				            {
					            byte[] bytes = new byte[(int)size];
					            Marshal.Copy(new IntPtr(Offset + pMem), bytes, 0, (int)size);
					            // RIFF extras carry the numeric id and zero flag bytes, while ASF
					            // extras carry the item's name instead.
					            MyInfoExtraList.Add(new TDAudioInfoExtra(id, Offset, size, 0, 0, bytes));
				            }	
				            break;
		            }
		            // Rounds up to an even offset: a chunk ending at 21 continues at (22 >> 1) <<
		            // 1 = 22, and one ending at 20 stays at 20.
		            Offset = (((size + Offset) + 1) >> 1) << 1;
	            } while (InfoEnd > Offset);
            }
            return true;
        }

        /// <summary>
        /// Copies the six leading fields of a format chunk through the WAVEHEADER layout. At least
        /// 16 bytes must lie before InfoEnd, and any further bytes of a longer chunk are ignored.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool GetRiffWaveInfo(byte* pMem, ulong Offset, ulong InfoEnd)
        {
            if ((Offset + 16) > InfoEnd) { MyHasError = true; return false; }
	        WAVEHEADER* p = (WAVEHEADER*)(Offset + pMem);
	        MyHasInfoAudio = true;
	        MyAudioFormat = p->FormatTag; 
	        MyNumChannels = p->nChannels;
	        MySampleRate = p->nSamplesPerSec;
	        MyByteRate = p->nAvgBytesPerSec;
	        MyBlockAlign = p->nBlockAlign;
	        MyBitsPerSample = p->nBitsPerSample;
            return true;
        }

        /// <summary>
        /// Walks the top-level chunks after the form type. When UseInfoAudio is on, the chunk with
        /// the first id is read as the audio format. When UseInfoText is on, the chunk with the
        /// second id is read as a list whose type word is checked before GetRiffInfo reads it. All
        /// other chunks are stepped over by their padded size, and only the two handled kinds have
        /// their sizes checked.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool GetRiffHeader(byte* pMem, ulong Offset, ulong HeaderEnd)
        {
            if (HeaderEnd > Offset)
            {
	            do 
	            {
		            // Each chunk header is 8 bytes: a 32-bit id followed by a 32-bit size, both
		            // read straight from the buffer.
		            uint* sizes = (uint*)(Offset + pMem);
		            uint size = sizes[1];
		            Offset = Offset + 8;
		            switch (sizes[0])
		            {
			            case 0x20746D66:
				            if (MyUseInfoAudio)
				            {
					            if (size == 0) { MyHasError = true; return false; }
					            ulong fmtEnd = (ulong)(size) + Offset;
					            if (fmtEnd > HeaderEnd) { MyHasError = true; return false; }
					            if (!GetRiffWaveInfo(pMem, Offset, fmtEnd)) return false;
				            }
				            break;
			            case 0x5453494C:
				            if (MyUseInfoText)
				            {
					            if (size == 0) { MyHasError = true; return false; }
					            ulong listEnd = (ulong)(size) + Offset;
					            // sizes[2] is the list's first data word, its type; GetRiffInfo
					            // starts at Offset + 4 to skip it. A type that does not match is
					            // ignored without setting an error.
					            if (listEnd > HeaderEnd) { MyHasError = true; return false; }
					            else if (sizes[2] == 0x4F464E49) MyHasRiffInfoText = GetRiffInfo(pMem, Offset + 4, listEnd);
				            }
				            break;
		            }
		            // Uses the same even rounding as GetRiffInfo; the loop ends once Offset
		            // reaches HeaderEnd.
		            Offset = (((Offset + size) + 1) >> 1) << 1;
	            } while (HeaderEnd > Offset);
            }
            return true;
        }

        /// <summary>
        /// Offset points at the version byte after the three tag letters, followed by revision,
        /// flags and four size bytes. Returns false for a version outside 3 to 10, a revision of
        /// 0xff, a non-zero flags byte, or a tag not followed by at least five more bytes.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool IsID3Header(byte* pMem, ulong Offset, ulong ByteSize, ref uint HeaderSize)
        {
            /* Check id3 version */
            if ((*(pMem + Offset) < 3) || (*(pMem + Offset) > 10)) return false;
            /* test wellformed */
            if (*(pMem + (Offset + 1)) == 0xff) return false;
	        if (*(pMem + (Offset + 2)) != 0) return false;
	        // Syncsafe size: each of the four bytes adds 7 bits, most significant first, so bytes
	        // 00 00 02 01 give 2 * 128 + 1 = 257.
	        uint tagSize = (uint)(*((Offset + 6) + pMem) 
		        + (*((Offset + 5) + pMem)
		        + ((*((Offset + 4) + pMem)
		        + (*((Offset + 3) + pMem) * 128)) * 128)) * 128);
	        // HeaderSize is handed back even when the length check below then fails.
	        HeaderSize = tagSize;
	        /* If tagsize is greater than ByteSize then return false */
	        if ((tagSize + 14) >= ByteSize) return false;
            // With UseInfoHeader off the tag is accepted without recording its header fields.
            if (!MyUseInfoHeader) return true;
	        MyHasID3v2TagHeader = true;
	        MyID3v2TagVersion = *(pMem + Offset);
	        MyID3v2TagRevision = *(pMem + (Offset + 1));
	        MyID3v2TagFlags = *(pMem + (Offset + 2));
	        MyID3v2TagHeaderSize = HeaderSize;
	        return true;
        }

        /// <summary>
        /// Returns the byte length of the text before its terminator, which is a single zero byte
        /// for encodings 0 and 3 and an aligned pair of zero bytes otherwise, or uint.MaxValue when
        /// no terminator lies within Size. For bytes 41 00 00 00 with encoding 1 and Size 4, the
        /// pair at index 2 gives 2.
        /// </summary>
        private unsafe uint GetTextSize(byte* pMem, byte Encode, uint Size)
        {
            if ((Encode == 0) || (Encode == 3))
            {
	            for (uint i = 0; i < Size; i++)
	            {
		            if (pMem[i] == 0) return i;
	            }
            }
	        else
	        {
		        uint j = Size - 1;
		        for (uint i = 0; i < j; i = i + 2)
		        {
			        if ((pMem[i] == 0) && (pMem[i + 1] == 0)) return i;
		        }
	        }
	        return uint.MaxValue;
        }

        /// <summary>
        /// Reads one terminated string at Offset and moves Offset and Size past it and its
        /// terminator, so several strings can be read in sequence from one frame. A missing
        /// terminator returns empty and sets Size to 0, which GetID3Image takes as the end of the
        /// frame.
        /// </summary>
        private unsafe string GetID3Text(byte* pMem, byte Encode, ref ulong Offset, ref uint Size)
        {
            byte* pSource = pMem + Offset; string result;
            uint size = GetTextSize(pSource, Encode, Size);
            if (size == uint.MaxValue)
            {
                Size = 0;
                return string.Empty;
            }
            if ((Encode == 0) || (Encode == 3))
            {
                result = new string((sbyte*)pSource, 0, (int)size, (Encode == 3) ? Encoding.UTF8 : Encoding.GetEncoding(28591));
                // Steps over the text and its single zero byte: 9 bytes of text with Size 40 leave
                // Size 30.
                Offset = Offset + (ulong)(size + 1);
                Size = Size - size - 1;
                if ((result.Length > 0) && (result[0] == 0)) return string.Empty;
                MyHasInfoText = true;
                return result;
            }
            else
            {
                byte firstByte = *pSource;
                if ((0xff == firstByte) && (0xfe == *(pSource + 1)))
                {
                    // size includes the two byte-order-mark bytes, which are left out of the copy;
                    // Offset then moves past the mark, the text and the two-byte terminator.
                    byte[] bytes = new byte[size - 2];
                    Marshal.Copy(new IntPtr(pSource + 2), bytes, 0, (int)size - 2);
                    Offset = Offset + (size + 2);
                    // 0xfffffffe - size wraps to -(size + 2) in uint arithmetic, so Size shrinks
                    // by the same amount Offset grew: with Size 40 and size 10, Size becomes 28.
                    Size = Size + (0xfffffffe - size);
                    result = Encoding.Unicode.GetString(bytes);
                    if ((result.Length > 0) && (result[0] == 0)) return string.Empty;
                    MyHasInfoText = true;
                    return result;
                }
                else if ((0xfe == firstByte) && (0xff == *(pSource + 1)))
                {
                    byte[] bytes = new byte[size - 2];
                    Marshal.Copy(new IntPtr(pSource + 2), bytes, 0, (int)size - 2);
                    Offset = Offset + (size + 2);
                    Size = Size + (0xfffffffe - size);
                    result = Encoding.BigEndianUnicode.GetString(bytes);
                    if ((result.Length > 0) && (result[0] == 0)) return string.Empty;
                    MyHasInfoText = true;
                    return result;
                }
                else
                {
                    // Encoding 2 is UTF-16 big-endian without a byte order mark.
                    result = new string((sbyte*)pSource, 0, (int)size, (Encode == 2) ? Encoding.BigEndianUnicode : Encoding.Unicode);
                    // Without a mark, the advance is taken from the decoded length, two bytes per
                    // character plus the terminator, and Size is reduced by that same amount
                    // through uint wrap-around.
                    Offset = Offset + (ulong)(result.Length * 2 + 2);
                    Size = Size + (uint)(-2 - (result.Length << 1));
                    if ((result.Length > 0) && (result[0] == 0)) return string.Empty;
                    MyHasInfoText = true;
                    return result;
                }
            }
        }

        /// <summary>
        /// Decodes a whole text frame: its first byte selects the encoding, the remaining Size - 1
        /// bytes are converted, and the result is cut at the first zero character, so only the
        /// first of several strings is kept. Encodings 0 and 3 are converted byte-wise; otherwise a
        /// UTF-16 byte-order mark picks the byte order, and without a mark encoding 2 reads
        /// big-endian and the others little-endian.
        /// </summary>
        private unsafe string GetID3Text(byte* pMem, ulong Offset, uint Size)
        {
            byte* pSource = pMem + Offset; string result; 
            if ((*pSource == 0) || (*pSource == 3))
            {
	            if (Size <= 1) return string.Empty; 
	            else result = new string((sbyte*)(pSource + 1), 0, (int)Size - 1, (*pSource == 3) ? Encoding.UTF8 : Encoding.GetEncoding(28591));
	            // Example: a frame 00 41 42 00 43 with Size 5 converts the four bytes after the
	            // encoding byte to "AB\0C", and Split keeps "AB".
	            if ((result.Length > 0) && ((result = result.Split('\0')[0]).Length == 0)) return string.Empty;
	            MyHasInfoText = true;
	            return result;
            }
            else
            {
                if ((*(pMem + Offset + 1) == 0xff) && (*(pMem + Offset + 2) == 0xfe))
                {
                    // Size counts the encoding byte and the two mark bytes, so a Size of 3 or less
                    // leaves no text.
                    if (Size <= 3) return string.Empty; 
                    else
                    {
                        byte[] bytes = new byte[(int)Size - 3];
                        Marshal.Copy(new IntPtr(pSource + 3), bytes, 0, (int)Size - 3);
                        result = Encoding.Unicode.GetString(bytes);
                    }
                    if ((result.Length > 0) && ((result = result.Split('\0')[0]).Length == 0)) return string.Empty;
                    MyHasInfoText = true;
                    return result;
                }
                else if ((*(pMem + Offset + 1) == 0xfe) && (*(pMem + Offset + 2) == 0xff))
                {
                    if (Size <= 3) return string.Empty;
                    else
                    {
                        byte[] bytes = new byte[(int)Size - 3];
                        Marshal.Copy(new IntPtr(pSource + 3), bytes, 0, (int)Size - 3);
                        result = Encoding.BigEndianUnicode.GetString(bytes);
                    }
                    
                    if ((result.Length > 0) && ((result = result.Split('\0')[0]).Length == 0)) return string.Empty;
                    MyHasInfoText = true;
                    return result;
                }
                else
                {
                    // The byte count is rounded down to even, so no half character is converted: a
                    // Size of 8 converts 7 & ~1 = 6 bytes.
                    if (Size <= 2) return string.Empty;
                    else result = new string((sbyte*)(pSource + 1), 0, ((int)Size - 1) & ~1, (*pSource == 2) ? Encoding.BigEndianUnicode : Encoding.Unicode);
                    if ((result.Length > 0) && ((result = result.Split('\0')[0]).Length == 0)) return string.Empty;
                    MyHasInfoText = true;
                    return result;
                }
            }
        }

        /// <summary>
        /// Reads a picture frame in order: encoding byte, MIME type ended by one zero byte,
        /// picture-type byte, description in the frame's encoding, then image bytes up to the frame
        /// end. Each step uses the ref form of GetID3Text so that Offset and Size track what
        /// remains of the frame, and a Size of 0 at any step returns null without an error. A
        /// decoding failure sets HasError and returns null, while MIME type, picture type and
        /// description stay set.
        /// </summary>
        private unsafe Bitmap GetID3Image(byte* pMem, ulong Offset, uint Size)
        {
            if (Size == 0) return null;
	        /* textencode */
	        Bitmap bmpOut;
	        try
	        {
		        byte encode = *(Offset + pMem);
		        Offset = Offset + 1;
		        Size = Size - 1; if (Size == 0) { return null; }
		        /* MimeType */
		        MyImageMIME = GetID3Text(pMem, 0, ref Offset, ref Size);
		        if (Size == 0) return null;
		        /* ImageType */
		        MyImageType = (TDAudioImageType) (*(Offset + pMem));
		        Offset = Offset + 1;
		        Size = Size - 1; if (Size == 0) return null;
		        /* Description */
		        MyImageDescription = GetID3Text(pMem, encode, ref Offset, ref Size);
		        if (Size == 0) return null;
		        // All remaining bytes of the frame are taken as the image and copied into a
		        // managed array.
		        byte[] bytes = new byte[(int)Size];
		        Marshal.Copy(new IntPtr(Offset + pMem), bytes, 0, (int)Size);
		        MemoryStream memStream = new MemoryStream(bytes, 0, (int)Size);
		        bmpOut = new Bitmap(memStream);
		        // libgdiplus reports a stream it can't decode only when the bitmap is first used.
		        _ = bmpOut.Width;
	        }
	        catch (Exception e)
	        {
		        MyHasError = true;
		        bmpOut = null;
	        }
	        return bmpOut;
        }

        /// <summary>
        /// Walks the frames between Offset and HeaderEnd; each is a 4-byte id, a 4-byte size and
        /// two flag bytes, followed by the data. Named text frames and the picture frame fill their
        /// properties when enabled, and other frames become extra items with their flags when
        /// UseInfoExtra is on. An id of zero is taken as padding and ends the walk with true; a
        /// frame running past HeaderEnd sets HasError and returns false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool GetID3Header(byte* pMem, ulong Offset, uint HeaderEnd)
        {
            ulong workOffset = Offset;
            if (HeaderEnd > workOffset)
            {
                do
                {
                    /* Read Fields and convert to framesize */
                    uint* ids = (uint*)(workOffset + pMem);
                    /* From version 4 on frame sizes are syncsafe, 7 bits a byte */
                    uint scale = (*(pMem + 3) >= 4) ? 128u : 256u;
                    // pMem[3] is the tag's major version. Size bytes 00 00 01 00 give 128 under
                    // version 4, with 7 bits per byte, and 256 under version 3.
                    uint frameSize = (((((((*(pMem + (workOffset + 4))) * scale) 
                        + *(pMem + (workOffset + 5))) * scale) 
                        + *(pMem + (workOffset +6))) * scale) + *(pMem + (workOffset +7)));
                    byte flags1 = *(pMem + (workOffset +8));
                    byte flags2 = *(pMem + (workOffset +9));
                    workOffset = workOffset + 10;
                    // frameSize and workOffset add as ulong, so a huge frame size cannot wrap past
                    // the HeaderEnd test.
                    ulong nextOffsetFrame = frameSize + workOffset;
                    if (nextOffsetFrame > HeaderEnd) { MyHasError = true; return false; }
                    
                    // Each constant holds the four id letters as a little-endian 32-bit load reads
                    // them, as the comment beside each case names.
                    switch (ids[0])
                    {
                        case 0:
                            /* Padding */
                            return true;
                        case 0x32455054:
                            /* TPE2 */
                            if (MyUseInfoText) MyBand = GetID3Text(pMem, workOffset, frameSize);
                            break;
                        case 0x31455054:
                            /* TPE1 */
                            if (MyUseInfoText) MyArtist = GetID3Text(pMem, workOffset, frameSize);
                            break;
                        case 0x32544954: 
                            /* TIT2 */
                            if (MyUseInfoText) MyTitle = GetID3Text(pMem, workOffset, frameSize);
                            break;
                        case 0x424C4154: 
                            /* TALB */
					        if (MyUseInfoText) MyAlbum = GetID3Text(pMem, workOffset, frameSize);
                            break;
                        case 0x504F4354: 
                            /* TCOP */
					        if (MyUseInfoText) MyCopyright = GetID3Text(pMem, workOffset, frameSize);
                            break;
                        case 0x4B435254: 
                            /* TRCK */
					        if (MyUseInfoText) MyNumber = GetID3Text(pMem, workOffset, frameSize);
                            break;
                        case 0x4E4F4354: 
                            /* TCON */
					        if (MyUseInfoText) MyGenre = GetID3Text(pMem, workOffset, frameSize);
                            break;
                        case 0x43495041:  
                            /* APIC */
					        if (MyUseImage) MyImage = GetID3Image(pMem, workOffset, frameSize);
                            break;
                        case 0x52455954: 
                            /* TYER */
                            if (MyUseInfoText) MyYear = GetID3Text(pMem, workOffset, frameSize);
                            break;
				        default:
					        if (MyUseInfoExtra)
					        {
						        byte[] bytes = new byte[(int)frameSize];
						        Marshal.Copy(new IntPtr(workOffset + pMem), bytes, 0, (int)frameSize);
						        MyInfoExtraList.Add(new TDAudioInfoExtra(*ids, workOffset, frameSize, flags1, flags2, bytes));
					        }
					        break;
				    }
				    // Advances to the end of this frame whether or not the frame was read.
				    workOffset = nextOffsetFrame;
                } while (HeaderEnd > workOffset);
            }
            return true;
        }

		[return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool GetMP3Header(byte* pMem, ulong Offset)
        {
            /* Read Bitfields of frame header */
            uint iHeader = (uint)(((((((*(pMem + Offset)) * 256) + *(pMem + (Offset + 1))) * 256) + *(pMem + (Offset + 2))) * 256) + *(pMem + (Offset + 3)));
            /* Test SyncWord */
            bool b = (iHeader & 0xfff00000) == 0xfff00000;
            MyHasMP3SyncWord = b;
            if (!b) return false;
            MyMP3Mpeg = (TDMP3Mpeg)(iHeader & 0x00080000);
            uint layer = iHeader & 0x00060000;
		    MyMP3Layer = (TDMP3Layer)layer;
		    // ProtectedByCRC is true when the protection bit is zero.
		    MyMP3ProtectedByCRC = (((iHeader >> 16) & 1) == 0);
            uint bitRate = (iHeader & 0x0000f000);
		    MP3BitRateMpeg1 = (TDMP3BitRateMpeg1)bitRate;
		    MyMP3BitRateMpeg2 = (TDMP3BitRateMpeg2)bitRate;
            uint sampleFreq = iHeader & 0x00000c00;
		    MP3SampleFreq = (TDMP3SampleFreq)sampleFreq;
            MyMP3Mode = (TDMP3Mode)(iHeader & 0x000000c0);
		    MyMP3Copyright =(((iHeader >> 3) &1) == 1);
            MyMP3Orginal = (TDMP3Orginal)(iHeader & 0x00000004);
            /* Check for bad values */
		    if ((layer != 0) && (bitRate != 0) && (bitRate != 0x0000f000) && (sampleFreq != 0x00000c00)) return true;
            MyHasError = true;
		    return false;
        }

        /* Public functions */
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool MakeImage(IntPtr Memory, int MemoryWidth, int MemoryHeight, RectangleF DestRectF, RectangleF SourceRectF)
        {
            // Wraps the caller's buffer as a 32-bit ARGB bitmap with a stride of MemoryWidth * 4
            // and draws SourceRectF of the stored picture, in pixels, into DestRectF with bicubic
            // filtering. The pixels land directly in that buffer, which must hold at least
            // MemoryWidth * MemoryHeight * 4 bytes, for example 40000 for 100 by 100. Returns
            // false when the pointer is null or no picture was read.
            if (Memory.ToPointer() == null) return false;
            if (MyImage == null) return false;
            // The wrapping bitmap does not own the memory, so disposing it leaves the drawn pixels
            // in the caller's buffer.
            Bitmap bmpToDraw = new Bitmap(MemoryWidth, MemoryHeight, MemoryWidth * 4, 
	            PixelFormat.Format32bppArgb, Memory);
            Graphics drawGraph = Graphics.FromImage(bmpToDraw);
            drawGraph.InterpolationMode = InterpolationMode.Bicubic;
            drawGraph.PixelOffsetMode = PixelOffsetMode.HighQuality;
            drawGraph.DrawImage(MyImage, DestRectF, SourceRectF, GraphicsUnit.Pixel);
            if(drawGraph != null)
                drawGraph.Dispose();
            // Locks and at once unlocks the whole area in read-write mode before the wrapper is
            // disposed.
            bmpToDraw.UnlockBits(bmpToDraw.LockBits(new Rectangle(0, 0, MemoryWidth, MemoryHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
            if(bmpToDraw != null)
                bmpToDraw.Dispose();
            return true;
        }
        
        /// <summary>
        /// Stretches the whole picture to fill the buffer with bicubic filtering, without keeping
        /// its aspect ratio; the buffer rules are those of the rectangle overload.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool MakeImage(IntPtr Memory, int MemoryWidth, int MemoryHeight)
        {
            if (Memory.ToPointer() == null) return false;
            if (MyImage == null) return false;
            Bitmap bmpToDraw = new Bitmap(MemoryWidth, MemoryHeight, MemoryWidth * 4, 
	            PixelFormat.Format32bppArgb, Memory);
            Graphics drawGraph = Graphics.FromImage(bmpToDraw);
            drawGraph.InterpolationMode = InterpolationMode.Bicubic;
            drawGraph.PixelOffsetMode = PixelOffsetMode.HighQuality;
            drawGraph.DrawImage(MyImage, 0, 0, MemoryWidth, MemoryHeight);
            if (drawGraph != null)
                drawGraph.Dispose();
            bmpToDraw.UnlockBits(bmpToDraw.LockBits(new Rectangle(0, 0, MemoryWidth, MemoryHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
            if (bmpToDraw != null)
                bmpToDraw.Dispose();
            return true;
        }
        
        /// <summary>
        /// Works like the rectangle overload of MakeImage, but filters with high-quality bilinear
        /// interpolation instead of bicubic.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool MakeImageQuality(IntPtr Memory, int MemoryWidth, int MemoryHeight, RectangleF DestRectF, RectangleF SourceRectF)
        {
            if (Memory.ToPointer() == null) return false;
            if (MyImage == null) return false;
            Bitmap bmpToDraw = new Bitmap(MemoryWidth, MemoryHeight, MemoryWidth * 4, 
	            PixelFormat.Format32bppArgb, Memory);
            Graphics drawGraph = Graphics.FromImage(bmpToDraw);
            drawGraph.InterpolationMode = InterpolationMode.HighQualityBilinear;
            drawGraph.PixelOffsetMode = PixelOffsetMode.HighQuality;
            drawGraph.DrawImage(MyImage, DestRectF, SourceRectF, GraphicsUnit.Pixel);
            if (drawGraph != null)
                drawGraph.Dispose();
            bmpToDraw.UnlockBits(bmpToDraw.LockBits(new Rectangle(0, 0, MemoryWidth, MemoryHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
            if (bmpToDraw != null)
                bmpToDraw.Dispose();
            return true;
        }

        /// <summary>
        /// Stretches the whole picture over the buffer like the two-argument MakeImage, with
        /// high-quality bilinear filtering.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool MakeImageQuality(IntPtr Memory, int MemoryWidth, int MemoryHeight)
        {
            if (Memory.ToPointer() == null) return false;
            if (MyImage == null) return false;
            Bitmap bmpToDraw = new Bitmap(MemoryWidth, MemoryHeight, MemoryWidth * 4, 
	            PixelFormat.Format32bppArgb, Memory);
            Graphics drawGraph = Graphics.FromImage(bmpToDraw);
            drawGraph.InterpolationMode = InterpolationMode.HighQualityBilinear;
            drawGraph.PixelOffsetMode = PixelOffsetMode.HighQuality;
            drawGraph.DrawImage(MyImage, 0, 0, MemoryWidth, MemoryHeight);
            if (drawGraph != null)
                drawGraph.Dispose();
            bmpToDraw.UnlockBits(bmpToDraw.LockBits(new Rectangle(0, 0, MemoryWidth, MemoryHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb));
            if (bmpToDraw != null)
                bmpToDraw.Dispose();
            return true;
        }
    
				#region IDisposable
        /// <summary>
		/// Dispose audio thumbnail object
		/// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
		{
			// Both the disposing path and the finalizer path only call Release, which handles the
			// native bitmap and the managed picture; Release can run more than once because it
			// sets to null what it frees.
			if(bDisposing) Release();
			else Release();
		}

		/// <summary>
		/// Dispose audio thumbnail object
		/// </summary>
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		#endregion
    }
}
