/* Stands in for the few user32.dll entry points Keystone.UserSupport calls (SupportTray) that
 * Mono on X11 lacks: EnumWindows, IsWindowVisible, GetWindowText(W), GetWindowThreadProcessId
 * over the X server's top-level windows, and DestroyIcon over Mono's GDI+ icon handles.
 * Built as libuser32.dll.so next to the exe, where Mono looks for "user32.dll". */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/extensions/XRes.h>
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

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
