/* Stand-in for Windows' user32.dll, built into libuser32.so where Mono looks for user32.dll.
 * Only GetIconInfo and DestroyIcon, as UcIconExtractor calls them, for the icon handles of the shell32 stand-in:
 * in libgdiplus (Mono's System.Drawing) an HICON is a GpBitmap. */
#include <dlfcn.h>
#include <stdint.h>

typedef struct { int fIcon; uint32_t xHotspot, yHotspot; void *hbmMask, *hbmColor; } ICONINFO;

static void *gdip(const char *name)
{
    return dlsym(dlopen("libgdiplus.so.0", RTLD_LAZY), name);
}

/* A handle is valid when GDI+ knows its size; there are no GDI bitmaps here, so hbmMask and hbmColor stay null. */
int GetIconInfo(void *hIcon, ICONINFO *info)
{
    unsigned w, h;
    int (*width)(void *, unsigned *) = gdip("GdipGetImageWidth");
    int (*height)(void *, unsigned *) = gdip("GdipGetImageHeight");
    if (width(hIcon, &w) != 0 || height(hIcon, &h) != 0) return 0;
    info->fIcon = 1;
    info->xHotspot = w / 2;
    info->yHotspot = h / 2;
    info->hbmMask = info->hbmColor = 0;
    return 1;
}

int DestroyIcon(void *hIcon)
{
    int (*dispose)(void *) = gdip("GdipDisposeImage");
    return dispose(hIcon) == 0;
}
