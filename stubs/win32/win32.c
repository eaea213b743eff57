/* Stand-in: the Windows desktop entry points the program calls (gdi32 DeleteObject, user32 RegisterHotKey and
   FindWindow), for a desktop with no other program's windows. Mono reaches it through <dllmap> in the exe's config. */
#include <dlfcn.h>
#include <stdint.h>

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

/* The hot key is registered: no other program holds it. */
int RegisterHotKey(intptr_t hWnd, int id, int fsModifiers, int vk) { return 1; }

/* No other program's windows exist, so no window of any class or title is found. */
intptr_t FindWindow(const char *lpClassName, const char *lpWindowName) { return 0; }
