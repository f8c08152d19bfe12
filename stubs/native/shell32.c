/* Stand-in for Windows' shell32.dll, built into libshell32.so where Mono looks for shell32.dll.
 * Only ExtractIconEx and SHDefExtractIcon, as UcIconExtractor calls them (CharSet.Auto: Mono looks up this plain name and passes the path
 * in UTF-8). It counts and returns the icons of an .ico file (one) or of an .exe/.dll (one per icon group in its PE
 * resources), large icons only: of each icon directory the image nearest 32 pixels wide, decoded from its DIB
 * (PNG images give no icon) into a libgdiplus GpBitmap, which is what an HICON is to Mono's System.Drawing.
 * SHDefExtractIcon takes one icon's image nearest the size asked for, not scaled.
 * The user32 stand-in's DestroyIcon frees them. */
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define NONE UINT32_MAX

static unsigned char *buf;
static uint32_t len, secs, nsecs, root;
static int want = 32; /* the width an icon directory's image is picked nearest to */

static unsigned char *at(uint32_t off, uint32_t n) { return off <= len && n <= len - off ? buf + off : NULL; }
static unsigned u8(uint32_t off) { unsigned char *p = at(off, 1); return p ? p[0] : 0; }
static unsigned u16(uint32_t off) { return u8(off) | u8(off + 1) << 8; }
static uint32_t u32(uint32_t off) { return u16(off) | (uint32_t)u16(off + 2) << 16; }

static void *gdip(const char *name)
{
    return dlsym(dlopen("libgdiplus.so.0", RTLD_LAZY), name);
}

/* The file offset of an RVA, through the PE section table. */
static uint32_t off_of(uint32_t rva)
{
    for (uint32_t i = 0; i < nsecs; i++) {
        uint32_t s = secs + 40 * i, va = u32(s + 12);
        if (rva >= va && rva - va < u32(s + 16)) return rva - va + u32(s + 20);
    }
    return NONE;
}

/* Resource directories: offsets are from the resource root; each entry is an id and a subdirectory or data entry. */
static uint32_t count(uint32_t dir) { return u16(root + dir + 12) + u16(root + dir + 14); }
static uint32_t entry(uint32_t dir, uint32_t i) { return u32(root + dir + 20 + 8 * i) & 0x7fffffff; }

static uint32_t find(uint32_t dir, uint32_t id)
{
    for (uint32_t i = 0, n = dir == NONE ? 0 : count(dir); i < n; i++)
        if (u32(root + dir + 16 + 8 * i) == id) return entry(dir, i);
    return NONE;
}

/* The file offset of the data of a resource's first language. */
static uint32_t data(uint32_t langs)
{
    return langs == NONE ? NONE : off_of(u32(root + entry(langs, 0)));
}

/* Of n icon directory entries of `step` bytes from `first`, the one nearest `want` wide, then of most bits per pixel. */
static uint32_t pick(uint32_t first, unsigned n, unsigned step)
{
    uint32_t best = first;
    for (unsigned k = 1; k < n; k++) {
        uint32_t e = first + step * k;
        int d = abs((u8(e) ? (int)u8(e) : 256) - want), db = abs((u8(best) ? (int)u8(best) : 256) - want);
        if (d < db || (d == db && u16(e + 6) > u16(best + 6))) best = e;
    }
    return best;
}

/* A GpBitmap (32bpp ARGB) of the icon image whose DIB (with its AND mask) is at file offset o. */
static void *icon(uint32_t o)
{
    int (*create)(int, int, int, int, void *, void **) = gdip("GdipCreateBitmapFromScan0");
    int (*set)(void *, int, int, uint32_t) = gdip("GdipBitmapSetPixel");
    int w = (int32_t)u32(o + 4), h = (int32_t)u32(o + 8) / 2, bpp = u16(o + 14), alpha = 0;
    uint32_t pal = o + u32(o), ncol = bpp > 8 ? 0 : u32(o + 32) ? u32(o + 32) : 1u << bpp;
    uint32_t xor = pal + 4 * ncol, stride = (w * bpp + 31) / 32 * 4, and = xor + stride * h;
    uint32_t mstride = (w + 31) / 32 * 4;
    void *bmp = NULL;
    if (u32(o) < 40 || w <= 0 || w > 256 || h <= 0 || h > 256 || !at(xor, stride * h)
        || (bpp != 1 && bpp != 4 && bpp != 8 && bpp != 24 && bpp != 32) || create(w, h, 0, 0x26200A, NULL, &bmp) != 0)
        return NULL;
    for (uint32_t i = 0; bpp == 32 && i < (uint32_t)(w * h); i++) alpha |= u8(xor + 4 * i + 3);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            uint32_t row = xor + (h - 1 - y) * stride, p = row + x * bpp / 8, c;
            if (bpp >= 24)
                c = u8(p) | u8(p + 1) << 8 | u8(p + 2) << 16 | (alpha ? u8(p + 3) << 24 : 0xff000000);
            else
                c = u32(pal + 4 * (u8(p) >> (8 - bpp - x * bpp % 8) & ((1 << bpp) - 1))) | 0xff000000;
            if (!alpha && u8(and + (h - 1 - y) * mstride + x / 8) >> (7 - x % 8) & 1) c = 0;
            set(bmp, x, y, c);
        }
    return bmp;
}

/* With index -1 and no arrays: the number of icons in the file. Otherwise fills large[] from that index and returns
 * how many it extracted; small[] is not filled. */
int ExtractIconEx(const char *file, int index, void **large, void **small, unsigned n)
{
    uint32_t total = 0, done = 0, groups = NONE, icons = NONE, pe;
    FILE *f = fopen(file, "rb");
    if (!f) return 0;
    fseek(f, 0, SEEK_END);
    len = ftell(f);
    rewind(f);
    buf = malloc(len);
    if (!buf || fread(buf, 1, len, f) != len) len = 0;
    fclose(f);

    pe = u32(0x3c);
    if (u16(0) == 0 && u16(2) == 1 && u16(4) > 0) {
        total = 1;
    } else if (u16(0) == 0x5a4d && u32(pe) == 0x4550) {
        uint32_t opt = pe + 24, res = u32(opt + (u16(opt) == 0x20b ? 112 : 96) + 16);
        nsecs = u16(pe + 6);
        secs = opt + u16(pe + 20);
        root = off_of(res);
        if (res && root != NONE) {
            groups = find(0, 14); /* RT_GROUP_ICON */
            icons = find(0, 3);   /* RT_ICON */
            total = groups == NONE ? 0 : count(groups);
        }
    }
    for (uint32_t i = index < 0 ? total : index; large && i < total && i - index < n; i++) {
        if (groups == NONE) {
            large[i - index] = icon(u32(pick(6, u16(4), 16) + 12));
        } else {
            uint32_t g = data(entry(groups, i));
            large[i - index] = icon(data(find(icons, u16(pick(g + 6, u16(g + 4), 14) + 12))));
        }
        done += large[i - index] != NULL;
    }
    free(buf);
    buf = NULL;
    len = 0;
    return index == -1 && !large && !small ? (int)total : (int)done;
}

/* The icon at index with the image nearest the low word of size wide: S_OK (0), or S_FALSE (1) with none. */
int SHDefExtractIcon(const char *file, int index, unsigned flags, void **large, void **small, unsigned size)
{
    int done;
    want = size & 0xffff;
    done = ExtractIconEx(file, index, large, NULL, 1);
    want = 32;
    return done == 1 ? 0 : 1;
}
