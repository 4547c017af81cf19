/* Stand-in for Windows' dwmapi.dll and user32.dll, on the X11 windows of the display that DISPLAY names. */
#include <stdio.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/extensions/XRes.h>

#define S_OK 0
#define E_HANDLE ((int)0x80070006)

static int ignore_error(Display *display, XErrorEvent *error)
{
    return 0;
}

/* Opens the display, or gives NULL when the window does not exist there. */
static Display *open_window(Window window)
{
    XWindowAttributes attributes;
    Display *display = XOpenDisplay(NULL);
    if (!display)
        return NULL;
    XSetErrorHandler(ignore_error);
    if (!window || !XGetWindowAttributes(display, window, &attributes)) {
        XCloseDisplay(display);
        return NULL;
    }
    return display;
}

unsigned GetWindowThreadProcessId(Window window, unsigned *process)
{
    XResClientIdSpec spec = { window, XRES_CLIENT_ID_PID_MASK };
    XResClientIdValue *ids = NULL;
    long count = 0, i;
    pid_t pid = 0;
    Display *display = open_window(window);
    if (display) {
        if (XResQueryClientIds(display, 1, &spec, &count, &ids) == Success) {
            for (i = 0; i < count && pid <= 0; i++)
                pid = XResGetClientPid(&ids[i]);
            XResClientIdsDestroy(count, ids);
        }
        XCloseDisplay(display);
    }
    if (pid < 0)
        pid = 0;
    *process = pid;
    /* A process's main thread has the process's id. */
    return pid;
}

int DwmSetWindowAttribute(Window window, int attribute, const int *value, int size)
{
    char name[32];
    long data = (unsigned)*value;
    Display *display = open_window(window);
    if (!display)
        return E_HANDLE;
    snprintf(name, sizeof name, "_DWM_ATTRIBUTE_%d", attribute);
    XChangeProperty(display, window, XInternAtom(display, name, False), XA_CARDINAL, 32,
                    PropModeReplace, (unsigned char *)&data, 1);
    XCloseDisplay(display);
    return S_OK;
}

int SetWindowPos(Window window, Window after, int x, int y, int cx, int cy, unsigned flags)
{
    Display *display = open_window(window);
    if (!display)
        return 0;
    XCloseDisplay(display);
    return 1;
}
