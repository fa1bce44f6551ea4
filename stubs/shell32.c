/* Stand-in for Windows' shell32.dll, so that StartMenuSearch runs under Mono on Linux.
   Only the functions that the program calls. Icons are blank libgdiplus bitmaps,
   which is what an HICON is under Mono. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define CSIDL_COMMON_STARTMENU 0x16
#define SHGFI_SMALLICON 0x1
#define SHGFI_ICON 0x100
#define PixelFormat32bppARGB 0x26200A

typedef struct
{
    uint32_t GdiplusVersion;
    void *DebugEventCallback;
    int SuppressBackgroundThread;
    int SuppressExternalCodecs;
} GdiplusStartupInput;

typedef struct
{
    void *hIcon;
    /* the rest of SHFILEINFO is not filled */
} SHFILEINFO;

extern int GdiplusStartup(uintptr_t *token, const GdiplusStartupInput *input, void *output);
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);

static void *BlankIcon(int size)
{
    static uintptr_t token;
    void *bitmap = NULL;
    if (!token)
    {
        GdiplusStartupInput input = { 1, NULL, 0, 0 };
        GdiplusStartup(&token, &input, NULL);
    }
    GdipCreateBitmapFromScan0(size, size, 0, PixelFormat32bppARGB, NULL, &bitmap);
    return bitmap;
}

static int Exists(const char *path)
{
    struct stat info;
    return path != NULL && stat(path, &info) == 0;
}

/* The common Start Menu folder is $COMMON_STARTMENU, else /usr/share/applications */
int SHGetSpecialFolderPath(void *hwnd, char *path, int folder, int create)
{
    const char *startMenu = getenv("COMMON_STARTMENU");
    if (folder != CSIDL_COMMON_STARTMENU)
        return 0;
    strcpy(path, startMenu != NULL ? startMenu : "/usr/share/applications");
    return 1;
}

uintptr_t SHGetFileInfo(const char *path, unsigned int attributes, SHFILEINFO *info, unsigned int infoSize, unsigned int flags)
{
    if (!(flags & SHGFI_ICON) || !Exists(path))
        return 0;
    info->hIcon = BlankIcon(flags & SHGFI_SMALLICON ? 16 : 32);
    return 1;
}

unsigned int ExtractIconEx(const char *file, int index, void **large, void **small, unsigned int count)
{
    if (!Exists(file))
        return 0;
    large[0] = BlankIcon(32);
    small[0] = BlankIcon(16);
    return 1;
}
