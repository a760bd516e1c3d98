/* Stand-in for user32's CreateIconFromResourceEx and DestroyIcon, built as libuser32.so (Mono
 * loads it for "user32.dll"). An icon image (BITMAPINFOHEADER, palette, XOR and AND masks) is
 * decoded to 32-bit ARGB into a libgdiplus bitmap, which serves as the HICON: Mono's
 * Icon.FromHandle takes such a handle. The image keeps its own size. */
#include <stdint.h>
#include <stdlib.h>

typedef struct { uint32_t GdiplusVersion; void *DebugEventCallback; int32_t SuppressBackgroundThread, SuppressExternalCodecs; } GdiplusStartupInput;

int GdiplusStartup(uintptr_t *token, const GdiplusStartupInput *input, void *output);
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, uint8_t *scan0, void **bitmap);
int GdipCloneImage(void *image, void **clone);
int GdipDisposeImage(void *image);

#define PixelFormat32bppARGB 0x26200A
#define GdiplusNotInitialized 18

static uint32_t rd32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static uint16_t rd16(const uint8_t *p) { return p[0] | p[1] << 8; }

void *CreateIconFromResourceEx(const uint8_t *bits, uint32_t size, int icon, uint32_t version, int cx, int cy, uint32_t flags)
{
    if (bits == NULL || size < 40) return NULL;
    uint32_t hsize = rd32(bits), compression = rd32(bits + 16), used = rd32(bits + 32);
    int32_t width = (int32_t)rd32(bits + 4), height = (int32_t)rd32(bits + 8) / 2;
    int bpp = rd16(bits + 14);
    if (hsize < 40 || compression != 0 || width <= 0 || height <= 0 || width > 4096 || height > 4096) return NULL;
    if (bpp != 1 && bpp != 4 && bpp != 8 && bpp != 24 && bpp != 32) return NULL;
    uint32_t colors = bpp <= 8 ? (used ? used : 1u << bpp) : 0;
    uint64_t xstride = ((uint64_t)width * bpp + 31) / 32 * 4, astride = ((uint64_t)width + 31) / 32 * 4;
    const uint8_t *palette = bits + hsize, *xor = palette + colors * 4, *and = xor + xstride * height;
    if ((uint64_t)(and - bits) + astride * height > size) return NULL;

    uint32_t *pixels = malloc((size_t)width * height * 4);
    if (pixels == NULL) return NULL;
    /* A 32-bit image whose alpha is all zero takes its transparency from the AND mask. */
    int alpha = 0;
    for (int y = 0; bpp == 32 && y < height && !alpha; y++)
        for (int x = 0; x < width; x++)
            if (xor[y * xstride + x * 4 + 3]) { alpha = 1; break; }

    for (int y = 0; y < height; y++)
    {
        /* Rows are stored bottom-up. */
        const uint8_t *row = xor + (uint64_t)(height - 1 - y) * xstride, *mask = and + (uint64_t)(height - 1 - y) * astride;
        uint32_t *out = pixels + (int64_t)y * width;
        for (int x = 0; x < width; x++)
        {
            uint32_t argb;
            if (bpp == 32)
                argb = rd32(row + x * 4);
            else if (bpp == 24)
                argb = row[x * 3] | row[x * 3 + 1] << 8 | row[x * 3 + 2] << 16;
            else
            {
                uint32_t index = (row[x * bpp / 8] >> (8 - bpp - x * bpp % 8)) & ((1u << bpp) - 1);
                argb = index < colors ? rd32(palette + index * 4) & 0xFFFFFF : 0;
            }
            if (!alpha)
                argb = (mask[x / 8] >> (7 - x % 8) & 1) ? 0 : argb | 0xFF000000u;
            out[x] = argb;
        }
    }
    /* The bitmap made over the pixels is cloned so that the icon owns its own copy. */
    void *bitmap = NULL, *hicon = NULL;
    int status = GdipCreateBitmapFromScan0(width, height, width * 4, PixelFormat32bppARGB, (uint8_t *)pixels, &bitmap);
    if (status == GdiplusNotInitialized)
    {
        uintptr_t token;
        GdiplusStartupInput input = { 1, NULL, 0, 0 };
        GdiplusStartup(&token, &input, NULL);
        status = GdipCreateBitmapFromScan0(width, height, width * 4, PixelFormat32bppARGB, (uint8_t *)pixels, &bitmap);
    }
    if (status == 0 && GdipCloneImage(bitmap, &hicon) != 0) hicon = NULL;
    if (status == 0) GdipDisposeImage(bitmap);
    free(pixels);
    return hicon;
}

int DestroyIcon(void *icon)
{
    return icon != NULL && GdipDisposeImage(icon) == 0;
}
