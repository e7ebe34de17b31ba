/* Stand-in for Windows' user32.dll on Linux, under X11: only GetWindowThreadProcessId, which
   zenretix.进程 imports. src/zenretix.csproj builds it with gcc against libX11; it needs an X
   display named by $DISPLAY. */
#include <X11/Xlib.h>
#include <X11/Xatom.h>

static int ignore_error(Display *display, XErrorEvent *error)
{
    return 0;
}

/* Writes the PID that the window's _NET_WM_PID names and returns the id of that process's main
   thread, which on Linux equals its PID; 0 for both when the window does not exist or has no
   _NET_WM_PID. */
unsigned int GetWindowThreadProcessId(Window hwnd, unsigned int *pid)
{
    unsigned int found = 0;
    Display *display = XOpenDisplay(NULL);
    if (display != NULL)
    {
        Atom type;
        int format;
        unsigned long count, after;
        unsigned char *data = NULL;
        XErrorHandler previous = XSetErrorHandler(ignore_error);
        if (XGetWindowProperty(display, hwnd, XInternAtom(display, "_NET_WM_PID", False), 0, 1, False,
                               XA_CARDINAL, &type, &format, &count, &after, &data) == Success
            && type == XA_CARDINAL && format == 32 && count == 1)
        {
            found = (unsigned int)*(unsigned long *)data;
        }
        if (data != NULL)
        {
            XFree(data);
        }
        XCloseDisplay(display);
        XSetErrorHandler(previous);
    }
    *pid = found;
    return found;
}
