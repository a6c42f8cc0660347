/*
 * Pixel-sized, non-DPI-scaled dialog window that hands its behaviour to the owning NuiForm. The
 * window gets its content from RootDoOkna, reports the end of each move or resize, and sends the
 * user's close and Enter/Esc keys to the NuiForm instead of acting on them itself. DWM calls
 * darken the title bar under the dark theme and cloak or uncloak the window.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>
    /// Okno o rozmiarach w pikselach, bez przycisków minimalizacji/maksymalizacji i bez ikony na
    /// pasku zadań. Enter/Esc → NuiForm.EnterWOknie/EscWOknie.
    /// </summary>
    internal sealed class OknoNui : Form
    {
        /// <summary>
        /// Owning form; every close, key and position callback goes to it.
        /// </summary>
        private readonly NuiForm f;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr h, IntPtr after,
            int x, int y, int cx, int cy, uint flags);

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr h, int attr,
            ref int v, int size);

        public OknoNui(NuiForm f, string tytul, Size klient, Size minKlient, bool zmiennyRozmiar)
        {
            this.f = f;
            Text = tytul;
            // None keeps klient and minKlient in raw pixels instead of rescaling them by font or
            // DPI.
            AutoScaleMode = AutoScaleMode.None;
            FormBorderStyle = zmiennyRozmiar ? FormBorderStyle.Sizable
                                             : FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ShowIcon = false;
            StartPosition = FormStartPosition.Manual;
            KeyPreview = true;
            BackColor = Theme.Back;
            ClientSize = klient;
            // MinimumSize applies to the outer window, so the client minimum is converted to
            // include border and title bar.
            MinimumSize = SizeFromClientSize(minKlient);
            f.RootDoOkna(this);
            ResizeEnd += (s, e) => f.ZapiszPolozenieOkna();
        }

        /// <summary>Ciemny pasek tytułu przy ciemnym motywie.</summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!Theme.JestCiemny) return;
            int on = 1;
            // Attribute 20 is tried first; a nonzero HRESULT means it was rejected, and attribute
            // 19 is tried instead.
            if (DwmSetWindowAttribute(Handle, 20, ref on, 4) != 0)
                DwmSetWindowAttribute(Handle, 19, ref on, 4);
        }

        /// <summary>
        /// Stosuje ponownie motyw paska tytułu i wymusza przerysowanie ramki (SWP_FRAMECHANGED).
        /// </summary>
        internal void PasekTytulu()
        {
            if (!IsHandleCreated) return;
            // Unlike OnHandleCreated, this also sends 0, so switching back to the light theme
            // clears the dark bar.
            int on = Theme.JestCiemny ? 1 : 0;
            try
            {
                if (DwmSetWindowAttribute(Handle, 20, ref on, 4) != 0)
                    DwmSetWindowAttribute(Handle, 19, ref on, 4);
            }
            catch { /* brak DWM - pasek zostaje jasny */ }
            // With these flags SetWindowPos changes neither size, position, order nor activation;
            // it only makes Windows redraw the frame in its new colour.
            const uint noSize = 0x0001, noMove = 0x0002, noZorder = 0x0004,
                       noActivate = 0x0010, frameChanged = 0x0020;
            SetWindowPos(Handle, IntPtr.Zero, 0, 0, 0, 0,
                noSize | noMove | noZorder | noActivate | frameChanged);
        }

        /// <summary>Ukrywa lub pokazuje okno przez DWM (DWMWA_CLOAK).</summary>
        internal void Zaslon(bool zaslon)
        {
            int wartosc = zaslon ? 1 : 0;
            // Reading Handle creates the window handle if it does not exist yet; failures are
            // swallowed.
            try { DwmSetWindowAttribute(Handle, 13, ref wartosc, 4); }
            catch { }
        }

        /// <summary>
        /// Zamknięcie przez użytkownika nie zamyka okna wprost - przejmuje je NuiForm.ZamknijOkno.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Other close reasons, such as Windows shutdown, proceed through the base handler.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                try { f.ZamknijOkno(); } catch { }
                return;
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Enter/Esc obsługiwane tutaj, nie przez AcceptButton/CancelButton.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys k)
        {
            try
            {
                if (k == Keys.Return)
                {
                    {
                        // Enter w wielolinijkowym polu to nowa linia, nie zatwierdzenie okna
                        if (!(ActiveControl is TextBox tb && tb.Multiline)
                            && !(FindFocus() is TextBox tb2 && tb2.Multiline))
                        {
                            // Returning true marks the key as handled, so nothing else reacts to
                            // it.
                            f.EnterWOknie(); return true;
                        }
                    }
                }
                if (k == Keys.Escape)
                {
                    f.EscWOknie();
                    return true;
                }
            }
            catch { }
            // Other keys, and any key whose handler threw, fall through to normal processing.
            return base.ProcessCmdKey(ref msg, k);
        }

        private Control FindFocus()
        {
            Control c = ActiveControl;
            // The form's ActiveControl may be a container such as a UserControl, so this descends
            // to the innermost focused control to find a nested multiline TextBox.
            while (c is ContainerControl cc && cc.ActiveControl != null)
                c = cc.ActiveControl;
            return c;
        }
    }
}
