/*
 * Checks rotation sizing and drawing on small numbered images: Image fills pixel i with first + i
 * (or zeros), and Row keeps only the low byte, so each expected value names a source pixel by its
 * number.
 */
using System.Drawing;
using Xunit;
using ZendeLor;

public unsafe class RotationTests
{
    static ZendeLorImage Image(int width, int height, uint first)
    {
        var image = new ZendeLorImage(0, width, height);
        for (int i = 0; i < width * height; i++) ((uint*)image.Memory)[i] = first == 0 ? 0 : first + (uint)i;
        return image;
    }

    static uint[] Row(ZendeLorImage image, int y)
    {
        var row = new uint[image.Width];
        for (int x = 0; x < row.Length; x++) row[x] = ((uint*)image.Memory)[y * image.MemoryWidth + x] & 0xFF;
        return row;
    }

    [Fact]
    public void RotationGeometry()
    {
        Assert.Equal(141, ZendeLorRotation.GetImageRotationSize(98, 98));
        Assert.Equal(new Size(50, 100), ZendeLorRotation.GetRotationSize(50, 25, 100, 50, 90));
    }

    [Fact]
    public void DrawsScaledAndRotatedIntoClip()
    {
        ZendeLorImage source = Image(4, 2, 0xFF000001), target = Image(8, 4, 0);
        ZendeLorRotation.DrawImageFastInside(new ZendeLorClip(target, new Rectangle(0, 0, 7, 4)), 0, 0, 0, 0, 8, 4, source, 0, 0, 4, 2, 0);
        // Doubling the 4-pixel row gives source pixels two columns each but starts one step in (1,
        // then 2, 2, 3, 3, 4, 4), and the clip width of 7 leaves column 7 at 0.
        Assert.Equal(new uint[] { 1, 2, 2, 3, 3, 4, 4, 0 }, Row(target, 0));
        Assert.Equal(new uint[] { 5, 6, 6, 7, 7, 8, 8, 0 }, Row(target, 2));

        target = Image(8, 4, 0);
        ZendeLorRotation.DrawImageFastTransparent(new ZendeLorClip(target, new Rectangle(0, 0, 8, 4)), 4, 2, 0, 0, 8, 4, source, 2, 1, 4, 2, 180, 0xFF000007);
        // Pixel 7 equals the key colour, so it is never drawn; row 2 shows 8 and 6 twice each in
        // reversed order, and row 0 stays empty.
        Assert.Equal(new uint[] { 0, 0, 8, 8, 0, 0, 6, 6 }, Row(target, 2));
        Assert.Equal(new uint[8], Row(target, 0));
    }
}
