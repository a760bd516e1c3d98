namespace ZendeLor
{
    public partial class ZendeLorStretch
    {
        /// <summary>
        /// Writes Src over the pixel at pDst by Src's alpha a, per colour byte
        /// (Src × a + Dst × (255 − a)) / 255. Mode 1 (Alpha) keeps the destination alpha; Mode 2
        /// (AlphaBG, over the background) sets it to a + DstA × (255 − a) / 255.
        /// </summary>
        static unsafe void Blend(uint* pDst, uint Src, int Mode)
        {
            uint a = Src >> 24, d = *pDst, r = 0;
            for (int s = 0; s < 24; s += 8)
            {
                r |= ((((Src >> s) & 255) * a + ((d >> s) & 255) * (255 - a)) / 255) << s;
            }
            *pDst = r | ((Mode == 2 ? a + (d >> 24) * (255 - a) / 255 : d >> 24) << 24);
        }

        /// <summary>
        /// Draws image unscaled: clip pixel (x, y) takes source pixel (x + ImageX − PosX,
        /// y + ImageY − PosY), copied for Mode 0, blended for Mode 1 and 2 (see Blend). Width and
        /// Height are not read, as in the unscaled DrawImageTransparentARGB.
        /// </summary>
        static unsafe void DrawImageUnscaled(ZendeLorClip Clip, int PosX, int PosY, ZendeLorImage Image, int ImageX, int ImageY, int Mode)
        {
            uint* pDImage;
            uint* pSImage;
            uint* pSImageZero = Image.pMem + (ImageX - PosX);
            for (long y = Clip.MyYb; y < Clip.MyYe; y++)
            {
                pDImage = Clip.pMem + y * Clip.MyMemWidth;
                pSImage = pSImageZero + (y + ImageY - PosY) * Image.MyMemWidth;
                for (int x = Clip.MyXb; x < Clip.MyXe; x++)
                {
                    if (Mode == 0) { pDImage[x] = pSImage[x]; } else { Blend(pDImage + x, pSImage[x], Mode); }
                }
            }
        }

        public static unsafe void DrawImageARGB(ZendeLorClip Clip, int PosX, int PosY, int Width, int Height, ZendeLorImage Image, int ImageX, int ImageY) => DrawImageUnscaled(Clip, PosX, PosY, Image, ImageX, ImageY, 0);
        public static unsafe void DrawImageAlpha(ZendeLorClip Clip, int PosX, int PosY, int Width, int Height, ZendeLorImage Image, int ImageX, int ImageY) => DrawImageUnscaled(Clip, PosX, PosY, Image, ImageX, ImageY, 1);
        public static unsafe void DrawImageAlphaBG(ZendeLorClip Clip, int PosX, int PosY, int Width, int Height, ZendeLorImage Image, int ImageX, int ImageY) => DrawImageUnscaled(Clip, PosX, PosY, Image, ImageX, ImageY, 2);

        /// <summary>
        /// Scales image with alpha: the same spans as DrawImageARGBArray, each block averaged
        /// (all four bytes), then blended over the destination by the averaged alpha.
        /// </summary>
        public static unsafe void DrawImageAlphaArray(ZendeLorClip Clip, int PosX, int PosY, int Width, int Height, ZendeLorImage Image, int ImageX, int ImageY, int ImageWidth, int ImageHeight) => DrawImageARGBArray(Clip, PosX, PosY, Width, Height, Image, ImageX, ImageY, ImageWidth, ImageHeight, 1);
        /// <summary>
        /// Scales image with alpha over the background: as DrawImageAlphaArray, and the result
        /// alpha combines both (see Blend).
        /// </summary>
        public static unsafe void DrawImageAlphaBGArray(ZendeLorClip Clip, int PosX, int PosY, int Width, int Height, ZendeLorImage Image, int ImageX, int ImageY, int ImageWidth, int ImageHeight) => DrawImageARGBArray(Clip, PosX, PosY, Width, Height, Image, ImageX, ImageY, ImageWidth, ImageHeight, 2);

        // The ratio and size tiers the dispatchers choose between. Each computes what its
        // family's general routine computes, so each is one call to it. Parameters, in order:
        // Clip, PosX, PosY, Width, Height, Image, ImageX, ImageY, ImageWidth, ImageHeight[, Color].
        public static unsafe void DrawImageARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void DrawImageARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight1XTo2XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight1XTo2XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight1XTo2XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight2XTo3XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight2XTo3XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight2XTo3XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight3XTo4XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight3XTo4XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight3XTo4XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight4XToxXARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight4XToxXARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight4XToxXARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight1XTo2XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight1XTo2XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight1XTo2XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight2XTo3XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight2XTo3XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight2XTo3XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight3XTo4XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight3XTo4XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight3XTo4XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight4XToxXARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight4XToxXARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight4XToxXARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight1XTo2XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight1XTo2XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight1XTo2XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight2XTo3XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight2XTo3XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight2XTo3XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight3XTo4XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight3XTo4XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight3XTo4XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth4XToxXHeight1XTo2XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth4XToxXHeight1XTo2XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth4XToxXHeight1XTo2XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth4XToxXHeight2XTo3XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth4XToxXHeight2XTo3XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth4XToxXHeight2XTo3XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth4XToxXHeight4XToxXARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth4XToxXHeight4XToxXARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageARGBArray(c, x, y, w, h, i, ix, iy, iw, ih);

        public static unsafe void CompressWidth1XTo2XHeight1XTo2XRGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight1XTo2XRGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight1XTo2XRGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight2XTo3XRGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight2XTo3XRGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight2XTo3XRGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight3XTo4XRGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight3XTo4XRGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight3XTo4XRGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight4XToxXRGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight4XToxXRGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth1XTo2XHeight4XToxXRGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight1XTo2XRGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight1XTo2XRGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight1XTo2XRGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight2XTo3XRGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight2XTo3XRGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight2XTo3XRGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight3XTo4XRGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight3XTo4XRGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight3XTo4XRGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight4XToxXRGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight4XToxXRGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth2XTo3XHeight4XToxXRGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight1XTo2XRGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight1XTo2XRGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight1XTo2XRGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight2XTo3XRGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight2XTo3XRGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight2XTo3XRGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight3XTo4XRGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight3XTo4XRGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth3XTo4XHeight3XTo4XRGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth4XToxXHeight1XTo2XRGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth4XToxXHeight1XTo2XRGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth4XToxXHeight1XTo2XRGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth4XToxXHeight2XTo3XRGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth4XToxXHeight2XTo3XRGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth4XToxXHeight2XTo3XRGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth4XToxXHeight4XToxXRGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressWidth4XToxXHeight4XToxXRGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => CompressWidth4XToxXHeight4XToxXRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);

        public static unsafe void DrawImageRGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void DrawImageRGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageRGBArray(c, x, y, w, h, i, ix, iy, iw, ih);

        public static unsafe void DrawImageTransparentARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih, uint k) => DrawImageTransparentARGBArray(c, x, y, w, h, i, ix, iy, iw, ih, k);
        public static unsafe void DrawImageTransparentARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih, uint k) => DrawImageTransparentARGBArray(c, x, y, w, h, i, ix, iy, iw, ih, k);

        public static unsafe void DrawImageAlphaLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void DrawImageAlphaSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth1XTo2XHeight1XTo2XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth1XTo2XHeight1XTo2XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth1XTo2XHeight1XTo2XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth1XTo2XHeight2XTo3XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth1XTo2XHeight2XTo3XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth1XTo2XHeight2XTo3XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth1XTo2XHeight3XTo4XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth1XTo2XHeight3XTo4XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth1XTo2XHeight3XTo4XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth1XTo2XHeight4XToxXARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth1XTo2XHeight4XToxXARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth1XTo2XHeight4XToxXARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth2XTo3XHeight1XTo2XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth2XTo3XHeight1XTo2XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth2XTo3XHeight1XTo2XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth2XTo3XHeight2XTo3XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth2XTo3XHeight2XTo3XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth2XTo3XHeight2XTo3XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth2XTo3XHeight3XTo4XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth2XTo3XHeight3XTo4XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth2XTo3XHeight3XTo4XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth2XTo3XHeight4XToxXARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth2XTo3XHeight4XToxXARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth2XTo3XHeight4XToxXARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth3XTo4XHeight1XTo2XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth3XTo4XHeight1XTo2XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth3XTo4XHeight1XTo2XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth3XTo4XHeight2XTo3XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth3XTo4XHeight2XTo3XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth3XTo4XHeight2XTo3XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth3XTo4XHeight3XTo4XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth3XTo4XHeight3XTo4XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth3XTo4XHeight3XTo4XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth4XToxXHeight1XTo2XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth4XToxXHeight1XTo2XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth4XToxXHeight1XTo2XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth4XToxXHeight2XTo3XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth4XToxXHeight2XTo3XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth4XToxXHeight2XTo3XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth4XToxXHeight4XToxXARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth4XToxXHeight4XToxXARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaWidth4XToxXHeight4XToxXARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaArray(c, x, y, w, h, i, ix, iy, iw, ih);

        public static unsafe void DrawImageAlphaBGLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void DrawImageAlphaBGSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth1XTo2XHeight1XTo2XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth1XTo2XHeight1XTo2XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth1XTo2XHeight1XTo2XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth1XTo2XHeight2XTo3XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth1XTo2XHeight2XTo3XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth1XTo2XHeight2XTo3XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth1XTo2XHeight3XTo4XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth1XTo2XHeight3XTo4XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth1XTo2XHeight3XTo4XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth1XTo2XHeight4XToxXARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth1XTo2XHeight4XToxXARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth1XTo2XHeight4XToxXARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth2XTo3XHeight1XTo2XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth2XTo3XHeight1XTo2XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth2XTo3XHeight1XTo2XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth2XTo3XHeight2XTo3XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth2XTo3XHeight2XTo3XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth2XTo3XHeight2XTo3XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth2XTo3XHeight3XTo4XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth2XTo3XHeight3XTo4XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth2XTo3XHeight3XTo4XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth2XTo3XHeight4XToxXARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth2XTo3XHeight4XToxXARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth2XTo3XHeight4XToxXARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth3XTo4XHeight1XTo2XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth3XTo4XHeight1XTo2XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth3XTo4XHeight1XTo2XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth3XTo4XHeight2XTo3XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth3XTo4XHeight2XTo3XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth3XTo4XHeight2XTo3XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth3XTo4XHeight3XTo4XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth3XTo4XHeight3XTo4XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth3XTo4XHeight3XTo4XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth4XToxXHeight1XTo2XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth4XToxXHeight1XTo2XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth4XToxXHeight1XTo2XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth4XToxXHeight2XTo3XARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth4XToxXHeight2XTo3XARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth4XToxXHeight2XTo3XARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth4XToxXHeight4XToxXARGBArray(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth4XToxXHeight4XToxXARGBLarge(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
        public static unsafe void CompressAlphaBGWidth4XToxXHeight4XToxXARGBSmall(ZendeLorClip c, int x, int y, int w, int h, ZendeLorImage i, int ix, int iy, int iw, int ih) => DrawImageAlphaBGArray(c, x, y, w, h, i, ix, iy, iw, ih);
    }
}
