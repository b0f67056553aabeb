/* Plain stand-in for user32.dll's SetWindowPos, the one Windows call the game makes (FakeFullScreen).
   Built with gcc into libuser32.so beside the program and mapped for Mono in Melkhior.exe.config.
   It moves no window; it writes the call to standard error so that it can be seen. */
#include <stdio.h>

void SetWindowPos(unsigned int hwnd, int level, int x, int y, int w, int h, unsigned int flags)
{
    fprintf(stderr, "SetWindowPos: window %u, level %d, at %d,%d, size %dx%d, flags %u\n", hwnd, level, x, y, w, h, flags);
}
