/* Stands in for the user32.dll entry points the desktop helpers call that Mono on X11 lacks
 * (Mono's own user32 map has no-op or no entries for them). Keystone.UserSupport (SupportTray):
 * EnumWindows, IsWindowVisible, GetWindowText(W), GetWindowThreadProcessId over the X server's
 * top-level windows, DestroyIcon over Mono's GDI+ icon handles. Keystone.SessionIndicator:
 * ReleaseCapture, SendMessage(WM_NCLBUTTONDOWN, HTCAPTION) as the window move loop, and
 * SetWindowPos z-order changes. Window handles are Mono's X window ids.
 * Built as libuser32.dll.so next to the exe, where Mono looks for "user32.dll" first. */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/extensions/XRes.h>
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef int (*EnumWindowsProc)(intptr_t window, intptr_t data);

static Display *display(void) {
    static Display *shared;
    if (!shared) shared = XOpenDisplay(NULL);
    return shared;
}

int EnumWindows(EnumWindowsProc callback, intptr_t data) {
    Display *d = display();
    Window root, parent, *children = NULL;
    unsigned int count = 0;
    if (!d || !XQueryTree(d, DefaultRootWindow(d), &root, &parent, &children, &count)) return 0;
    /* Top-most first, as Windows enumerates in z-order. */
    for (unsigned int i = count; i-- > 0;)
        if (!callback((intptr_t)children[i], data)) break;
    if (children) XFree(children);
    return 1;
}

int IsWindowVisible(intptr_t window) {
    XWindowAttributes attributes;
    Display *d = display();
    return d && XGetWindowAttributes(d, (Window)window, &attributes) && attributes.map_state == IsViewable;
}

/* Title as UTF-16 into title[max], NUL-terminated; returns the characters copied. */
int GetWindowText(intptr_t window, uint16_t *title, int max) {
    Display *d = display();
    Atom type; int format; unsigned long length, after; unsigned char *name = NULL;
    int n = 0;
    if (!d || max <= 0) return 0;
    if (XGetWindowProperty(d, (Window)window, XInternAtom(d, "_NET_WM_NAME", False), 0, 1024, False,
            XInternAtom(d, "UTF8_STRING", False), &type, &format, &length, &after, &name) != Success || !name) {
        if (!XFetchName(d, (Window)window, (char **)&name)) name = NULL;
    }
    for (const unsigned char *p = name; p && *p && n < max - 1;) {
        uint32_t c = *p++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra) c &= 0x3F >> extra;
        while (extra-- && (*p & 0xC0) == 0x80) c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000) {
            if (n + 2 >= max) break;
            c -= 0x10000; title[n++] = 0xD800 | (c >> 10); title[n++] = 0xDC00 | (c & 0x3FF);
        } else title[n++] = (uint16_t)c;
    }
    title[n] = 0;
    if (name) XFree(name);
    return n;
}

/* The owning client's process id, from the X-Resource extension; the thread id is not known (0). */
int GetWindowThreadProcessId(intptr_t window, int *pid) {
    Display *d = display();
    XResClientIdSpec spec = { (XID)window, XRES_CLIENT_ID_PID_MASK };
    long count = 0; XResClientIdValue *values = NULL;
    *pid = 0;
    if (d && XResQueryClientIds(d, 1, &spec, &count, &values) == Success) {
        for (long i = 0; i < count; i++) {
            pid_t found = XResGetClientPid(&values[i]);
            if (found > 0) *pid = found;
        }
        XResClientIdsDestroy(count, values);
    }
    return 0;
}

/* Mono's Bitmap.GetHicon hands out a GDI+ image; destroying the icon frees it. */
int DestroyIcon(intptr_t icon) {
    static int (*dispose)(intptr_t);
    if (!dispose) {
        void *gdiplus = dlopen("libgdiplus.so.0", RTLD_LAZY);
        if (gdiplus) dispose = (int (*)(intptr_t))dlsym(gdiplus, "GdipDisposeImage");
    }
    return dispose && dispose(icon) == 0;
}

static Window toplevel(Display *d, Window window) {
    Window root, parent, *children;
    unsigned int count;
    while (XQueryTree(d, window, &root, &parent, &children, &count)) {
        if (children) XFree(children);
        if (parent == root || !parent) break;
        window = parent;
    }
    return window;
}

/* Mono's capture ends with the button release, which the move loop waits for. */
int ReleaseCapture(void) { return 1; }

/* WM_NCLBUTTONDOWN on HTCAPTION: moves the window with the pointer until the left button is up. */
intptr_t SendMessage(intptr_t window, int message, intptr_t wParam, intptr_t lParam) {
    Display *d = display();
    Window root, child, top;
    int x, y, wx, wy, left, topY;
    unsigned int mask;
    XWindowAttributes attributes;
    if (!d || message != 0xA1 || wParam != 2) return 0;
    top = toplevel(d, (Window)window);
    if (!XGetWindowAttributes(d, top, &attributes) || !XQueryPointer(d, DefaultRootWindow(d), &root, &child, &x, &y, &wx, &wy, &mask)) return 0;
    left = attributes.x - x; topY = attributes.y - y;
    while (mask & Button1Mask) {
        XMoveWindow(d, top, x + left, y + topY);
        XFlush(d);
        usleep(10000);
        if (!XQueryPointer(d, DefaultRootWindow(d), &root, &child, &x, &y, &wx, &wy, &mask)) break;
    }
    return 0;
}

/* Z-order only (the callers pass SWP_NOMOVE | SWP_NOSIZE): HWND_TOPMOST/HWND_TOP raise, HWND_BOTTOM
 * lowers, a window handle places this one directly behind it. */
int SetWindowPos(intptr_t window, intptr_t insertAfter, int x, int y, int width, int height, unsigned int flags) {
    Display *d = display();
    Window top;
    if (!d) return 0;
    top = toplevel(d, (Window)window);
    if (insertAfter == -1 || insertAfter == 0) XRaiseWindow(d, top);
    else if (insertAfter == 1) XLowerWindow(d, top);
    else if (insertAfter != -2) {
        XWindowChanges changes = { .sibling = toplevel(d, (Window)insertAfter), .stack_mode = Below };
        XConfigureWindow(d, top, CWSibling | CWStackMode, &changes);
    }
    XFlush(d);
    return 1;
}
