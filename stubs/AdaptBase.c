/*
 * Stand-in for AdaptBase.dll, the pendant's window-placement library (built as libAdaptBase.so).
 * Pop-up menus call it to raise and place their window; the window system here places windows
 * itself, so each call succeeds.
 */
#include <stdint.h>

uint32_t AdaptGetActiveWindow(void) { return 1; }

int32_t AdaptSetWindowPos(uint32_t hWnd, uint32_t after, int32_t x, int32_t y, int32_t cx, int32_t cy, int32_t flags)
{
    (void)hWnd; (void)after; (void)x; (void)y; (void)cx; (void)cy; (void)flags;
    return 1;
}

int32_t AdaptGetLastError(void) { return 0; }
