/*
 * Builds RIFF media in memory, namely AVI files with three one-colour 8 x 4 frames and optional
 * PCM, and WAV files of silence. It then checks what the video thumbnail, the video player and the
 * sound player report and draw. Times are in 100-ns units, so one frame at 10 a second lasts
 * 1000000 and three frames 3000000. The bytes reach the readers through a temp file path, a
 * HGlobal copy from Native with its length, and a TDMemoryPointer; the caller frees the copy and
 * pins managed buffers with GCHandle while drawing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using ZendeLor;

public class VideoTests
{
    static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s);
    static byte[] Ints(params int[] v) => v.SelectMany(BitConverter.GetBytes).ToArray();
    static byte[] Shorts(params int[] v) => v.SelectMany(x => BitConverter.GetBytes((short)x)).ToArray();

    static byte[] Chunk(string id, params byte[][] parts)
    {
        byte[] b = parts.SelectMany(x => x).ToArray();
        // RIFF chunk: a 4-character id, the 32-bit data length, the data, then one pad byte when
        // the length is odd, which the length does not count.
        return Ascii(id).Concat(Ints(b.Length)).Concat(b).Concat(new byte[b.Length & 1]).ToArray();
    }

    // 8 kHz mono 16-bit PCM, as a WAVEFORMATEX.
    static readonly byte[] Pcm = Shorts(1, 1).Concat(Ints(8000, 16000)).Concat(Shorts(2, 16)).ToArray();

    /// <summary>
    /// Samples 16-bit mono samples of silence: Wav(800) holds 1600 data bytes, 0.1 s at 8000
    /// samples a second.
    /// </summary>
    internal static byte[] Wav(int Samples) => Chunk("RIFF", Ascii("WAVE"), Chunk("fmt ", Pcm), Chunk("data", new byte[Samples * 2]));

    // BT.601 Y, U, V of red, green and blue.
    static readonly int[][] Yuv = { new[] { 81, 90, 240 }, new[] { 145, 54, 34 }, new[] { 41, 240, 110 } };

    /// <summary>
    /// An 8 x 4 AVI at 10 frames a second: red, green, blue frames, with 0.3 s of PCM when asked.
    /// </summary>
    internal static byte[] Avi(bool Nv12, bool Audio)
    {
        // NV12 is 32 Y bytes, then 16 bytes alternating U and V for the 4 x 2 chroma samples; YUY2
        // is 64 bytes in Y, U, Y, V order, two bytes a pixel.
        var Frames = Yuv.Select(c => Nv12
            ? Enumerable.Repeat((byte)c[0], 32).Concat(Enumerable.Range(0, 16).Select(i => (byte)c[1 + i % 2])).ToArray()
            : Enumerable.Range(0, 64).Select(i => (byte)(i % 2 == 0 ? c[0] : c[1 + i / 2 % 2])).ToArray());
        // In strh, scale 1 and rate 10 give 10 frames a second and the length is 3 frames. strf is
        // a 40-byte BITMAPINFOHEADER: width 8, height 4, one plane, 12 or 16 bits a pixel, and the
        // FOURCC as compression.
        byte[] Video = Chunk("LIST", Ascii("strl"),
            Chunk("strh", Ascii("vids" + (Nv12 ? "NV12" : "YUY2")), Ints(0, 0, 0, 1, 10, 0, 3, 0, 0, 0, 0, 0)),
            Chunk("strf", Ints(40, 8, 4), Shorts(1, Nv12 ? 12 : 16), Ascii(Nv12 ? "NV12" : "YUY2"), Ints(0, 0, 0, 0, 0)));
        // Rate 16000 over scale 2 is 8000 samples a second, and a length of 2400 samples is 0.3 s,
        // matching the 4800 bytes of silence in the 01wb chunk.
        byte[] Sound = Audio ? Chunk("LIST", Ascii("strl"), Chunk("strh", Ascii("auds\0\0\0\0"), Ints(0, 0, 0, 2, 16000, 0, 2400, 0, 0, 2, 0, 0)), Chunk("strf", Pcm)) : new byte[0];
        // movi holds the three frames as stream 00 chunks, then the sound as one stream 01 chunk;
        // no idx1 index follows.
        byte[] Movi = Frames.SelectMany(f => Chunk("00dc", f)).Concat(Audio ? Chunk("01wb", new byte[4800]) : new byte[0]).ToArray();
        return Chunk("RIFF", Ascii("AVI "), Chunk("LIST", Ascii("hdrl"), Chunk("avih", new byte[56]), Video, Sound), Chunk("LIST", Ascii("movi"), Movi));
    }

    internal static IntPtr Native(byte[] Data)
    {
        IntPtr p = Marshal.AllocHGlobal(Data.Length);
        Marshal.Copy(Data, 0, p, Data.Length);
        return p;
    }

    /// <summary>
    /// Reads pixel (X, Y) of a 16-pixel-wide int buffer as ARGB.
    /// </summary>
    static Color Pixel(int[] Buffer, int X, int Y) => Color.FromArgb(Buffer[Y * 16 + X]);

    [Fact]
    public void VideoThumbnailOpensAviFromPathAndMemoryAndDrawsTheFrameAsked()
    {
        string Path = System.IO.Path.GetTempFileName();
        foreach (bool Nv12 in new[] { false, true })
        {
            // Audio goes with NV12, so one pass is YUY2 video alone and the other NV12 video with
            // sound.
            byte[] Data = Avi(Nv12, Nv12);
            File.WriteAllBytes(Path, Data);
            IntPtr p = Native(Data);
            using (var t = new TDVideoThumbnail())
            {
                Assert.True(t.OpenSource(Path));
                Assert.True(t.OpenSource(p, Data.Length));
                Assert.True(t.OpenSource(new TDMemoryPointer(p, Data.Length)));
                Assert.Equal(new object[] { true, Nv12, Nv12 ? TDFileType.VideoAudio : TDFileType.Video, Nv12 ? TDVideoFormatType.NV12 : TDVideoFormatType.YUY2 },
                    new object[] { t.HasVideo, t.HasAudio, t.FileType, t.FormatType });
                Assert.Equal(new long[] { 8, 4, 10, 1, 3000000 }, new long[] { t.Width, t.Height, t.Numerator, t.Denominator, t.Duration });
                var Buffer = new int[16 * 8];
                var h = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
                for (int Frame = 0; Frame < 3; Frame++)
                {
                    // Sampling half a frame into each frame (500000, 1500000, 2500000) must give
                    // red, green and blue in turn.
                    Assert.True(t.MakeSample(Frame * 1000000 + 500000));
                    Assert.True(t.MakeFrameImage(h.AddrOfPinnedObject(), 16, 8, new RectangleF(0, 0, 16, 8)));
                    Color c = Pixel(Buffer, 7, 3);
                    int[] Rgb = { c.R, c.G, c.B };
                    // The frame's own channel must be above 200 and the other two below 60, which
                    // leaves room for an inexact YUV to RGB conversion.
                    Assert.True(Rgb[Frame] > 200 && Rgb.Where((v, i) => i != Frame).All(v => v < 60), "frame " + Frame + ": " + c);
                }
                // 3000000 is the end of the third frame, past the last sample.
                Assert.False(t.MakeSample(3000000));
                h.Free();
            }
            Marshal.FreeHGlobal(p);
        }
        File.WriteAllBytes(Path, Wav(800));
        using (var t = new TDVideoThumbnail())
        {
            Assert.True(t.OpenSource(Path));
            // 800 samples at 8000 a second last 0.1 s, which is 1000000 here.
            Assert.Equal(new object[] { TDFileType.Audio, false, 1000000L }, new object[] { t.FileType, t.HasVideo, t.Duration });
            File.WriteAllText(Path, "not a video at all");
            // A failed open on the same reader resets FileType to Unknown.
            Assert.False(t.OpenSource(Path));
            Assert.Equal(TDFileType.Unknown, t.FileType);
        }
        File.Delete(Path);
    }

    [Fact]
    public void VideoThumbnailDrawsThePlaceholderInTheMiddle()
    {
        // A 4 x 4 opaque red placeholder, drawn into a 16 x 8 buffer that starts all zero.
        var Error = Enumerable.Repeat(unchecked((int)0xFFFF0000), 4 * 4).ToArray();
        var Buffer = new int[16 * 8];
        var e = GCHandle.Alloc(Error, GCHandleType.Pinned);
        var b = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
        using (var t = new TDVideoThumbnail())
            Assert.True(t.MakeFrameImageError(e.AddrOfPinnedObject(), 4, 4, b.AddrOfPinnedObject(), 16, 8, new RectangleF(0, 0, 16, 8)));
        e.Free();
        b.Free();
        // The 8 x 4 middle half, narrowed to the 4-pixel placeholder: columns 6 to 9, rows 2 to 5.
        Assert.Equal(Color.Red.ToArgb(), Pixel(Buffer, 7, 3).ToArgb());
        Assert.Equal(0, Pixel(Buffer, 4, 3).ToArgb());
        Assert.Equal(0, Pixel(Buffer, 7, 0).ToArgb());
    }

    [Fact]
    public void VideoPlayerOpensAviFromMemoryAndMovesToTheFrameAsked()
    {
        byte[] Data = Avi(false, true);
        IntPtr p = Native(Data);
        using (var v = new TDVideoPlayer())
        {
            Assert.True(v.OpenSource(p, Data.Length));
            Assert.Equal(new object[] { true, true, true, TDFileType.VideoAudio, TDVideoFormatType.YUY2, TDPlayerState.Stop, new Size(8, 4) },
                new object[] { v.HasHandle, v.HasVideo, v.HasAudio, v.FileType, v.FormatType, v.State, v.Size });
            // Stride 16 is 8 pixels at 2 bytes each for YUY2.
            Assert.Equal(new long[] { 10, 16, 3000000 }, new long[] { v.FrameRate, v.Stride, v.Duration });
            v.AudioDelay = 250;
            Assert.Equal(250, v.AudioDelay);
            v.Position = 2500000;
            // Position 2500000 lands in frame 2, and SamplePosition reports that frame's start,
            // 2000000.
            Assert.Equal(2000000, v.SamplePosition);
            v.VideoPosition = 1200000;
            // VideoPosition moves Position to the exact time given, while SamplePosition snaps to
            // the start of the frame.
            Assert.Equal(new long[] { 1000000, 1200000 }, new long[] { v.SamplePosition, v.Position });
            v.Release();
            Assert.False(v.HasHandle);
        }
        Marshal.FreeHGlobal(p);
    }

    [Fact]
    public void SoundPlayerOpensWavFromMemory()
    {
        byte[] Data = Wav(1600);
        IntPtr p = Native(Data);
        using (var s = new TDSoundPlayer())
        {
            s.Repeat = false;
            Assert.True(s.OpenSource(p, Data.Length));
            // 1600 samples at 8000 a second last 0.2 s; Repeat keeps the value set before opening.
            Assert.Equal(new object[] { true, 2000000L, TDAudioFormatType.PCM, false }, new object[] { s.HasHandle, s.Duration, s.GetAudioFormatType(), s.Repeat });
            s.Position = 1000000;
            Assert.False(s.HasError);
            // An empty TDMemoryPointer fails to open and clears the earlier state: no handle, zero
            // duration, no format and no memory.
            Assert.False(s.OpenSource(new TDMemoryPointer()));
            Assert.Equal(new object[] { false, 0L, TDAudioFormatType.None, false }, new object[] { s.HasHandle, s.Duration, s.GetAudioFormatType(), s.MemoryPointer.HasMemory });
        }
        Marshal.FreeHGlobal(p);
    }
}
