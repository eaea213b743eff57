// Stand-in: the maker's Alimama login program. It shows no page and checks no password: it hands the window titled
// args[0] a session made from the account argument (type 1, signed in), or type 4 (closed without signing in) when
// no account is given. It hands it back as the window reads it, window message 1125 once per character (wParam) and
// then once with the type (lParam), which reach a Mono window as X ClientMessages of type _SWF_PostMessageAtom.
// Arguments: "<title>" <autoLogin 0|1> [account] [password] <0 | 1 uuName uuPwd>.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace AlimamaLogin
{
    static class Program
    {
        const string X11 = "libX11.so.6";
        [DllImport(X11)] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport(X11)] static extern IntPtr XDefaultRootWindow(IntPtr dpy);
        [DllImport(X11)] static extern IntPtr XInternAtom(IntPtr dpy, string name, bool onlyIfExists);
        [DllImport(X11)] static extern int XQueryTree(IntPtr dpy, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport(X11)] static extern int XFetchName(IntPtr dpy, IntPtr w, out IntPtr name);
        [DllImport(X11)] static extern int XFree(IntPtr data);
        [DllImport(X11)] static extern int XSendEvent(IntPtr dpy, IntPtr w, bool propagate, IntPtr mask, ref ClientMessage ev);
        [DllImport(X11)] static extern int XSync(IntPtr dpy, bool discard);

        [StructLayout(LayoutKind.Sequential, Size = 192)]
        struct ClientMessage
        {
            public int type;
            public IntPtr serial;
            public int sendEvent;
            public IntPtr display, window, messageType;
            public int format;
            public IntPtr hwnd, msg, wParam, lParam, l4;
        }

        const int LOGINED = 1, CLOSENOTLOGINED = 4;

        static int Main(string[] args)
        {
            int end = args.Length > 0 && args[args.Length - 1] == "0" ? args.Length - 1 : args.Length - 3;
            string account = end > 2 ? args[2] : "";
            IntPtr dpy = XOpenDisplay(IntPtr.Zero);
            IntPtr form = dpy == IntPtr.Zero || args.Length == 0 ? IntPtr.Zero : FindForm(dpy, XDefaultRootWindow(dpy), args[0]);
            if (form == IntPtr.Zero) return 1;
            string session = account == "" ? "" : "session=" + account;
            IntPtr postAtom = XInternAtom(dpy, "_SWF_PostMessageAtom", false);
            foreach (char c in session) Post(dpy, postAtom, form, c, 0);
            Post(dpy, postAtom, form, 0, account == "" ? CLOSENOTLOGINED : LOGINED);
            XSync(dpy, false);
            return 0;
        }

        /// <summary>The form's Handle: the child of the window whose WM_NAME is the title.</summary>
        static IntPtr FindForm(IntPtr dpy, IntPtr w, string title)
        {
            IntPtr root, parent, children, name;
            int count;
            if (XQueryTree(dpy, w, out root, out parent, out children, out count) == 0) return IntPtr.Zero;
            IntPtr[] kids = new IntPtr[count];
            if (count > 0) { Marshal.Copy(children, kids, 0, count); XFree(children); }
            if (XFetchName(dpy, w, out name) != 0 && name != IntPtr.Zero)
            {
                int n = 0;
                while (Marshal.ReadByte(name, n) != 0) n++;
                byte[] bytes = new byte[n];
                Marshal.Copy(name, bytes, 0, n);
                XFree(name);
                if (Encoding.UTF8.GetString(bytes) == title && count > 0) return kids[0];
            }
            foreach (IntPtr kid in kids)
            {
                IntPtr found = FindForm(dpy, kid, title);
                if (found != IntPtr.Zero) return found;
            }
            return IntPtr.Zero;
        }

        static void Post(IntPtr dpy, IntPtr postAtom, IntPtr hwnd, int wParam, int lParam)
        {
            ClientMessage ev = new ClientMessage();
            ev.type = 33; // ClientMessage
            ev.window = hwnd;
            ev.messageType = postAtom;
            ev.format = 32;
            ev.hwnd = hwnd;
            ev.msg = (IntPtr)1125;
            ev.wParam = (IntPtr)wParam;
            ev.lParam = (IntPtr)lParam;
            XSendEvent(dpy, hwnd, false, IntPtr.Zero, ref ev);
        }
    }
}
