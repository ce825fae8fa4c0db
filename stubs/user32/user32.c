/*
 * Stand-in for the few functions of Windows' user32.dll that Proto calls, for running under Mono
 * on X11 (Mono loads it as libuser32.so from beside Proto.exe). FindWindowEx finds a top-level X
 * window by its title and ShowWindow maps and raises it, which is how a second start shows the
 * running Proto. RegisterHotKey/UnregisterHotKey accept the system-wide keys without grabbing them:
 * the keys still work while Proto's window has the focus.
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <stdint.h>
#include <string.h>
#include <stdlib.h>

static Window find_by_title(Display *d, Window w, const char *title)
{
    char *name = NULL;
    if (XFetchName(d, w, &name) && name) {
        int same = strcmp(name, title) == 0;
        XFree(name);
        if (same)
            return w;
    }
    Window root, parent, *children = NULL;
    unsigned int n = 0;
    Window found = 0;
    if (XQueryTree(d, w, &root, &parent, &children, &n)) {
        for (unsigned int i = 0; i < n && !found; i++)
            found = find_by_title(d, children[i], title);
        if (children)
            XFree(children);
    }
    return found;
}

intptr_t FindWindowEx(intptr_t parent, intptr_t after, const char *cls, const char *title)
{
    Display *d = XOpenDisplay(NULL);
    if (!d || !title)
        return 0;
    Window w = find_by_title(d, parent ? (Window)parent : DefaultRootWindow(d), title);
    XCloseDisplay(d);
    return (intptr_t)w;
}

int ShowWindow(intptr_t hwnd, int cmd)
{
    Display *d = XOpenDisplay(NULL);
    if (!d || !hwnd)
        return 0;
    if (cmd == 0)
        XUnmapWindow(d, (Window)hwnd);
    else
        XMapRaised(d, (Window)hwnd);
    XFlush(d);
    XCloseDisplay(d);
    return 1;
}

int RegisterHotKey(intptr_t hwnd, int id, int modifiers, int vk)
{
    return 1;
}

int UnregisterHotKey(intptr_t hwnd, int id)
{
    return 1;
}
