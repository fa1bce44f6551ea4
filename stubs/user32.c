/* Stand-in for Windows' user32.dll, so that StartMenuSearch runs under Mono on Linux.
   Only the functions that the program calls. No key press is ever delivered. */

extern int GdipDisposeImage(void *image);

int RegisterHotKey(void *hwnd, int id, unsigned int modifiers, unsigned int vk)
{
    return 1;
}

int UnregisterHotKey(void *hwnd, int id)
{
    return 1;
}

/* An icon of the shell32 stand-in is a libgdiplus bitmap */
int DestroyIcon(void *icon)
{
    return GdipDisposeImage(icon) == 0;
}
