/* Stand-in: the Windows desktop entry points the program calls (gdi32 DeleteObject, user32 RegisterHotKey and
   FindWindow), for a desktop with no other program's windows. Mono reaches it through <dllmap> in the exe's config. */
#include <dlfcn.h>
#include <stdint.h>
#include <pthread.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

/* Under Mono an HBITMAP from Bitmap.GetHbitmap is a libgdiplus bitmap; deleting it disposes that bitmap. */
int DeleteObject(intptr_t hObject)
{
    static int (*dispose)(void *);
    if (!dispose) {
        void *gdiplus = dlopen("libgdiplus.so.0", RTLD_LAZY);
        if (gdiplus) dispose = (int (*)(void *))dlsym(gdiplus, "GdipDisposeImage");
    }
    return hObject != 0 && dispose != 0 && dispose((void *)hObject) == 0;
}

/* Hot keys: grabbed on the X display; a press posts WM_HOTKEY (0x312, wParam = id) to the window that registered it,
   as an X ClientMessage of Mono's _SWF_PostMessageAtom (data.l = hwnd, msg, wParam, lParam). A key registered again
   goes to the latest window. */
#define IGNORED_MODS (LockMask | Mod2Mask)
static struct { KeyCode code; unsigned int mods; Window wnd; int id; } hotkeys[16];
static int hotkeyCount, grabFailed;
static Display *hotkeyDpy;
static Atom postAtom;

/* The key of a virtual-key code: F1-F24, letters and digits. */
static KeySym keysymOf(int vk)
{
    if (vk >= 0x70 && vk <= 0x87) return XK_F1 + (vk - 0x70);
    return vk >= 'A' && vk <= 'Z' ? vk + 32 : vk;
}

static int onGrabError(Display *dpy, XErrorEvent *e) { grabFailed = 1; return 0; }

static void *hotkeyLoop(void *arg)
{
    XEvent ev;
    for (;;) {
        XNextEvent(hotkeyDpy, &ev);
        if (ev.type != KeyPress) continue;
        for (int i = 0; i < hotkeyCount; i++) {
            if (hotkeys[i].code != ev.xkey.keycode || hotkeys[i].mods != (ev.xkey.state & ~IGNORED_MODS)) continue;
            XEvent msg = {0};
            msg.xclient.type = ClientMessage;
            msg.xclient.window = hotkeys[i].wnd;
            msg.xclient.message_type = postAtom;
            msg.xclient.format = 32;
            msg.xclient.data.l[0] = hotkeys[i].wnd;
            msg.xclient.data.l[1] = 0x312;
            msg.xclient.data.l[2] = hotkeys[i].id;
            XSendEvent(hotkeyDpy, hotkeys[i].wnd, False, NoEventMask, &msg);
            XFlush(hotkeyDpy);
        }
    }
    return 0;
}

/* fsModifiers: 1 Alt, 2 Ctrl, 4 Shift, 8 Win. 0 when another program holds the key. */
int RegisterHotKey(intptr_t hWnd, int id, int fsModifiers, int vk)
{
    pthread_t thread;
    if (!hotkeyDpy) {
        XInitThreads();
        if (!(hotkeyDpy = XOpenDisplay(NULL))) return 0;
        postAtom = XInternAtom(hotkeyDpy, "_SWF_PostMessageAtom", False);
        pthread_create(&thread, NULL, hotkeyLoop, NULL);
    }
    unsigned int mods = (fsModifiers & 1 ? Mod1Mask : 0) | (fsModifiers & 2 ? ControlMask : 0)
                      | (fsModifiers & 4 ? ShiftMask : 0) | (fsModifiers & 8 ? Mod4Mask : 0);
    KeyCode code = XKeysymToKeycode(hotkeyDpy, keysymOf(vk));
    int (*old)(Display *, XErrorEvent *) = XSetErrorHandler(onGrabError);
    grabFailed = 0;
    unsigned int extra[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };
    for (int i = 0; i < 4; i++)
        XGrabKey(hotkeyDpy, code, mods | extra[i], DefaultRootWindow(hotkeyDpy), False, GrabModeAsync, GrabModeAsync);
    XSync(hotkeyDpy, False);
    XSetErrorHandler(old);
    if (grabFailed) return 0;
    int i = 0;
    while (i < hotkeyCount && (hotkeys[i].code != code || hotkeys[i].mods != mods)) i++;
    if (i == 16) return 0;
    hotkeys[i].code = code; hotkeys[i].mods = mods; hotkeys[i].wnd = (Window)hWnd; hotkeys[i].id = id;
    if (i == hotkeyCount) hotkeyCount++;
    return 1;
}

/* No other program's windows exist, so no window of any class or title is found. */
intptr_t FindWindow(const char *lpClassName, const char *lpWindowName) { return 0; }
