/*
 * Shows an on-screen selection rectangle as a layered window whose pixels are supplied through
 * UpdateLayeredWindow, so it is not painted the normal way. Pokaz shows the window on first use,
 * owned by the caller's form or topmost when there is none, and then Rysuj renders a bitmap of the
 * rectangle in screen coordinates with per-pixel alpha. Each move or resize needs another Pokaz
 * call, which builds a new bitmap and also repositions and resizes the window. Ukryj only hides
 * it, so the next Pokaz shows it again.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SD = System.Drawing;

namespace NORREMEX.UI
{
    /// <summary>Prostokąt zaznaczenia na ekranie: okno warstwowe (layered,
    /// alfa per piksel, wypełnienie ~25% krycia i pełny obrys), które nie
    /// przejmuje fokusu, przepuszcza kliknięcia i nie pojawia się na pasku zadań
    /// (WS_EX_LAYERED|WS_EX_TRANSPARENT|WS_EX_TOOLWINDOW|WS_EX_NOACTIVATE).</summary>
    internal sealed class DProstokatZaznaczenia : Form
    {
        /// <summary>
        /// The fill alpha is 64 out of 255. The outline is drawn with the colour's own alpha.
        /// </summary>
        const int AlfaWypelnienia = 64; // ~25%

        public DProstokatZaznaczenia()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
        }

        /// <summary>
        /// This lets Show display the rectangle without taking focus from the window where the
        /// selection happens.
        /// </summary>
        protected override bool ShowWithoutActivation { get { return true; } }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x00080000  // WS_EX_LAYERED (per-pixel alpha)
                           | 0x00000020   // WS_EX_TRANSPARENT (kliknięcia przez prostokąt)
                           | 0x00000080   // WS_EX_TOOLWINDOW (bez przycisku na taskbar)
                           | 0x08000000;  // WS_EX_NOACTIVATE (nigdy nie przejmuje fokusu)
                return cp;
            }
        }

        [DllImport("user32.dll")]
        static extern bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst,
            ref PUNKT pptDst, ref ROZMIAR psize,
            IntPtr hdcSrc, ref PUNKT pprSrc,
            int crKey, ref MIESZANIE pblend, int dwFlags);

        [DllImport("user32.dll")] static extern IntPtr GetDC(IntPtr h);
        [DllImport("user32.dll")] static extern int ReleaseDC(IntPtr h, IntPtr dc);
        [DllImport("gdi32.dll")] static extern IntPtr CreateCompatibleDC(IntPtr dc);
        [DllImport("gdi32.dll")] static extern bool DeleteDC(IntPtr dc);
        [DllImport("gdi32.dll")] static extern IntPtr SelectObject(IntPtr dc, IntPtr o);
        [DllImport("gdi32.dll")] static extern bool DeleteObject(IntPtr o);

        /// <summary>
        /// Pack=1 gives the four-byte BLENDFUNCTION layout that UpdateLayeredWindow expects, in
        /// this field order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct MIESZANIE
        {
            public byte Op;          // AC_SRC_OVER = 0
            public byte Flagi;       // zawsze 0
            public byte Alfa;        // 0..255 krycia
            public byte Format;      // AC_SRC_ALPHA = 0x01
        }
        struct PUNKT { public int X, Y; }
        struct ROZMIAR { public int W, H; }

        /// <summary>Pokazuje prostokąt o rozmiarze i pozycji <c>ekran</c> (współrzędne
        /// ekranowe), wypełniony kolorem <c>kolor</c> przy ~25% krycia i obrysowany nim.</summary>
        internal void Pokaz(Control c, Rectangle ekran, Color kolor)
        {
            // A rectangle under 2 px in either dimension, including an empty or negative drag,
            // hides the window instead of drawing it.
            if (ekran.Width < 2 || ekran.Height < 2) { Ukryj(); return; }
            if (!Visible)
            {
                // The owner is set only when showing from hidden. An owned window stays above its
                // owner. TopMost is the fallback when the control has no form.
                Form wlasc = c.FindForm();
                if (wlasc != null && wlasc != this) Owner = wlasc; else TopMost = true;
                Show();
            }
            Rysuj(ekran, kolor);
        }

        /// <summary>Chowa prostokąt.</summary>
        internal void Ukryj() { if (Visible) Hide(); }

        void Rysuj(Rectangle r, Color kolor)
        {
            using (Bitmap bmp = new Bitmap(r.Width, r.Height, PixelFormat.Format32bppArgb))
            {
                // wypełnienie półprzezroczyste + obrys pełnym kolorem
                using (Graphics g = Graphics.FromImage(bmp))
                using (SD.Pen p = new SD.Pen(kolor))
                {
                    // For example, red becomes ARGB (64,255,0,0) for the fill, while the one-pixel
                    // border uses the full colour.
                    g.Clear(SD.Color.FromArgb(AlfaWypelnienia, kolor));
                    g.DrawRectangle(p, 0, 0, r.Width - 1, r.Height - 1);
                }

                IntPtr ekranHdc = GetDC(IntPtr.Zero);
                IntPtr pamiec = CreateCompatibleDC(ekranHdc);
                IntPtr hbitmap = IntPtr.Zero, stary = IntPtr.Zero;
                try
                {
                    // GetHbitmap creates a separate GDI bitmap that must be freed with
                    // DeleteObject, which the finally block does.
                    hbitmap = bmp.GetHbitmap(SD.Color.FromArgb(0));
                    // The previous object is kept so it can be selected back before the bitmap is
                    // deleted, because GDI objects must not be deleted while selected into a DC.
                    stary = SelectObject(pamiec, hbitmap);
                    PUNKT pozycja = new PUNKT { X = r.X, Y = r.Y };
                    ROZMIAR rozmiar = new ROZMIAR { W = r.Width, H = r.Height };
                    PUNKT zrodlo = new PUNKT { X = 0, Y = 0 };
                    // Alfa 255 applies the bitmap's per-pixel alpha unscaled, and Format 1 tells
                    // the call to use that alpha channel.
                    MIESZANIE blend = new MIESZANIE { Op = 0, Flagi = 0, Alfa = 255, Format = 1 }; // AC_SRC_ALPHA
                    // The flag 2 (ULW_ALPHA) blends through MIESZANIE, so crKey 0 is not used. The
                    // position and size passed here also move and resize the window to r.
                    UpdateLayeredWindow(Handle, ekranHdc, ref pozycja, ref rozmiar, pamiec, ref zrodlo, 0, ref blend, 2); // ULW_ALPHA
                }
                finally
                {
                    // Cleanup runs in reverse order of acquisition: restore the old object, delete
                    // the bitmap, delete the memory DC, then release the screen DC.
                    if (stary != IntPtr.Zero) SelectObject(pamiec, stary);
                    if (hbitmap != IntPtr.Zero) DeleteObject(hbitmap);
                    DeleteDC(pamiec);
                    ReleaseDC(IntPtr.Zero, ekranHdc);
                }
            }
        }
    }
}
