/*
 * Builds MP3 files with ID3v2 tags, a WAV with a LIST INFO chunk and an ASF header in memory,
 * writes each to a temporary file, and checks what TDAudioThumbnail reports: tags, cover picture,
 * MPEG header fields, format fields, error flags and leftover items. TDWaveData is then checked
 * for sample reading, mixing added data and PCM conversion.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using ZendeLor;

public class AudioTests
{
    static byte[] Cat(params byte[][] a) { return a.SelectMany(x => x).ToArray(); }
    static byte[] A(string s) { return Encoding.ASCII.GetBytes(s); }
    static byte[] W(string s) { return Encoding.Unicode.GetBytes(s); }
    static byte[] I(int v) { return BitConverter.GetBytes(v); }
    static byte[] S(int v) { return BitConverter.GetBytes((short)v); }
    /// <summary>
    /// A RIFF chunk: id, 32-bit length, data, then one pad byte only when the length is odd, so
    /// "Wave\0" (5 bytes) is padded and "Bob\0" is not.
    /// </summary>
    static byte[] Chunk(string id, byte[] d) { return Cat(A(id), I(d.Length), d, new byte[d.Length & 1]); }
    /// <summary>
    /// Id3 frame: id, size as four big-endian bytes of `bits` bits each (8 for version 3, 7 for
    /// version 4), two flag bytes, then data; with bits 7, a size of 200 becomes 0, 0, 1, 72.
    /// </summary>
    static byte[] Id3Frame(string id, byte[] d, int bits = 8) { return Cat(A(id), new[] { 3, 2, 1, 0 }.Select(k => (byte)((d.Length >> (k * bits)) & ((1 << bits) - 1))).ToArray(), new byte[2], d); }
    /// <summary>
    /// The tag size is written as four 7-bit bytes; after the frames come four bytes of an MPEG
    /// frame header and 64 zero bytes.
    /// </summary>
    static byte[] Id3(byte version, byte[] frames)
    {
        int n = frames.Length;
        // The Mp3 test reads this header as MPEG-1 Layer III, 128 kbit/s, 44100 Hz, joint stereo
        // and original.
        return Cat(A("ID3"), new byte[] { version, 0, 0, (byte)(n >> 21), (byte)((n >> 14) & 127), (byte)((n >> 7) & 127), (byte)(n & 127) },
            frames, new byte[] { 0xFF, 0xFB, 0x90, 0x64 }, new byte[64]);
    }

    static string Temp(byte[] data)
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, data);
        return path;
    }

    /// <summary>
    /// Format tag 1 with block align = channels * bits / 8 and byte rate = rate * align, so 2
    /// channels at 16 bits and 44100 Hz give 4 and 176400; extra chunks sit between fmt and data.
    /// </summary>
    internal static byte[] Wav(int channels, int rate, int bits, byte[] data, byte[] extra)
    {
        int align = channels * bits / 8;
        byte[] body = Cat(A("WAVE"), Chunk("fmt ", Cat(S(1), S(channels), I(rate), I(rate * align), S(align), S(bits))), extra, Chunk("data", data));
        return Cat(A("RIFF"), I(body.Length), body);
    }

    /// <summary>
    /// Left and right values interleaved, each as a little-endian 16-bit sample.
    /// </summary>
    static byte[] Stereo16(params int[] lr) { return lr.SelectMany(v => S(v)).ToArray(); }

    static byte[] Png()
    {
        var cover = new Bitmap(8, 8);
        // The left half (columns 0 to 3) is blue and the right half red; the image tests depend on
        // this split.
        using (var g = Graphics.FromImage(cover)) { g.Clear(Color.Red); g.FillRectangle(Brushes.Blue, 0, 0, 4, 8); }
        var png = new MemoryStream();
        cover.Save(png, ImageFormat.Png);
        return png.ToArray();
    }

    static byte[] Mp3()
    {
        // Encoding byte 0 is Latin-1 and 1 is UTF-16; picture type 3 is expected back as
        // CoverFront. TXXX is the only frame left unmapped, and the trailing zeros act as padding.
        return Id3(3, Cat(
            Id3Frame("TIT2", Cat(new byte[] { 0 }, A("Song"))),
            Id3Frame("TPE1", Cat(new byte[] { 1, 0xFF, 0xFE }, W("Ann"))),
            Id3Frame("TALB", Cat(new byte[] { 1 }, W("Album"))), // UTF-16 without a byte-order mark
            Id3Frame("TYER", Cat(new byte[] { 0 }, A("2021"))),
            Id3Frame("APIC", Cat(new byte[] { 0 }, A("image/png\0"), new byte[] { 3 }, A("Front\0"), Png())),
            Id3Frame("TXXX", A("\0x\0y")), new byte[8]));
    }

    static byte[] Asf()
    {
        Func<string, byte[]> G = g => new Guid(g).ToByteArray();
        byte[] title = W("Asf\0"), author = W("Carl\0"), copyright = W("(c)\0");
        // The inner object's size is 34 bytes (16 GUID, 8 size, five 16-bit lengths) plus the
        // three strings.
        byte[] content = Cat(G("75B22633-668E-11CF-A6D9-00AA0062CE6C"), BitConverter.GetBytes(34L + title.Length + author.Length + copyright.Length),
            S(title.Length), S(author.Length), S(copyright.Length), S(0), S(0), title, author, copyright);
        // A descriptor: name length, UTF-16 name with terminator, a zero type word, value length,
        // UTF-16 value with terminator.
        Func<string, string, byte[]> D = (name, v) => Cat(S(W(name + "\0").Length), W(name + "\0"), S(0), S(W(v + "\0").Length), W(v + "\0"));
        byte[] descriptors = Cat(S(2), D("WM/AlbumTitle", "Disc"), D("WM/Mood", "calm"));
        byte[] extended = Cat(G("D2D0A440-E307-11D2-97F0-00A0C95EA850"), BitConverter.GetBytes(24L + descriptors.Length), descriptors);
        // The outer size covers its 30-byte head (16 GUID, 8 size, the object count 2, two
        // reserved bytes) plus both inner objects.
        return Cat(G("75B22630-668E-11CF-A6D9-00AA0062CE6C"), BitConverter.GetBytes(30L + content.Length + extended.Length), I(2), new byte[2],
            content, extended, new byte[50]);
    }

    static byte[] WavWithInfo()
    {
        // Only INAM and IART map to properties, which leaves ISFT for the extra list.
        byte[] info = Chunk("LIST", Cat(A("INFO"), Chunk("INAM", A("Wave\0")), Chunk("IART", A("Bob\0")), Chunk("ISFT", A("tool\0"))));
        return Wav(2, 44100, 16, Stereo16(1, -1, 2, -2), info);
    }

    [Fact]
    public unsafe void Mp3TagsCoverAndFrameHeader()
    {
        string path = Temp(Mp3());
        using (var t = new TDAudioThumbnail { UseInfoHeader = true })
        {
            Assert.True(t.OpenSource(path));
            Assert.Equal(TDAudioHeaderType.ID3, t.AudioHeaderType);
            Assert.Equal(new[] { "Song", "Ann", "Album", "2021" }, new[] { t.Title, t.Artist, t.Album, t.Year });
            Assert.Equal((byte)3, t.ID3v2TagVersion);
            Assert.Equal(TDAudioImageType.CoverFront, t.ImageType);
            Assert.Equal("image/png", t.ImageMIME);
            Assert.Equal(new object[] { TDMP3Mpeg.Mpeg1, TDMP3Layer.Layer3, TDMP3BitRateMpeg1.Rate128, TDMP3SampleFreq.Freq44100, TDMP3Mode.JointStereo, TDMP3Orginal.Original },
                new object[] { t.MP3Mpeg, t.MP3Layer, t.MP3BitRateMpeg1, t.MP3SampleFreq, t.MP3Mode, t.MP3Orginal });
            var pixels = new int[64];
            fixed (int* p = pixels)
            {
                Assert.True(t.MakeImage((IntPtr)p, 8, 8));
                // Index 33 is row 4, column 1 (blue half) and 38 is row 4, column 6 (red half),
                // read as ARGB ints.
                Assert.Equal(new[] { unchecked((int)0xFF0000FF), unchecked((int)0xFFFF0000) }, new[] { pixels[33], pixels[38] });
                // The second rectangle covers only the red right half, so column 1 now comes out
                // red too.
                Assert.True(t.MakeImageQuality((IntPtr)p, 8, 8, new RectangleF(0, 0, 8, 8), new RectangleF(4, 0, 4, 8)));
                Assert.Equal(unchecked((int)0xFFFF0000), pixels[33]);
            }
        }
        File.Delete(path);
    }

    [Fact]
    public void Id3TerminatorsEncodingsAndVersion4()
    {
        // Version 3 with Latin-1 (code page 28591) and BOM-prefixed UTF-16 text, both with
        // terminators that must not appear in the results; the picture description is UTF-16 too.
        byte[] v3 = Id3(3, Cat(Id3Frame("TIT2", Cat(new byte[] { 0 }, Encoding.GetEncoding(28591).GetBytes("Tö\0"))), Id3Frame("TPE1", Cat(new byte[] { 1, 0xFF, 0xFE }, W("Ann\0"))),
            Id3Frame("APIC", Cat(new byte[] { 1 }, A("image/png\0"), new byte[] { 3, 0xFF, 0xFE }, W("Façade\0"), Png()))));
        // Version 4 uses 7-bit frame sizes, UTF-8 (encoding 3) and UTF-16 big-endian without a BOM
        // (encoding 2).
        byte[] v4 = Id3(4, Cat(Id3Frame("TIT2", Cat(new byte[] { 3 }, Encoding.UTF8.GetBytes("T2é\0")), 7),
            Id3Frame("TPE1", Cat(new byte[] { 2 }, Encoding.BigEndianUnicode.GetBytes("Bé")), 7),
            Id3Frame("APIC", Cat(new byte[] { 3 }, A("image/png\0"), new byte[] { 3 }, Encoding.UTF8.GetBytes("é\0"), Png()), 7)));
        // The picture bytes are not an image: the open itself is not checked, only HasError and a
        // null Image.
        byte[] bad = Id3(3, Id3Frame("APIC", Cat(new byte[] { 0 }, A("image/png\0"), new byte[] { 3, 0 }, A("not a picture"))));
        using (var t = new TDAudioThumbnail())
        {
            // One thumbnail is reused across files, so values from an earlier file must not carry
            // over.
            foreach (var file in new[] { Tuple.Create(v3, "Tö", "Ann", "Façade"), Tuple.Create(v4, "T2é", "Bé", "é") })
            {
                string path = Temp(file.Item1);
                Assert.True(t.OpenSource(path));
                Assert.Equal(new[] { file.Item2, file.Item3, "image/png", file.Item4 }, new[] { t.Title, t.Artist, t.ImageMIME, t.ImageDescription });
                Assert.False(t.HasError);
                Assert.Equal(8, t.Image.Width);
                File.Delete(path);
            }
            string badPath = Temp(bad);
            t.OpenSource(badPath);
            Assert.True(t.HasError);
            Assert.Null(t.Image);
            File.Delete(badPath);
        }
    }

    [Fact]
    public void WavFmtAndInfoChunks()
    {
        string path = Temp(WavWithInfo());
        using (var t = new TDAudioThumbnail { UseInfoAudio = true })
        {
            Assert.True(t.OpenSource(path));
            Assert.True(t.HasRiffInfoText);
            Assert.Equal(new[] { "Wave", "Bob" }, new[] { t.Title, t.Artist });
            Assert.Equal(new long[] { 1, 2, 44100, 176400, 4, 16 }, new long[] { t.AudioFormat, t.NumChannels, t.SampleRate, t.ByteRate, t.BlockAlign, t.BitsPerSample });
            // A streamed WAV leaves the RIFF size at 0xFFFFFFFF.
            byte[] streamed = WavWithInfo();
            // Overwrites the RIFF size at offset 4 with FF FF FF FF.
            BitConverter.GetBytes(-1).CopyTo(streamed, 4);
            File.WriteAllBytes(path, streamed);
            Assert.True(t.OpenSource(path));
            Assert.Equal(44100, (long)t.SampleRate);
        }
        File.Delete(path);
    }

    [Fact]
    public void AsfContentDescription()
    {
        string path = Temp(Asf());
        using (var t = new TDAudioThumbnail())
        {
            Assert.True(t.OpenSource(path));
            Assert.True(t.HasAsfHeader && t.HasAsfContent && t.HasAsfExtendedContent);
            Assert.False(t.HasError);
            Assert.Equal(new[] { "Asf", "Carl", "(c)", "Disc" }, new[] { t.Title, t.Artist, t.Copyright, t.Album });
            byte[] bad = Asf();
            // Offset 54 is 30 (outer head) + 16 + 8, the low byte of the title length.
            bad[54] = 100; // the title's declared size runs past its object
            File.WriteAllBytes(path, bad);
            t.OpenSource(path);
            Assert.True(t.HasError);
            Assert.Null(t.Title);
        }
        File.Delete(path);
    }

    [Fact]
    public void InfoExtraListsUnreadFrames()
    {
        using (var t = new TDAudioThumbnail { UseInfoExtra = true })
        {
            foreach (var file in new[] { Tuple.Create(Mp3(), "TXXX"), Tuple.Create(WavWithInfo(), "ISFT"), Tuple.Create(Asf(), "WM/Mood") })
            {
                string path = Temp(file.Item1);
                Assert.True(t.OpenSource(path));
                // Each file must leave exactly one unmapped item in the list.
                Assert.Equal(new[] { file.Item2 }, t.InfoExtraList.Select(e => e.Name));
                File.Delete(path);
            }
        }
    }

    [Fact]
    public void TextFailsAndBareFrameOpens()
    {
        // The last file is a bare four-byte MPEG frame header with no tag in front of it.
        string mp3 = Temp(Mp3()), text = Temp(A("plain text, not audio")), bare = Temp(new byte[] { 0xFF, 0xF3, 0x54, 0xC4 });
        using (var t = new TDAudioThumbnail())
        {
            Assert.True(t.OpenSource(mp3));
            Assert.False(t.OpenSource(text));
            // The failed open clears the tags and picture kept from the MP3.
            Assert.Null(t.Title);
            Assert.Null(t.Image);
            Assert.Equal(TDAudioHeaderType.Unknown, t.AudioHeaderType);
            Assert.True(t.OpenSource(bare));
            Assert.Equal(new object[] { TDAudioHeaderType.MP3, TDMP3Mpeg.Mpeg2, TDMP3BitRateMpeg2.Rate40, TDMP3Mode.Mono },
                new object[] { t.AudioHeaderType, t.MP3Mpeg, t.MP3BitRateMpeg2, t.MP3Mode });
        }
        File.Delete(mp3); File.Delete(text); File.Delete(bare);
    }

    [Fact]
    public unsafe void WaveDataLoadsReadsAndMixes()
    {
        // Three stereo frames, 12 data bytes.
        string path = Temp(Wav(2, 44100, 16, Stereo16(0, 0, 1000, -1000, 2000, -2000), new byte[0]));
        using (var w = new TDWaveData(path))
        {
            Assert.True(w.HasData);
            Assert.Equal(new[] { 1, 2, 44100, 16, 3 }, new[] { w.AudioFormat, w.NumChannels, w.SampleRate, w.BitsPerSample, w.SampleCount });
            // 12 bytes over 176400 bytes per second, in units of 1/10,000,000 s: 680.
            Assert.Equal(12L * 10000000 / 176400, w.Duration);
            Assert.Equal(-1000, w.GetDataInt16(1, 1));
            // The byte getters take a byte offset within a frame: offset 0 of frame 1 is the low
            // byte of the left sample, 1000.
            Assert.Equal(0xE8, w.GetDataByte(0, 1)); // 1000 = 0x03E8
            Assert.Equal((sbyte)-4, w.GetDataInt8(3, 1)); // -1000 = 0xFC18
            short[] add = { 3000, 3000, 4000, 4000 };
            // Eight bytes added at byte offset 4, which is frame 1, are averaged with the existing
            // data: (1000 + 3000) / 2 = 2000 and (-1000 + 3000) / 2 = 1000.
            fixed (short* p = add) Assert.True(w.AddData(4, (IntPtr)p, 8));
            Assert.Equal(new short[] { 0, 2000, 1000, 3000, 1000 }, new[] { w.GetDataInt16(0, 0), w.GetDataInt16(0, 1), w.GetDataInt16(1, 1), w.GetDataInt16(0, 2), w.GetDataInt16(1, 2) });
        }
        File.Delete(path);
    }

    [Fact]
    public void ConvertToPcmConvertsSamples()
    {
        string path = Temp(Wav(2, 44100, 16, Stereo16(0, 0, 256, 256, 2560, 512, 3000, 3000), new byte[0]));
        using (var w = new TDWaveData(path))
        {
            // Halving the rate keeps frames 0 and 2, and 8-bit output is unsigned, offset by 128.
            var mono8 = w.ConvertToPCM(TDSoundNumChannels.Mono, TDSoundSampleRate.Rate22050, TDSoundBitsPerSample.Bits8);
            Assert.Equal(new[] { 1, 22050, 8, 2 }, new[] { mono8.NumChannels, mono8.SampleRate, mono8.BitsPerSample, mono8.SampleCount });
            Assert.Equal(new byte[] { 128, 134 }, new[] { mono8.GetDataByte(0, 0), mono8.GetDataByte(0, 1) }); // (2560 + 512) / 2 >> 8 = 6
            var wide = w.ConvertToPCM(TDSoundNumChannels.Stereo, TDSoundSampleRate.Rate44100, TDSoundBitsPerSample.Bits24);
            // 24-bit values are the 16-bit ones times 256: 256 * 256 = 65536.
            Assert.Equal(new[] { 65536, 3000 * 256 }, new[] { wide.GetDataInt24(0, 1), wide.GetDataInt24(1, 3) });
            // 8-bit unsigned mono to 16-bit stereo at twice the rate: channel repeated, nearest sample
            var up = mono8.ConvertToPCM(TDSoundNumChannels.Stereo, TDSoundSampleRate.Rate44100, TDSoundBitsPerSample.Bits16);
            // 128 becomes 0 and 134 becomes 6, and both are scaled by 256 for 16-bit output.
            Assert.Equal(new short[] { 0, 6 * 256, 6 * 256 }, new[] { up.GetDataInt16(0, 0), up.GetDataInt16(0, 1), up.GetDataInt16(1, 3) });
        }
        File.Delete(path);
    }
}
