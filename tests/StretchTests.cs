/*
 * Checks the stretch routines on small images with known pixels: straight copies, shrinking by
 * block averages, enlarging, clipping, key-colour transparency and alpha blending. The last test
 * checks that the size-tuned entry points give the same pixels as the general Array routines. Each
 * draw passes a clip, and pixels just outside it are read back to show they were left alone.
 */
using System;
using System.Drawing;
using Xunit;
using ZendeLor;

public unsafe class StretchTests
{
    delegate void Draw(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih);

    static ZendeLorImage Img(int w, int h, Func<int, int, uint> f)
    {
        var im = new ZendeLorImage(0, w, h);
        for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) ((uint*)im.Memory)[y * w + x] = f(x, y);
        return im;
    }
    static uint Px(ZendeLorImage im, int x, int y) => ((uint*)im.Memory)[y * im.MemoryWidth + x];
    static ZendeLorClip Clip(ZendeLorImage im, int x, int y, int w, int h) => new ZendeLorClip(im, new Rectangle(x, y, w, h));

    [Fact]
    public void ARGBCopiesShrinksAndEnlargesInsideClip()
    {
        // Every byte of pixel (x, y) is 16 * (x + 4 * y), which keeps averages easy to check.
        var s = Img(4, 4, (x, y) => 0x01010101u * (uint)(16 * (x + 4 * y)));
        var d = Img(8, 4, (x, y) => 0x11111111u);
        ZendeLorStretch.DrawImageARGB(Clip(d, 0, 0, 1, 2), 0, 0, 2, 2, s, 1, 1, 2, 2);
        ZendeLorStretch.DrawImageARGB(Clip(d, 2, 0, 2, 2), 2, 0, 2, 2, s, 0, 0, 4, 4);
        ZendeLorStretch.DrawImageARGB(Clip(d, 4, 0, 4, 4), 4, 0, 4, 4, s, 2, 2, 2, 2);
        // Shrinking averages each 2 x 2 block in every channel: (0 + 16 + 64 + 80) / 4 = 40 = 0x28
        // and (160 + 176 + 224 + 240) / 4 = 200 = 0xC8. Enlarging repeats pixels, and the
        // 1-pixel-wide first clip leaves (1, 0) untouched.
        Assert.Equal(new[] { Px(s, 1, 1), Px(s, 1, 2), 0x11111111u, 0x28282828u, 0xC8C8C8C8u, 0x11111111u, Px(s, 2, 2), Px(s, 2, 2), Px(s, 3, 3) },
            new[] { Px(d, 0, 0), Px(d, 0, 1), Px(d, 1, 0), Px(d, 2, 0), Px(d, 3, 1), Px(d, 2, 2), Px(d, 4, 0), Px(d, 5, 1), Px(d, 7, 3) });
    }

    [Fact]
    public void RGBShrinksToOpaqueAndEnlarges()
    {
        var s = Img(8, 8, (x, y) => 0x40000000u | 0x00010101u * (uint)(4 * (x + 8 * y)));
        var d = Img(12, 4, (x, y) => 0u);
        // Shrinking replaces the 0x40 alpha with 0xFF: (0 + 4 + 32 + 36) / 4 = 18 = 0x12, and the
        // 4 x 4 block averaged into (4, 0) gives 4 * (1.5 + 12) = 54 = 0x36. Enlarging at (6, 0)
        // copies source pixels with their alpha kept.
        ZendeLorStretch.DrawImageRGB(Clip(d, 0, 0, 4, 4), 0, 0, 4, 4, s, 0, 0, 8, 8);
        ZendeLorStretch.DrawImageRGB(Clip(d, 4, 0, 2, 1), 4, 0, 2, 2, s, 0, 0, 8, 8);
        ZendeLorStretch.DrawImageRGB(Clip(d, 6, 0, 4, 4), 6, 0, 4, 4, s, 0, 0, 2, 2);
        Assert.Equal(new[] { 0xFF121212u, 0xFF363636u, 0u, Px(s, 0, 0), Px(s, 1, 1) },
            new[] { Px(d, 0, 0), Px(d, 4, 0), Px(d, 4, 1), Px(d, 7, 1), Px(d, 9, 3) });
    }

    [Fact]
    public void TransparentSkipsKeyColourScaledAndUnscaled()
    {
        const uint K = 0xFFFF00FFu;
        uint[] row = { K, 0xFF102030u, K, K, 0xFF304050u, 0xFF506070u, K, K };
        var s = Img(4, 2, (x, y) => row[x + 4 * y]);
        var d = Img(8, 2, (x, y) => 0xFF000000u);
        // Scaled down, (0, 0) receives a single source pixel, 0xFF304050, not a mix, and (1, 0),
        // whose block holds only the key, stays black; the last call is the overload without a
        // source size.
        ZendeLorStretch.DrawImageTransparentARGB(Clip(d, 0, 0, 2, 1), 0, 0, 2, 1, s, 0, 0, 4, 2, K);
        ZendeLorStretch.DrawImageTransparentARGB(Clip(d, 2, 0, 4, 2), 2, 0, 4, 2, s, 0, 0, 2, 1, K);
        ZendeLorStretch.DrawImageTransparentARGB(Clip(d, 6, 0, 2, 2), 6, 0, 2, 2, s, 0, 0, K);
        Assert.Equal(new[] { 0xFF304050u, 0xFF000000u, 0xFF000000u, 0xFF102030u, 0xFF000000u, 0xFF102030u, 0xFF304050u },
            new[] { Px(d, 0, 0), Px(d, 1, 0), Px(d, 3, 1), Px(d, 4, 1), Px(d, 6, 0), Px(d, 7, 0), Px(d, 6, 1) });
    }

    [Theory, InlineData(false, 0x40u), InlineData(true, 0x9Fu)]
    public void AlphaBlendsOverDestination(bool BG, uint a)
    {
        // DrawImageAlpha keeps the destination alpha 0x40, while DrawImageAlphaBG combines the
        // two: 0x80 + 0x40 * (255 - 0x80) / 255, rounded down, is 0x9F.
        Draw f = BG ? (Draw)ZendeLorStretch.DrawImageAlphaBG : ZendeLorStretch.DrawImageAlpha;
        var s = Img(4, 2, (x, y) => x < 2 ? 0x80FF0000u : x == 2 ? 0xFFFF0000u : 0u);
        var d = Img(4, 2, (x, y) => 0x400000FFu);
        f(Clip(d, 0, 0, 1, 1), 0, 0, 1, 1, s, 0, 0, 1, 1);
        f(Clip(d, 1, 0, 1, 1), 1, 0, 1, 1, s, 2, 0, 2, 2);
        f(Clip(d, 2, 0, 1, 2), 2, 0, 2, 2, s, 0, 0, 1, 1);
        // Half-alpha red over blue gives red 0x80 and blue 0x7F; the 2 x 2 block of opaque red and
        // clear pixels averages to about half alpha and half red, giving 0x3F and 0x80.
        Assert.Equal(new[] { a << 24 | 0x80007Fu, a << 24 | 0x3F0080u, a << 24 | 0x80007Fu, 0x400000FFu, 0x400000FFu },
            new[] { Px(d, 0, 0), Px(d, 1, 0), Px(d, 2, 1), Px(d, 3, 0), Px(d, 0, 1) });
    }

    [Fact]
    public void DispatchTiersMatchGeneralRoutines()
    {
        var families = new (Draw, Draw)[] {
            (ZendeLorStretch.DrawImageARGB, ZendeLorStretch.DrawImageARGBArray),
            (ZendeLorStretch.DrawImageRGB, ZendeLorStretch.CompressWidth4XToxXHeight4XToxXRGBArray),
            (ZendeLorStretch.DrawImageAlpha, ZendeLorStretch.DrawImageAlphaArray),
            (ZendeLorStretch.DrawImageAlphaBG, ZendeLorStretch.DrawImageAlphaBGArray) };
        // Hashed values make neighbouring pixels differ, so any sampling mismatch between the two
        // routines shows.
        var s = Img(50, 50, (x, y) => (uint)(x * 7919 + y * 104729 + 1) * 2654435761u);
        foreach (var (tier, general) in families)
            foreach (int size in new[] { 15, 25, 35, 50 })
                foreach (int left in new[] { 0, 1200, 15995 })
                {
                    // Sizes 15 to 50 give scale factors of 1.5, 2.5, 3.5 and 5 into the 10 x 10
                    // target, and left places the target far into wide images.
                    var a = Img(left + 10, 10, (x, y) => 0x80402010u + (uint)x);
                    var b = Img(left + 10, 10, (x, y) => 0x80402010u + (uint)x);
                    tier(Clip(a, left, 0, 10, 10), left, 0, 10, 10, s, 0, 0, size, size);
                    general(Clip(b, left, 0, 10, 10), left, 0, 10, 10, s, 0, 0, size, size);
                    for (int i = 0; i < 100; i++) Assert.Equal(Px(b, left + i % 10, i / 10), Px(a, left + i % 10, i / 10));
                    // Without this, two routines that both drew nothing would still match.
                    Assert.NotEqual(0x80402010u + (uint)left, Px(a, left, 0));
                    a.Release(); b.Release();
                }
    }
}
