/*
 * Checks that TDDownloadMemory filled from a stream, a BinaryReader or a byte array ends complete
 * with the whole data and a settable Cancel flag, and that Dispose drops the memory so ToArray
 * gives null. Streams shorter than the requested size leave it incomplete, and a null stream or an
 * empty array gives no object.
 */
using System.IO;
using Xunit;
using ZendeLor;

public class DownloadMemoryTests
{
    [Fact]
    public void FillsFromStreamReaderAndArray()
    {
        byte[] data = new byte[25000];
        // The cast wraps modulo 256, so i = 37 gives 259 and then 3; a shifted or dropped byte
        // changes the comparison with ToArray.
        for (int i = 0; i < data.Length; i++) data[i] = (byte)(i * 7);
        TDDownloadMemory[] all = {
            TDDownloadMemory.FromStream(new MemoryStream(data), data.Length),
            TDDownloadMemory.FromBinaryReader(new BinaryReader(new MemoryStream(data)), data.Length),
            TDDownloadMemory.FromByteArray(data) };
        foreach (TDDownloadMemory m in all)
        {
            Assert.True(m.Complete);
            Assert.Equal(25000, m.Position);
            Assert.Equal(25000, m.Size);
            Assert.False(m.Cancel);
            // Setting Cancel after the fill has completed does not change what ToArray returns.
            m.Cancel = true;
            Assert.True(m.Cancel);
            Assert.Equal(data, m.ToArray());
            m.Dispose();
            Assert.False(m.HasMemory);
            Assert.Null(m.ToArray());
        }
        // A stream shorter than the size asked for leaves the block incomplete, with no array.
        foreach (TDDownloadMemory m in new[] { TDDownloadMemory.FromStream(new MemoryStream(data, 0, 10), 20),
            TDDownloadMemory.FromBinaryReader(new BinaryReader(new MemoryStream(data, 0, 10)), 20) })
        {
            Assert.False(m.Complete);
            Assert.Equal(10, m.Position);
            Assert.Null(m.ToArray());
        }
        Assert.Null(TDDownloadMemory.FromStream(null, 10));
        Assert.Null(TDDownloadMemory.FromByteArray(new byte[0]));
    }
}
