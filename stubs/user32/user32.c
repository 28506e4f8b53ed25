/* Stand-in for Windows' user32.dll, which this machine lacks: only GetAsyncKeyState, for the keys
 * UserControl asks about. It reads the X keyboard: 0x8000 while the key is held, else 0, and 0 with
 * no X display. Mono loads it for "user32.dll" as libuser32.so through LD_LIBRARY_PATH. */
#include <X11/Xlib.h>
#include <X11/keysym.h>

short GetAsyncKeyState(int vKey)
{
    static Display *display;
    KeySym sym;
    switch (vKey) {
    case 0x20: sym = XK_space; break;
    case 0x25: sym = XK_Left; break;
    case 0x26: sym = XK_Up; break;
    case 0x27: sym = XK_Right; break;
    case 0x28: sym = XK_Down; break;
    default: return 0;
    }
    if (!display && !(display = XOpenDisplay(NULL)))
        return 0;
    char keys[32];
    XQueryKeymap(display, keys);
    KeyCode code = XKeysymToKeycode(display, sym);
    return (keys[code / 8] & (1 << (code % 8))) ? (short)0x8000 : 0;
}
