/*
 * Covers the memory helpers: TDFileMemory loaded from a path, stream, reader or array, with
 * comparison and export, and loaders that must survive short reads. Also covered are TDSoundMemory
 * comparison, sub-pointers read through TDFileMemoryStream, and ZendeLorTime FILETIME conversion
 * at its range ends. Finally, TDFileReader must tell RIFF WAVE and ID3 headers from plain text.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using ZendeLor;

public class MemoryTests
{
    // A stream that hands out at most two bytes a read, as a network stream may.
    class Trickle : MemoryStream
    {
        public Trickle(byte[] data) : base(data) { }
        /// <summary>
        /// Each read is capped at two bytes, so 5 bytes arrive as 2, 2 and 1; a loader that relies
        /// on one Read call would get only 2.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 2)); }
    }

    static string TempFile(byte[] data)
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, data);
        return path;
    }

    [Fact]
    public void FileMemoryLoadsComparesAndExports()
    {
        byte[] data = { 1, 2, 3, 4, 5 };
        string path = TempFile(data);
        using (var file = new TDFileMemory(path))
        using (var stream = TDFileMemory.FromStream(new MemoryStream(data), 5))
        using (var array = TDFileMemory.FromByteArray(data))
        using (var other = TDFileMemory.FromByteArray(new byte[] { 1, 2, 3, 4, 6 }))
        {
            // Path, stream and array hold the same five bytes and compare equal; a different last
            // byte makes them unequal.
            Assert.True(file.IsEquals(stream));
            Assert.True(file.IsEquals(array));
            Assert.False(file.IsEquals(other));
            Assert.Equal(data, file.ToByteArray());
        }
        // A stream that returns a few bytes a read still loads whole; one that ends early fails.
        using (var trickle = TDFileMemory.FromStream(new Trickle(data), 5))
            Assert.Equal(data, trickle.ToByteArray());
        using (var trickle = TDFileMemory.FromBinaryReader(new BinaryReader(new Trickle(data)), 5))
            Assert.Equal(data, trickle.ToByteArray());
        // Asking for 6 bytes from a 5-byte source gives null rather than a partial block.
        Assert.Null(TDFileMemory.FromStream(new MemoryStream(data), 6));
        Assert.Null(TDFileMemory.FromBinaryReader(new BinaryReader(new MemoryStream(data)), 6));
        using (var missing = new TDFileMemory(path + ".none"))
            Assert.False(missing.HasMemory);
        using (var sound = new TDSoundMemory(path))
        using (var same = new TDSoundMemory(data))
        using (var differ = new TDSoundMemory(new byte[] { 9, 2, 3, 4, 5 }))
        {
            Assert.True(sound.EqualSound(same));
            Assert.False(sound.EqualSound(differ));
            Assert.Equal(data, sound.ToByteArray());
        }
        File.Delete(path);
    }

    [Fact]
    public void SubPointersAndMemoryStreamRead()
    {
        using (var file = TDFileMemory.FromByteArray(Encoding.ASCII.GetBytes("0123456789")))
        {
            // Offset 2 and length 5 select the characters "23456".
            TDMemoryPointer sub = file.Memory.GetSubPointer(2L, 5L);
            Assert.Equal(2, sub.Offset);
            Assert.Equal("23456", Encoding.ASCII.GetString(sub.GetStream().ToArray()));
            var stream = new TDFileMemoryStream(sub);
            var buffer = new byte[8];
            // Read takes "234", ReadByte takes '5', and the Read of 8 then returns only the one
            // remaining byte, '6'.
            Assert.Equal(3, stream.Read(buffer, 0, 3));
            Assert.Equal((int)'5', stream.ReadByte());
            Assert.Equal(1, stream.Read(buffer, 0, 8));
            Assert.Equal(-1, stream.ReadByte());
            // Two back from the end of the 5-byte view is position 3, which holds '5'.
            Assert.Equal(3, stream.Seek(-2, SeekOrigin.End));
            Assert.Equal((int)'5', stream.ReadByte());
            stream.Position = stream.Length;
            Assert.Equal(-1, stream.ReadByte());
        }
    }

    [Fact]
    public void FileTimeConvertsBothWays()
    {
        DateTime date = new DateTime(2020, 1, 1, 12, 30, 0);
        ulong fileTime = ZendeLorTime.DateToFileTime(date);
        // The date is taken as UTC, so it matches ToFileTimeUtc of the same date marked Utc.
        Assert.Equal((ulong)DateTime.SpecifyKind(date, DateTimeKind.Utc).ToFileTimeUtc(), fileTime);
        // FileToDateTime takes the high and the low 32 bits as two arguments.
        Assert.Equal(date, ZendeLorTime.FileToDateTime(fileTime >> 32, (uint)fileTime));
        Assert.Equal(new DateTime(1601, 1, 1), ZendeLorTime.FileToDateTime(0, 0));
        // Zero is 1601-01-01; a high half of 0x7FFFFFFF lies past year 9999 and gives MaxValue,
        // and a date before 1601 gives 0.
        Assert.Equal(DateTime.MaxValue, ZendeLorTime.FileToDateTime(0x7FFFFFFF, 0));
        Assert.Equal(0ul, ZendeLorTime.DateToFileTime(new DateTime(1600, 1, 1)));
    }

    [Fact]
    public void FileReaderTellsHeaderType()
    {
        var wave = new MemoryStream();
        var w = new BinaryWriter(wave);
        w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        // A 44-byte PCM WAV header: RIFF size 36, a 16-byte fmt chunk, format 1, mono, 8000 Hz,
        // 8000 bytes/s, block align 1, 8 bits, and an empty data chunk.
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
        w.Write(Encoding.ASCII.GetBytes("data")); w.Write(0);
        byte[] id3 = new byte[64];
        Encoding.ASCII.GetBytes("ID3").CopyTo(id3, 0);
        // ID3v2 header with version 3 and 20 in the last size byte, so the tag body fits in the 64
        // bytes.
        id3[3] = 3; id3[9] = 20;
        byte[] streamed = wave.ToArray();
        // 0xFFFFFFFF as RIFF size must still open.
        BitConverter.GetBytes(-1).CopyTo(streamed, 4); // a streamed WAV's RIFF size
        string streamedPath = TempFile(streamed), wavePath = TempFile(wave.ToArray()), id3Path = TempFile(id3), textPath = TempFile(Encoding.ASCII.GetBytes("just text"));
        using (var reader = new TDFileReader())
        {
            Assert.True(reader.OpenSource(wavePath));
            Assert.Equal(TDHeaderType.RiffWave, reader.HeaderType);
            Assert.True(reader.OpenSource(streamedPath));
            Assert.True(reader.OpenSource(id3Path));
            Assert.Equal(TDHeaderType.ID3, reader.HeaderType);
            // Text has no known header, and HasHeader is false after the failed open.
            Assert.False(reader.OpenSource(textPath));
            Assert.False(reader.HasHeader);
        }
        File.Delete(streamedPath); File.Delete(wavePath); File.Delete(id3Path); File.Delete(textPath);
    }
}
