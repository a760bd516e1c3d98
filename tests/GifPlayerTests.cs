using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;
using ZendeLor;

public class GifPlayerTests
{
    [Fact]
    public void PlaysFromPathMemoryAndDownload()
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, GifFile.Disposals);
        using (TDFileMemory memory = TDFileMemory.FromByteArray(GifFile.Disposals))
        using (TDDownloadMemory download = TDDownloadMemory.FromByteArray(GifFile.Disposals))
        {
            var players = new[] { new TDGifPlayer(), new TDGifPlayer(), new TDGifPlayer() };
            Assert.True(players[0].OpenSource(path));
            Assert.True(players[1].OpenSource(memory.Memory));
            Assert.True(players[2].OpenSource(download));
            foreach (TDGifPlayer p in players)
            {
                Assert.Equal(4, p.FrameCount);
                Assert.Equal(10000000L, p.Duration);
                Assert.Equal(2, p.LoopCount);
                Assert.Equal(new Size(3, 1), p.Size);
            }
            TDGifPlayer q = players[2];
            Assert.Equal(TDFrameState.Nothing, q.MakeFrame());
            Assert.True(q.Play());
            Assert.Equal(TDFrameState.Nothing, q.MakeFrame());
            Thread.Sleep(150);
            Assert.Equal(TDFrameState.Video, q.MakeFrame());
            Assert.Equal(1, q.FrameIndex);
            Assert.True(q.Pause());
            Assert.False(q.Pause());
            Assert.Equal(TDFrameState.Nothing, q.MakeFrame());
            Assert.True(q.Play());
            q.Position = 9500000;
            Assert.Equal(TDFrameState.Update, q.MakeFrame());
            Assert.Equal(3, q.FrameIndex);
            Thread.Sleep(150);
            Assert.Equal(TDFrameState.Ended, q.MakeFrame());
            Assert.Equal(TDPlayerState.Stop, q.State);
            Assert.Equal(GifFile.Shown[0], GifFile.Draw(q.MakeFrameImage));
            Assert.True(q.Play());
            q.Position = 6000000;
            Assert.True(q.Stop());
            Assert.Equal(0, q.FrameIndex);
            Assert.Equal(TDFrameState.Update, q.MakeFrame());
            // What is no GIF, or a GIF cut short, does not open and leaves nothing behind.
            byte[] cut = new byte[60];
            Array.Copy(GifFile.Disposals, cut, cut.Length);
            foreach (byte[] bad in new[] { Encoding.ASCII.GetBytes("no picture here"), cut })
            {
                Assert.False(q.OpenSource(TDDownloadMemory.FromByteArray(bad)));
                Assert.False(q.HasHandle);
                Assert.Equal(0, q.FrameCount);
            }
        }
        File.Delete(path);
    }

    [Fact]
    public void ComposesEachDisposalAndTransparency()
    {
        var p = new TDGifPlayer { BackColor = GifFile.Back };
        Assert.True(p.OpenSource(TDFileMemory.FromByteArray(GifFile.Disposals).Memory));
        long[] starts = { 0, 1000000, 3000000, 6000000 };
        for (int i = 0; i < 4; i++)
        {
            p.Position = starts[i];
            Assert.Equal(i, p.FrameIndex);
            Assert.Equal(GifFile.Shown[i], GifFile.Draw(p.MakeFrameImage));
        }
        p.Position = 1500000;
        Assert.Equal(GifFile.Shown[1], GifFile.Draw(p.MakeFrameImage));
        p.Position = 3000000;
        Assert.Equal(GifFile.Shown[2], GifFile.Draw(p.MakeFrameImage));
    }
}
