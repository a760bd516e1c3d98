using System;
using System.IO;
using Xunit;
using ZendeLor;

public class MemoryTests
{
    [Fact]
    public void FileMemoryLoadsComparesAndExports()
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5 });
        using (var a = new TDFileMemory(path))
        using (var b = TDFileMemory.FromByteArray(new byte[] { 1, 2, 3, 4, 5 }))
        {
            Assert.Equal(5, a.ByteSize);
            Assert.True(a.IsEquals(b));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, a.ToByteArray());
        }
        File.Delete(path);
    }
}
