/*
 * Stand-in for coredll, the system library of the pendant's operating system (Windows CE),
 * built as libcoredll.so. It holds the two window-style calls the buttons make: the style value
 * set for a window is kept and returned; the window system here draws the captions itself.
 */
#include <pthread.h>
#include <stdint.h>

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static struct { void *hWnd; int32_t index, value; } longs[1024];
static int count;

static int find(void *hWnd, int32_t index)
{
    for (int i = 0; i < count; i++)
        if (longs[i].hWnd == hWnd && longs[i].index == index) return i;
    return -1;
}

int32_t GetWindowLong(void *hWnd, int32_t index)
{
    pthread_mutex_lock(&mu);
    int i = find(hWnd, index);
    int32_t value = i < 0 ? 0 : longs[i].value;
    pthread_mutex_unlock(&mu);
    return value;
}

int32_t SetWindowLong(void *hWnd, int32_t index, int32_t value)
{
    pthread_mutex_lock(&mu);
    int i = find(hWnd, index);
    int32_t old = i < 0 ? 0 : longs[i].value;
    if (i < 0 && count < 1024) i = count++;
    if (i >= 0) { longs[i].hWnd = hWnd; longs[i].index = index; longs[i].value = value; }
    pthread_mutex_unlock(&mu);
    return old;
}
