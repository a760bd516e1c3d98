/*
 * Checks the ZendeLorGraphics drawing routines pixel by pixel: YUY2 and NV12 frames made of four
 * known YUV quadrant colours must come out as the expected ARGB at 1:1, enlarged and shrunk sizes.
 * ARGB images are drawn with and without alpha blending, and Bitmaps are quality-stretched so the
 * source is averaged. TDVideoPosition is tested separately: its lookup tables must be rewritten
 * only when the mapping changes. Every destination starts as 0xFF404040 grey, so pixels outside
 * the target stay recognisable. Checks sample quadrant centres, so filtering at quadrant edges
 * does not affect the results.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using Xunit;
using ZendeLor;

public unsafe class GraphicsTests
{
    // A 16 x 8 frame in quadrants: red, black / blue, white (BT.601 limited range Y, U, V).
    static readonly byte[][] Yuv = { new byte[] { 81, 90, 240 }, new byte[] { 16, 128, 128 }, new byte[] { 41, 240, 110 }, new byte[] { 235, 128, 128 } };
    /// <summary>
    /// Entry for entry, these are the ARGB colours of the Yuv quadrants.
    /// </summary>
    static readonly uint[] Rgb = { 0xFFFF0000, 0xFF000000, 0xFF0000FF, 0xFFFFFFFF };
    /// <summary>
    /// Top-left is 0, top-right 1, bottom-left 2 and bottom-right 3; for example (10, 5) gives 2 +
    /// 1 = 3.
    /// </summary>
    static int Quad(int x, int y) => (y < 4 ? 0 : 2) + (x < 8 ? 0 : 1);
    static readonly RectangleF Frame = new RectangleF(0, 0, 16, 8);

    /// <summary>
    /// Opaque grey 0x40, the colour that every check treats as untouched.
    /// </summary>
    static uint[] Buffer(int Size) { var d = new uint[Size]; for (int i = 0; i < Size; i++) d[i] = 0xFF404040; return d; }

    // The centre pixel of each quadrant of Rect in a buffer Width wide.
    static void AssertQuadrants(uint[] Colours, uint[] d, int Width, Rectangle r)
    {
        // Bit 1 of q picks the lower half and bit 0 the right half, each sampled at a quarter
        // point; for Rect (20, 0, 48, 24) and q = 3 this is row 6 + 12 = 18, column 20 + 12 + 24 =
        // 56.
        for (int q = 0; q < 4; q++)
            Assert.Equal(Colours[q].ToString("X8"), d[(r.Y + r.Height / 4 + (q >> 1) * r.Height / 2) * Width + r.X + r.Width / 4 + (q & 1) * r.Width / 2].ToString("X8"));
    }

    [Fact]
    public void Yuy2FrameGivesKnownColoursAtEveryScale()
    {
        ZendeLorGraphics.StartUp();
        var s = new byte[16 * 8 * 2];
        // YUY2 stores two pixels in four bytes as Y0 U Y1 V, so each pair of same-colour pixels
        // writes Y twice and a 16-pixel row is 32 bytes.
        for (int y = 0; y < 8; y++) for (int x = 0; x < 16; x += 2)
            { var c = Yuv[Quad(x, y)]; int i = (y * 16 + x) * 2; s[i] = s[i + 2] = c[0]; s[i + 1] = c[1]; s[i + 3] = c[2]; }
        var d = Buffer(100 * 30);
        var Position = new TDVideoPosition(0);
        fixed (byte* ps = s) fixed (uint* pd = d)
        {
            // Three targets: 1:1 at the origin, three times larger at x 20, and shrunk to 4 x 2 at
            // x 80.
            ZendeLorGraphics.DrawImageYUY2(Position, (IntPtr)ps, 32, 16, 8, Frame, (IntPtr)pd, 100, 30, new RectangleF(0, 0, 16, 8));
            ZendeLorGraphics.DrawImageYUY2Quality(Position, (IntPtr)ps, 32, 16, 8, Frame, (IntPtr)pd, 100, 30, new RectangleF(20, 0, 48, 24));
            ZendeLorGraphics.DrawImageYUY2Quality(Position, (IntPtr)ps, 32, 16, 8, Frame, (IntPtr)pd, 100, 30, new RectangleF(80, 0, 4, 2));
        }
        AssertQuadrants(Rgb, d, 100, new Rectangle(0, 0, 16, 8));
        AssertQuadrants(Rgb, d, 100, new Rectangle(20, 0, 48, 24));
        AssertQuadrants(Rgb, d, 100, new Rectangle(80, 0, 4, 2));
        // Row 24 is the first row below the 48 x 24 rectangle, so it must still be grey.
        Assert.Equal(0xFF404040, d[24 * 100 + 20]);
    }

    [Fact]
    public void Nv12FrameGivesKnownColoursAtEveryScale()
    {
        ZendeLorGraphics.StartUp();
        // 128 bytes of Y, then interleaved U and V at half resolution: 4 chroma rows of 16 bytes,
        // 192 bytes in all.
        var s = new byte[16 * 8 * 3 / 2];
        for (int y = 0; y < 8; y++) for (int x = 0; x < 16; x++)
        {
            var c = Yuv[Quad(x, y)];
            s[y * 16 + x] = c[0];
            // Chroma comes only from even rows and columns: U goes to column x and V to x + 1 of
            // chroma row y / 2.
            if (y % 2 == 0 && x % 2 == 0) { s[128 + y / 2 * 16 + x] = c[1]; s[128 + y / 2 * 16 + x + 1] = c[2]; }
        }
        var d = Buffer(160 * 30);
        var Whole = Buffer(16 * 8);
        fixed (byte* ps = s) fixed (uint* pd = d) fixed (uint* pw = Whole)
        {
            var Position = new TDVideoPosition(0);
            ZendeLorGraphics.DrawImageNV12(Position, 16, 8, (IntPtr)ps, 16, 8, Frame, (IntPtr)pd, 160, 30, new RectangleF(0, 0, 16, 8));
            // Source rows 1..6 at 5x: target row 15 is source row 4, the first row whose chroma
            // (row 2) is the bottom half's, even though the source top row is odd.
            ZendeLorGraphics.DrawImageNV12(Position, 16, 8, (IntPtr)ps, 16, 8, new RectangleF(0, 1, 16, 6), (IntPtr)pd, 160, 30, new RectangleF(20, 0, 80, 30));
            ZendeLorGraphics.DrawImageNV12Quality(Position, 16, 8, (IntPtr)ps, 16, 8, Frame, (IntPtr)pd, 160, 30, new RectangleF(105, 0, 48, 24));
            ZendeLorGraphics.DrawImageNV12Quality(Position, 16, 8, (IntPtr)ps, 16, 8, Frame, (IntPtr)pd, 160, 30, new RectangleF(155, 0, 4, 2));
            // This overload has no rectangles and fills the whole 16 x 8 buffer.
            ZendeLorGraphics.DrawImageNV12(new TDVideoPosition(0), 16, 8, (IntPtr)ps, 16, 8, (IntPtr)pw, 16, 8);
        }
        AssertQuadrants(Rgb, d, 160, new Rectangle(0, 0, 16, 8));
        // Rows and columns are both scaled 5x. Target row 14 reads source row 1 + 14 / 5, which is
        // 3 (red half). Row 15 reads row 4 (bottom half). Column 30 reads (30 - 20) / 5 = 2 on the
        // left, and column 90 reads 70 / 5 = 14 on the right.
        Assert.Equal(Rgb[0], d[14 * 160 + 30]);
        Assert.Equal(Rgb[2], d[15 * 160 + 30]);
        Assert.Equal(Rgb[3], d[15 * 160 + 90]);
        AssertQuadrants(Rgb, d, 160, new Rectangle(105, 0, 48, 24));
        AssertQuadrants(Rgb, d, 160, new Rectangle(155, 0, 4, 2));
        AssertQuadrants(Rgb, Whole, 16, new Rectangle(0, 0, 16, 8));
    }

    [Fact]
    public void Nv12EnlargedPartStaysInsideDestRectAndAlphaBlendsAtOneAndFiveTimes()
    {
        ZendeLorGraphics.StartUp();
        var s = new byte[16 * 8 * 3 / 2];
        // Half-transparent green over grey 0x40 gives 0xFF1F9F1F: about half of 64 (31) in each
        // channel, plus about half of 255 in green (159).
        var Green = new uint[] { 0x8000FF00 };
        var d = Buffer(40 * 20);
        var Dest = new Rectangle(10, 5, 12, 6);
        fixed (byte* ps = s) fixed (uint* pg = Green) fixed (uint* pd = d)
        {
            // The source is all zero bytes; a 4 x 2 part is enlarged three times into the 12 x 6
            // Dest.
            ZendeLorGraphics.DrawImageNV12(new TDVideoPosition(0), 16, 8, (IntPtr)ps, 16, 8, new RectangleF(4, 2, 4, 2), (IntPtr)pd, 40, 20, Dest);
            ZendeLorGraphics.DrawImageAlpha(new TDVideoPosition(0), (IntPtr)pg, 1, 1, 1, new RectangleF(0, 0, 1, 1), (IntPtr)pd, 40, 20, new RectangleF(0, 0, 1, 1));
            // A 1 x 1 pixel and a 5 x 5 block are blended, both outside Dest, which gives the 1 +
            // 25 = 26 pixels counted below.
            ZendeLorGraphics.DrawImageAlpha(new TDVideoPosition(0), (IntPtr)pg, 1, 1, 1, new RectangleF(0, 0, 1, 1), (IntPtr)pd, 40, 20, new RectangleF(30, 10, 5, 5));
        }
        for (int y = 0; y < 20; y++) for (int x = 0; x < 40; x++)
            Assert.Equal(Dest.Contains(x, y), d[y * 40 + x] != 0xFF404040 && d[y * 40 + x] != 0xFF1F9F1F);
        Assert.Equal(26, d.Count(c => c == 0xFF1F9F1F));
    }

    [Fact]
    public void ImageDrawsShrinkingAndEnlargingWithAndWithoutAlpha()
    {
        // Quadrants: opaque red, half-transparent green / opaque blue, transparent white.
        uint[] Colours = { 0xFFFF0000, 0x8000FF00, 0xFF0000FF, 0x00FFFFFF };
        // Opaque pixels pass through, half-green blends over grey to 0xFF1F9F1F, and fully
        // transparent white leaves the grey.
        uint[] Blended = { 0xFFFF0000, 0xFF1F9F1F, 0xFF0000FF, 0xFF404040 };
        var s = new uint[16 * 8];
        for (int i = 0; i < s.Length; i++) s[i] = Colours[Quad(i % 16, i / 16)];
        var d = Buffer(200 * 30);
        // Scales 3x, 0.75x, 1.5x with alpha, 0.25x quality, 0.25x quality with alpha, and 3x
        // quality.
        var Rects = new[] { new Rectangle(0, 0, 48, 24), new Rectangle(50, 0, 12, 6), new Rectangle(70, 0, 24, 12), new Rectangle(100, 0, 4, 2), new Rectangle(110, 0, 4, 2), new Rectangle(130, 0, 48, 24) };
        fixed (uint* ps = s) fixed (uint* pd = d)
        {
            var Position = new TDVideoPosition(0);
            ZendeLorGraphics.DrawImage(Position, (IntPtr)ps, 16, 16, 8, Frame, (IntPtr)pd, 200, 30, Rects[0]);
            ZendeLorGraphics.DrawImage(Position, (IntPtr)ps, 16, 16, 8, Frame, (IntPtr)pd, 200, 30, Rects[1]);
            ZendeLorGraphics.DrawImageAlpha(Position, (IntPtr)ps, 16, 16, 8, Frame, (IntPtr)pd, 200, 30, Rects[2]);
            ZendeLorGraphics.DrawImageQuality(Position, (IntPtr)ps, 16, 16, 8, Frame, (IntPtr)pd, 200, 30, Rects[3]);
            ZendeLorGraphics.DrawImageQualityAlpha(Position, (IntPtr)ps, 16, 16, 8, Frame, (IntPtr)pd, 200, 30, Rects[4]);
            ZendeLorGraphics.DrawImageQuality(Position, (IntPtr)ps, 16, 16, 8, Frame, (IntPtr)pd, 200, 30, Rects[5]);
        }
        AssertQuadrants(Colours, d, 200, Rects[0]);
        AssertQuadrants(Colours, d, 200, Rects[1]);
        AssertQuadrants(Blended, d, 200, Rects[2]);
        AssertQuadrants(Colours, d, 200, Rects[3]);
        AssertQuadrants(Blended, d, 200, Rects[4]);
        AssertQuadrants(Colours, d, 200, Rects[5]);
        // Row 6 is just below the 12 x 6 Rects[1], which must not spill over.
        Assert.Equal(0xFF404040, d[6 * 200 + 50]);
    }

    [Fact]
    public void BitmapDrawsWithQualityAveragingTheSource()
    {
        // One-pixel stripes of opaque white and transparent black: any averaging gives grey, a
        // nearest-pixel copy gives a stripe colour.
        var Image = new Bitmap(40, 40, PixelFormat.Format32bppArgb);
        // Even columns are white and odd columns are fully transparent black.
        for (int y = 0; y < 40; y++) for (int x = 0; x < 40; x++) Image.SetPixel(x, y, x % 2 == 0 ? Color.White : Color.FromArgb(0));
        var d24 = Buffer(20 * 20);
        var d32 = Buffer(20 * 20);
        var Small = Buffer(2 * 2);
        var Clipped = Buffer(6 * 6);
        fixed (uint* p24 = d24) fixed (uint* p32 = d32) fixed (uint* ps = Small) fixed (uint* pc = Clipped)
        {
            Assert.True(ZendeLorGraphics.DrawImageQualityStretch24Bit(1, 8, Image, (IntPtr)p24, 20, 20));
            Assert.True(ZendeLorGraphics.DrawImageQualityStretch32Bit(1, 8, Image, (IntPtr)p32, 20, 20));
            Assert.True(ZendeLorGraphics.DrawImageQualityStretch32Bit(1, 200, Image, (IntPtr)ps, 2, 2));
            // In the 6 x 6 buffer, (-2, 3, 4, 4) clips to columns 0..1 and rows 3..5, and (4, -2,
            // 4, 4) clips to columns 4..5 and rows 0..1, which the loop below checks against grey
            // everywhere else.
            Assert.True(ZendeLorGraphics.DrawImageQualityStretch24Bit(1, 8, Image, (IntPtr)pc, 6, 6, new Rectangle(-2, 3, 4, 4)));
            ZendeLorGraphics.DrawImageQualityStretch32Bit(1, 8, Image, (IntPtr)pc, 6, 6, new Rectangle(4, -2, 4, 4));
        }
        Assert.All(d24, c => Assert.Equal(0xFF808080, c));
        // Half white and half transparent average to 0x80 in every channel; the 24-bit call gives
        // alpha FF, while the 32-bit calls keep alpha 0x80.
        Assert.All(d32, c => Assert.Equal(0x80808080, c));
        Assert.All(Small, c => Assert.Equal(0x80808080, c));
        for (int y = 0; y < 6; y++) for (int x = 0; x < 6; x++)
            Assert.Equal(x < 2 && y >= 3 ? 0xFF808080 : x >= 4 && y < 2 ? 0x80808080 : 0xFF404040, Clipped[y * 6 + x]);
    }

    [Fact]
    public void VideoPositionRebuildsTablesOnlyWhenGeometryChanges()
    {
        using (var p = new TDVideoPosition(0))
        {
            p.SetStretch(0, 4, 0, 2, 0, 4);
            int* y = (int*)p.MemoryY;
            // Four table entries over the source span 0..2 step half a unit each, giving 0, 0, 1,
            // 1.
            Assert.Equal(new[] { 0, 0, 1, 1 }, new[] { y[0], y[1], y[2], y[3] });
            y[0] = 99;
            p.SetStretch(0, 4, 0, 2, 0, 4);
            // The 99 written into the table survives an identical call, which shows the table was
            // not rewritten; changing the source start to 1 rewrites it.
            Assert.Equal(99, y[0]);
            p.SetStretch(0, 4, 1, 2, 0, 4);
            Assert.Equal(1, y[0]);
            y[0] = 99;
            p.SetStretch(0, 4, 1f, 2f, 0f, 4f);
            // The float overload with the same values still rewrites the table, and after Clear
            // the same call rewrites it again.
            Assert.Equal(1, y[0]);
            y[0] = 99;
            p.Clear();
            p.SetStretch(0, 4, 1f, 2f, 0f, 4f);
            Assert.Equal(1, y[0]);
            // A range past the tables grows them; YUY2 keeps Y, U and V byte offsets.
            p.SetYUY2(0, 600, 0, 600, 0, 600);
            int* py = (int*)p.MemoryY, pu = (int*)p.MemoryU, pv = (int*)p.MemoryV;
            // Pixel 599 is the odd pixel of the pair starting at byte 1196 (Y0 U Y1 V), so Y is at
            // 1198, U at 1197 and V at 1199.
            Assert.Equal(new[] { 1198, 1197, 1199 }, new[] { py[599], pu[599], pv[599] });
            // Unscaled NV12 after a scaled NV12 mapping of the same range: column 3 takes pair 2.
            p.SetNV12Stretch(0, 4, 0, 8, 0, 4);
            p.SetNV12(0, 4);
            // Column 3 rounds down to the even byte 2, giving U at 2 and V at 3; this shows the
            // scaled table was replaced.
            Assert.Equal(new[] { 2, 3 }, new[] { pu[3], pv[3] });
            // A narrower destination clamps the span ends again.
            p.SetStretchQualityX2(0, 10, 0f, 10f, 0f, 20f, 20);
            p.SetStretchQualityX2(0, 10, 0f, 10f, 0f, 20f, 15);
            // The end of the last span is 15, the width of the new destination, not the 20 of the
            // earlier call.
            Assert.Equal(15, ((int*)p.MemoryEndX)[9]);
        }
    }
}
