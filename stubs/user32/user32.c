/*
 * Stand-in for the few user32.dll calls of Proxy.Net.Internal.UnsafeNativeMethods, for Mono on X11,
 * where a Windows Forms window handle is the X window id. Mono resolves DllImport("user32.dll") to
 * the libuser32.so beside the assemblies. Only SetParent, GetKeyState, SendMessage and the window
 * procedure registration (SetWindowLongPtr with GWLP_WNDPROC) through which a host receives
 * SendMessage's messages.
 */
#include <stdint.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

#define GWLP_WNDPROC (-4)
#define VK_SHIFT 0x10
#define MAX_PROCEDURES 64

typedef intptr_t (*WindowProcedure)(intptr_t hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam);

static Display *display;
static struct { intptr_t window; WindowProcedure procedure; } procedures[MAX_PROCEDURES];

static Display *Connection(void)
{
    if (display == NULL)
        display = XOpenDisplay(NULL);
    return display;
}

intptr_t SetParent(intptr_t child, intptr_t parent)
{
    Display *d = Connection();
    Window root, previous = 0, *children = NULL;
    unsigned int count;
    if (d == NULL)
        return 0;
    if (XQueryTree(d, (Window) child, &root, &previous, &children, &count) && children != NULL)
        XFree(children);
    XReparentWindow(d, (Window) child, parent != 0 ? (Window) parent : root, 0, 0);
    XSync(d, False);
    return (intptr_t) previous;
}

short GetKeyState(int key)
{
    Display *d = Connection();
    char keys[32];
    int i, codes[2];
    if (key != VK_SHIFT || d == NULL)
        return 0;
    codes[0] = XKeysymToKeycode(d, XK_Shift_L);
    codes[1] = XKeysymToKeycode(d, XK_Shift_R);
    XQueryKeymap(d, keys);
    for (i = 0; i < 2; i++)
        if (codes[i] != 0 && (keys[codes[i] / 8] & (1 << (codes[i] % 8))))
            return (short) 0x8000;
    return 0;
}

intptr_t SetWindowLongPtr(intptr_t hWnd, int index, intptr_t value)
{
    int i, free = -1;
    WindowProcedure previous;
    if (index != GWLP_WNDPROC)
        return 0;
    for (i = 0; i < MAX_PROCEDURES; i++)
    {
        if (procedures[i].window == hWnd)
        {
            previous = procedures[i].procedure;
            procedures[i].procedure = (WindowProcedure) value;
            return (intptr_t) previous;
        }
        if (free < 0 && procedures[i].window == 0)
            free = i;
    }
    if (free >= 0)
    {
        procedures[free].window = hWnd;
        procedures[free].procedure = (WindowProcedure) value;
    }
    return 0;
}

int SendMessage(intptr_t hWnd, uint32_t msg, int wParam, int lParam)
{
    int i;
    for (i = 0; i < MAX_PROCEDURES; i++)
        if (procedures[i].window == hWnd && procedures[i].procedure != NULL)
            return (int) procedures[i].procedure(hWnd, msg, wParam, lParam);
    return 0;
}
