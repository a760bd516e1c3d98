/*
 * Plays the four-frame test GIF through TDGifPlayer opened from a path, a TDFileMemory pointer and
 * a TDDownloadMemory. It checks the timing in 100 ns ticks, the MakeFrame states as play, pause,
 * seek and the end happen, disposal and transparency, a still GIF that refuses to play, and pixel
 * aspect in three players.
 */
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
                // Delays of 10 + 20 + 30 + 40 hundredths make 1.0 s, which is 10,000,000 ticks of
                // 100 ns; the loop count 2 comes from the NETSCAPE2.0 block.
                Assert.Equal(10000000L, p.Duration);
                Assert.Equal(2, p.LoopCount);
                Assert.Equal(new Size(3, 1), p.Size);
            }
            TDGifPlayer q = players[2];
            // Frame 0 is current both before and just after Play, so no new frame is reported.
            Assert.Equal(TDFrameState.Nothing, q.MakeFrame());
            Assert.True(q.Play());
            Assert.Equal(TDFrameState.Nothing, q.MakeFrame());
            // After 150 ms the position has passed frame 0's end at 1,000,000 ticks but not frame
            // 1's end at 3,000,000, so index 1 is shown as Video.
            Thread.Sleep(150);
            Assert.Equal(TDFrameState.Video, q.MakeFrame());
            Assert.Equal(1, q.FrameIndex);
            Assert.True(q.Pause());
            // A second Pause returns false because the player is already paused, and MakeFrame
            // reports Nothing while paused.
            Assert.False(q.Pause());
            Assert.Equal(TDFrameState.Nothing, q.MakeFrame());
            Assert.True(q.Play());
            // 9,500,000 ticks falls in frame 3, which runs from 6,000,000 to 10,000,000; a seek is
            // reported as Update rather than Video.
            q.Position = 9500000;
            Assert.Equal(TDFrameState.Update, q.MakeFrame());
            Assert.Equal(3, q.FrameIndex);
            Thread.Sleep(150);
            // 150 ms more carries the position past 10,000,000, so MakeFrame reports Ended, State
            // becomes Stop, and frame 0's picture is drawn again.
            Assert.Equal(TDFrameState.Ended, q.MakeFrame());
            Assert.Equal(TDPlayerState.Stop, q.State);
            Assert.Equal(GifFile.Shown[0], GifFile.Draw(q.MakeFrameImage));
            Assert.True(q.Play());
            q.Position = 6000000;
            // Stop after a seek into frame 3 puts FrameIndex back to 0, and the next MakeFrame
            // reports that change as Update.
            Assert.True(q.Stop());
            Assert.Equal(0, q.FrameIndex);
            Assert.Equal(TDFrameState.Update, q.MakeFrame());
            // What is no GIF, or a GIF cut short, does not open and leaves nothing behind.
            byte[] cut = new byte[60];
            // 60 bytes keep the 25-byte header with palette, the 19-byte NETSCAPE block and the
            // first 8-byte control block, then stop inside the first image descriptor before any
            // image data.
            Array.Copy(GifFile.Disposals, cut, cut.Length);
            foreach (byte[] bad in new[] { Encoding.ASCII.GetBytes("no picture here"), cut })
            {
                Assert.False(q.OpenSource(TDDownloadMemory.FromByteArray(bad)));
                // The failed open also leaves no handle and no frames from the GIF that was open
                // before.
                Assert.False(q.HasHandle);
                Assert.Equal(0, q.FrameCount);
            }
        }
        File.Delete(path);
    }

    [Fact]
    public void ComposesEachDisposalAndTransparency()
    {
        // Back is the grey that the background disposal of frame 2 clears to, seen as the middle
        // pixel of Shown[3].
        var p = new TDGifPlayer { BackColor = GifFile.Back };
        Assert.True(p.OpenSource(TDFileMemory.FromByteArray(GifFile.Disposals).Memory));
        // Frame starts are the running sums of the delays: 0, 0.1, 0.3 and 0.6 s in ticks.
        long[] starts = { 0, 1000000, 3000000, 6000000 };
        for (int i = 0; i < 4; i++)
        {
            p.Position = starts[i];
            Assert.Equal(i, p.FrameIndex);
            Assert.Equal(GifFile.Shown[i], GifFile.Draw(p.MakeFrameImage));
        }
        // Going back from frame 3 to the middle of frame 1 must recompose frame 1's picture, and
        // the forward seek to frame 2's exact start must then give frame 2's.
        p.Position = 1500000;
        Assert.Equal(GifFile.Shown[1], GifFile.Draw(p.MakeFrameImage));
        p.Position = 3000000;
        Assert.Equal(GifFile.Shown[2], GifFile.Draw(p.MakeFrameImage));
    }

    [Fact]
    public void StillGifDoesNotPlayOrSeek()
    {
        var p = new TDGifPlayer();
        // One 1 x 1 frame of colour 1 with no delay and no transparency; Play fails and the
        // Position setter leaves it at 0.
        Assert.True(p.OpenSource(TDFileMemory.FromByteArray(GifFile.Make(1, 1, 0, new[] { 0, 0, 1, 1, 0, 0, -1, 1 })).Memory));
        Assert.Equal(1, p.FrameCount);
        Assert.False(p.Play());
        p.Position = 100;
        Assert.Equal(0L, p.Position);
        Assert.Equal(TDFrameState.Nothing, p.MakeFrame());
    }

    [Fact]
    public void PixelAspectScalesTheWholeScreenInEveryPlayer()
    {
        // 2 x 4 with pixel aspect byte 113 (2.0), so 2 x 2: frame 0 is two rows R over two rows B,
        // frame 1 two rows G at the bottom.
        byte[] gif = GifFile.Make(2, 4, 0, new[] { 0, 0, 2, 4, 10, 0, -1, 1, 1, 1, 1, 3, 3, 3, 3 }, new[] { 0, 2, 2, 2, 10, 0, -1, 2, 2, 2, 2 });
        // Byte 12 is the pixel aspect byte of the logical screen descriptor, right after the
        // 6-byte signature and 6 bytes of screen size, background and flags; GIF reads it as (113
        // + 15) / 64 = 2.0.
        gif[12] = 113;
        uint R = GifFile.R, G = GifFile.G, B = GifFile.B;
        var shown = new[] { new[] { R, R, B, B }, new[] { R, R, G, G } };
        var rect = new RectangleF(0, 0, 2, 2);
        var g = new TDGifPlayer();
        var a = new TDAnimatePlayer();
        var t = new TDAnimateThumbnail();
        TDFileMemory file = TDFileMemory.FromByteArray(gif);
        // All three players open the same memory pointer.
        Assert.True(g.OpenSource(file.Memory) && a.OpenSource(file.Memory) && t.OpenSource(file.Memory));
        Assert.Equal(new Size(2, 2), g.Size);
        Assert.Equal(shown[0], GifFile.Draw(2, 2, m => t.MakeFrameImage(m, 2, 2, rect)));
        for (int i = 0; i < 2; i++)
        {
            g.Position = i * 1000000;
            // TDAnimatePlayer is driven by frame number and MakeFrame, while TDGifPlayer is driven
            // by time, with frame 1 starting at 10 hundredths, which is 1,000,000 ticks.
            a.FramePosition = i;
            Assert.Equal(TDFrameState.Video, a.MakeFrame());
            Assert.Equal(shown[i], GifFile.Draw(2, 2, m => g.MakeFrameImage(m, 2, 2, rect, rect)));
            Assert.Equal(shown[i], GifFile.Draw(2, 2, m => a.MakeFrameImage(m, 2, 2, rect, rect)));
        }
        file.Dispose();
    }
}
