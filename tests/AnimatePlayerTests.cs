/*
 * Opens the same GIF three ways, by pointer and size, by memory object and by path, and expects
 * the same file type, frame count, loop count and size from each. One player is then stepped and
 * played, with each drawn frame compared against GifFile's expected pixels. A second test expects
 * a single PNG to open as a picture and three junk bytes to open as nothing.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;
using ZendeLor;

public class AnimatePlayerTests
{
    [Fact]
    public void StepsAndPlays()
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, GifFile.Disposals);
        using (TDFileMemory memory = TDFileMemory.FromByteArray(GifFile.Disposals))
        {
            // Only the third player gets GifFile.Back as its background, and it is the only one
            // drawn and compared.
            var players = new[] { new TDAnimatePlayer(), new TDAnimatePlayer(), new TDAnimatePlayer { BackColor = GifFile.Back } };
            Assert.True(players[0].OpenSource(memory.Memory.Memory, memory.ByteSize));
            Assert.True(players[1].OpenSource(memory.Memory));
            Assert.True(players[2].OpenSource(path));
            foreach (TDAnimatePlayer p in players)
            {
                Assert.Equal(TDFileType.Animate, p.FileType);
                Assert.Equal(4, p.FrameCount);
                Assert.Equal(2, p.LoopCount);
                Assert.Equal(new Size(3, 1), p.Size);
            }
            TDAnimatePlayer a = players[2];
            // Revisiting frame 1 after frame 3 checks that seeking backwards rebuilds the same
            // image.
            foreach (int i in new[] { 0, 1, 2, 3, 1 })
            {
                a.FramePosition = i;
                Assert.Equal(TDFrameState.Video, a.MakeFrame());
                Assert.Equal(GifFile.Shown[i], GifFile.Draw(a.MakeFrameImage));
            }
            // With no new position set, a second MakeFrame has nothing to produce.
            Assert.Equal(TDFrameState.Nothing, a.MakeFrame());
            // Playing shows frame 2 at once, frame 3 after frame 2's 0.3 s, then ends.
            Assert.True(a.Play());
            Assert.True(a.WaitForFrame(0));
            Assert.Equal(TDFrameState.Video, a.MakeFrame());
            Assert.Equal(GifFile.Shown[2], GifFile.Draw(a.MakeFrameImage));
            // A 10 wait is shorter than frame 2's 0.3 s delay, while 1000 is long enough.
            Assert.False(a.WaitForFrame(10));
            Assert.True(a.WaitForFrame(1000));
            Assert.Equal(TDFrameState.Video, a.MakeFrame());
            Assert.Equal(GifFile.Shown[3], GifFile.Draw(a.MakeFrameImage));
            Assert.Equal(TDFrameState.Ended, a.MakeFrame());
            Assert.Equal(TDPlayerState.Stop, a.State);
            Assert.True(a.Play());
            Assert.True(a.Pause());
            // Pausing an already paused player fails.
            Assert.False(a.Pause());
            Assert.True(a.Stop());
            Assert.Equal(0, a.FrameIndex);
        }
        File.Delete(path);
    }

    [Fact]
    public void OnePictureOpensAsPicture()
    {
        var stream = new MemoryStream();
        using (var bitmap = new Bitmap(5, 2))
        {
            bitmap.Save(stream, ImageFormat.Png);
        }
        var a = new TDAnimatePlayer();
        Assert.True(a.OpenSource(TDFileMemory.FromByteArray(stream.ToArray()).Memory));
        Assert.Equal(TDFileType.Picture, a.FileType);
        Assert.Equal(new Size(5, 2), a.Size);
        // A failed open resets FileType even after an earlier success, and Play then fails.
        Assert.False(a.OpenSource(TDFileMemory.FromByteArray(new byte[] { 1, 2, 3 }).Memory));
        Assert.Equal(TDFileType.Unknown, a.FileType);
        Assert.False(a.Play());
    }
}
