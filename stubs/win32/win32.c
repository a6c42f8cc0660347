/* Zastępuje biblioteki Windows (user32, gdi32, dwmapi, uxtheme, kernel32) pod Mono na Linuksie;
   napisane dla tego projektu. Tylko funkcje, które importuje src/ ([DllImport]). Uchwyty okien
   pod Mono należą do jego własnego WinForms, nie do Win32: wywołania bez skutku zwracają to, co
   Windows przy sukcesie, a te, których wynik kod sprawdza, zgłaszają porażkę jak Windows bez
   tych możliwości (brak kursora, haków, DWM). */
#include <stdint.h>
#include <stdlib.h>
#include <unistd.h>
#include <sys/syscall.h>

typedef intptr_t P;
typedef struct { int x, y; } PUNKT;
typedef struct { P wybrany; } DC;

int GdipDisposeImage(void *obraz); /* libgdiplus: HBITMAP z Bitmap.GetHbitmap pod Mono to jego obraz */

static int bitmapaStartowa; /* obiekt wybrany w świeżym DC, jak 1x1 bitmapa Windows */

/* user32 */
P SendMessage(P h, int msg, P w, P l) { return 0; } /* okno nie jest oknem Win32: nic nie obsłużyło */
int ShowScrollBar(P h, int pasek, int pokaz) { return 1; }
int InvalidateRect(P h, P r, int tlo) { return 1; }
int RedrawWindow(P h, P r, P rgn, unsigned f) { return 1; }
int EnableWindow(P h, int wlacz) { return 0; } /* 0: okno nie było wyłączone */
int SetWindowPos(P h, P po, int x, int y, int cx, int cy, unsigned f) { return (f & 7) == 7; } /* bez ruchu, rozmiaru i kolejności nie ma nic do zrobienia */
int GetWindowRect(P h, void *r) { return 0; }
int GetClientRect(P h, void *r) { return 0; }
P GetParent(P h) { return 0; }
int IsChild(P rodzic, P h) { return 0; }
P WindowFromPoint(PUNKT p) { return 0; }
int MapWindowPoints(P z, P do_, void *pkt, unsigned n) { return 0; } /* ekran -> ekran: bez przesunięcia */
int UpdateLayeredWindow(P h, P dst, void *poz, void *roz, P src, void *zr, int klucz, void *mieszanie, int f) { return 0; }
P GetDC(P h) { return 0; }
int ReleaseDC(P h, P dc) { return dc != 0; }
short GetAsyncKeyState(int vk) { return 0; }
int GetCursorPos(PUNKT *p) { return 0; }
int SetCursorPos(int x, int y) { return 0; }
int GetCursorInfo(void *ci) { return 0; }
P LoadCursor(P inst, int id) { return 0; }
int ClipCursor(const void *r) { return r == 0; } /* zwolnienie zawsze się udaje, zamknięcia kursora brak */
unsigned SendInput(unsigned n, void *wej, int rozmiar) { return 0; }
P SetWindowsHookEx(int id, P proc, P mod, unsigned watek) { return 0; }
int UnhookWindowsHookEx(P h) { return 0; }
P CallNextHookEx(P h, int kod, P w, P l) { return 0; }

/* gdi32: DC w pamięci pamięta wybrany obiekt */
P CreateCompatibleDC(P dc) { DC *d = malloc(sizeof(DC)); if (d) d->wybrany = (P)&bitmapaStartowa; return (P)d; }
P SelectObject(P dc, P o) { if (!dc || !o) return 0; P s = ((DC *)dc)->wybrany; ((DC *)dc)->wybrany = o; return s; }
int DeleteDC(P dc) { free((void *)dc); return dc != 0; }
int DeleteObject(P o) { return o && o != (P)&bitmapaStartowa && GdipDisposeImage((void *)o) == 0; }

/* dwmapi, uxtheme */
int DwmSetWindowAttribute(P h, int atr, int *v, int rozmiar) { return (int)0x80070057; } /* E_INVALIDARG: atrybut nieobsługiwany */
int SetWindowTheme(P h, const void *app, const void *lista) { return 0; }

/* kernel32 */
unsigned GetCurrentThreadId(void) { return (unsigned)syscall(SYS_gettid); }
