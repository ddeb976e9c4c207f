/*
 * Stand-in for the two Windows user32.dll calls that Retro Instant Messenger makes, for running
 * it under Mono on X11. Mono resolves DllImport("user32.dll") to libuser32.so beside the program.
 *
 *   HideCaret        a plain stand-in: Mono draws its own caret, so there is nothing to hide.
 *   GetLastInputInfo the real idle time, from the X server's screen saver extension (libXss).
 *
 * Build: gcc -shared -fPIC -o libuser32.so user32.c -lX11 -lXss
 */
#include <stdint.h>
#include <time.h>
#include <X11/Xlib.h>
#include <X11/extensions/scrnsaver.h>

typedef struct
{
    uint32_t cbSize;
    uint32_t dwTime;
} LASTINPUTINFO;

int HideCaret(void *hWnd)
{
    (void)hWnd;
    return 1;
}

/*
 * dwTime is the moment of the last input in milliseconds of CLOCK_MONOTONIC, the clock behind
 * Mono's Environment.TickCount, so TickCount - dwTime is the idle time. FALSE without a display.
 */
int GetLastInputInfo(LASTINPUTINFO *plii)
{
    static Display *display;
    XScreenSaverInfo *info;
    struct timespec now;
    int ok;

    if (display == NULL && (display = XOpenDisplay(NULL)) == NULL)
        return 0;
    info = XScreenSaverAllocInfo();
    if (info == NULL)
        return 0;
    ok = XScreenSaverQueryInfo(display, DefaultRootWindow(display), info);
    if (ok)
    {
        clock_gettime(CLOCK_MONOTONIC, &now);
        plii->dwTime = (uint32_t)((uint64_t)now.tv_sec * 1000 + now.tv_nsec / 1000000 - info->idle);
    }
    XFree(info);
    return ok ? 1 : 0;
}
