/*
 * Builds a two-frame 2 x 2 GIF, opens it from memory and then from a path, and checks the frame
 * count, the aspect ratio and the first frame drawn at the corrected size.
 */
using System.Drawing;
using System.IO;
using Xunit;
using ZendeLor;

public class AnimateThumbnailTests
{
    [Fact]
    public void ReadsAnimationAndDrawsFirstFrame()
    {
        // 2 x 2, pixel aspect byte 113 (2.0): frame 0 is R, transparent, B, G.
        byte[] gif = GifFile.Make(2, 2, 0, new[] { 0, 0, 2, 2, 10, 0, 0, 1, 0, 3, 2 }, new[] { 0, 0, 1, 1, 10, 0, -1, 3 });
        // GIF gives the ratio as (byte + 15) / 64, so 113 yields 128 / 64 = 2.0, and the reported
        // height halves from 2 to 1.
        gif[12] = 113;
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, gif);
        var t = new TDAnimateThumbnail { BackColor = GifFile.Back };
        Assert.True(t.OpenSource(TDFileMemory.FromByteArray(gif).Memory));
        Assert.True(t.OpenSource(path));
        Assert.Equal(TDFileType.Animate, t.FileType);
        Assert.Equal(2, t.FrameCount);
        Assert.Equal(2.0f, t.PixelAspectRatio);
        Assert.Equal(2, t.Width);
        Assert.Equal(1, t.Height);
        Assert.Equal(new[] { GifFile.R, GifFile.Back }, GifFile.Draw(2, 1, m => t.MakeFrameImage(m, 2, 1, new RectangleF(0, 0, 2, 1))));
        File.Delete(path);
    }
}
