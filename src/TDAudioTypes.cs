using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZendeLor
{
    /// <summary>
    /// The 16-byte fmt chunk of a RIFF WAVE file. TDWaveData reads it by the w/dw names,
    /// TDAudioThumbnail by the names below, which point at the same fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct WAVEHEADER
    {
        public ushort wFormatTag;
        public ushort wChannels;
        public uint dwSamplesPerSec;
        public uint dwAvgBytesPerSec;
        public ushort wBlockAlign;
        public ushort wBitsPerSample;

        public ushort FormatTag { get { return wFormatTag; } }
        public ushort nChannels { get { return wChannels; } }
        public uint nSamplesPerSec { get { return dwSamplesPerSec; } }
        public uint nAvgBytesPerSec { get { return dwAvgBytesPerSec; } }
        public ushort nBlockAlign { get { return wBlockAlign; } }
        public ushort nBitsPerSample { get { return wBitsPerSample; } }
    }

    /// <summary>
    /// The head of an ASF content description object: object ID, object size, then the byte
    /// lengths of title, author, copyright, description and rating (34 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ASFCONTENT
    {
        public Guid ObjectID;
        public ulong ObjectSize;
        public ushort TitleSize;
        public ushort AuthorSize;
        public ushort CopyrightSize;
        public ushort DescriptionSize;
        public ushort RatingSize;
    }

    /// <summary>
    /// A tag frame, INFO chunk or ASF descriptor that TDAudioThumbnail does not read itself:
    /// its ID (ID3/RIFF) or name, where its data starts in the file, its size, its frame flags
    /// (ID3) and a copy of its data.
    /// </summary>
    public class TDAudioInfoExtra
    {
        private uint MyID;
        public uint ID { get { return MyID; } }

        private string MyName;
        public string Name { get { return MyName; } }

        private ulong MyOffset;
        public ulong Offset { get { return MyOffset; } }

        private ulong MySize;
        public ulong Size { get { return MySize; } }

        private byte MyFlags1;
        public byte Flags1 { get { return MyFlags1; } }

        private byte MyFlags2;
        public byte Flags2 { get { return MyFlags2; } }

        private byte[] MyData;
        public byte[] Data { get { return MyData; } }

        public TDAudioInfoExtra(uint ID, ulong Offset, ulong Size, byte Flags1, byte Flags2, byte[] Data)
        {
            MyID = ID;
            MyName = Encoding.ASCII.GetString(BitConverter.GetBytes(ID));
            MyOffset = Offset;
            MySize = Size;
            MyFlags1 = Flags1;
            MyFlags2 = Flags2;
            MyData = Data;
        }

        public TDAudioInfoExtra(string Name, ulong Offset, ulong Size, byte[] Data)
        {
            MyName = Name;
            MyOffset = Offset;
            MySize = Size;
            MyData = Data;
        }
    }

    /// <summary>
    /// The kind of data TDAudioThumbnail.OpenSource found.
    /// </summary>
    public enum TDAudioHeaderType
    {
        Unknown = 0,
        MP3,
        ID3,
        Riff,
        Asf,
    }

    /// <summary>
    /// The picture-type byte of an ID3 APIC frame or an ASF WM/Picture.
    /// </summary>
    public enum TDAudioImageType
    {
        Other = 0,
        FileIcon32x32,
        OtherFileIcon,
        CoverFront,
        CoverBack,
        LeafletPage,
        Media,
        LeadArtist,
        Artist,
        Conductor,
        Band,
        Composer,
        Lyricist,
        RecordingLocation,
        DuringRecording,
        DuringPerformance,
        ScreenCapture,
        BrightColouredFish,
        Illustration,
        BandLogo,
        PublisherLogo,
    }

    /// <summary>
    /// MPEG audio frame header fields; each value is the header bits it is masked from.
    /// </summary>
    public enum TDMP3Mpeg
    {
        Mpeg2 = 0,
        Mpeg1 = 0x00080000,
    }

    public enum TDMP3Layer
    {
        Reserved = 0,
        Layer3 = 0x00020000,
        Layer2 = 0x00040000,
        Layer1 = 0x00060000,
    }

    /// <summary>
    /// MPEG-1 layer III bit rates in kbit/s.
    /// </summary>
    public enum TDMP3BitRateMpeg1
    {
        Free = 0,
        Rate32 = 0x1000, Rate40 = 0x2000, Rate48 = 0x3000, Rate56 = 0x4000, Rate64 = 0x5000,
        Rate80 = 0x6000, Rate96 = 0x7000, Rate112 = 0x8000, Rate128 = 0x9000, Rate160 = 0xA000,
        Rate192 = 0xB000, Rate224 = 0xC000, Rate256 = 0xD000, Rate320 = 0xE000,
        Bad = 0xF000,
    }

    /// <summary>
    /// MPEG-2 layer II/III bit rates in kbit/s.
    /// </summary>
    public enum TDMP3BitRateMpeg2
    {
        Free = 0,
        Rate8 = 0x1000, Rate16 = 0x2000, Rate24 = 0x3000, Rate32 = 0x4000, Rate40 = 0x5000,
        Rate48 = 0x6000, Rate56 = 0x7000, Rate64 = 0x8000, Rate80 = 0x9000, Rate96 = 0xA000,
        Rate112 = 0xB000, Rate128 = 0xC000, Rate144 = 0xD000, Rate160 = 0xE000,
        Bad = 0xF000,
    }

    /// <summary>
    /// Sample frequency in Hz for MPEG-1 (MPEG-2 has half of each).
    /// </summary>
    public enum TDMP3SampleFreq
    {
        Freq44100 = 0,
        Freq48000 = 0x0400,
        Freq32000 = 0x0800,
        Reserved = 0x0C00,
    }

    public enum TDMP3Mode
    {
        Stereo = 0,
        JointStereo = 0x40,
        DualChannel = 0x80,
        Mono = 0xC0,
    }

    public enum TDMP3Orginal
    {
        Copy = 0,
        Original = 0x04,
    }

    /// <summary>
    /// WAVE format tag.
    /// </summary>
    public enum TDSoundFormatTag
    {
        PCM = 1,
    }

    public enum TDSoundNumChannels
    {
        Mono = 1,
        Stereo = 2,
    }

    public enum TDSoundSampleRate
    {
        Rate8000 = 8000,
        Rate11025 = 11025,
        Rate16000 = 16000,
        Rate22050 = 22050,
        Rate32000 = 32000,
        Rate44100 = 44100,
        Rate48000 = 48000,
        Rate96000 = 96000,
    }

    public enum TDSoundBitsPerSample
    {
        Bits8 = 8,
        Bits16 = 16,
        Bits24 = 24,
        Bits32 = 32,
    }
}
