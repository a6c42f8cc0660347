/*
 * Shows a themed modal message inside AutoCAD and returns a DialogResult-style integer. Pokaz
 * constructs the form, and the constructor decodes a MessageBox-style flag word into a button set,
 * an icon and a default button. It then measures the text and lays out a card panel above a
 * right-aligned button footer. Pokaz centres the form over AutoCAD's main window, shows it modally
 * and returns wynik, which the buttons and the Escape key set before closing. The window is
 * cloaked from handle creation until OnShown has forced a full redraw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;

namespace NORREMEX.UI
{
    /// <summary>
    /// Okno komunikatu NORREMEX zastępujące modalne <see cref="MessageBox"/>: czcionka Segoe UI,
    /// przyciski <see cref="DButton"/> (pogrubiony wyróżniony, Enter), ciemny pasek tytułu
    /// w motywie ciemnym (DWM), centrowanie nad oknem AutoCAD, modalność przez
    /// ShowModalDialog. Zwraca kody zgodne z <see cref="System.Windows.Forms.DialogResult"/>.
    /// </summary>
    internal sealed class Komunikat : Form
    {
        /// <summary>
        /// Replaces a caller title that is blank or starts with "Message".
        /// </summary>
        private const string TytulDomyslny = "NORREMEX";
        private const int Szer = 420;
        private const int Margines = 16;
        private const int Ikona = 32;
        private const int PrzyciskW = 92, PrzyciskH = 30;

        /// <summary>
        /// Starts as wynikEsc, so closing by the title bar or Alt+F4 returns the Escape code; a
        /// button click overwrites it before Close.
        /// </summary>
        private int wynik;
        private readonly int wynikEsc;
        private readonly List<(Button przycisk, int kod)> przyciski = new List<(Button, int)>();

        /// <summary>
        /// Returns an HRESULT; OnHandleCreated treats a nonzero value as failure and retries with
        /// another attribute.
        /// </summary>
        [DllImport("dwmapi.dll", PreserveSig = true)]
        private static extern int DwmSetWindowAttribute(IntPtr h, int attr, ref int v, int size);

        /// <summary>
        /// OnShown combines all five, so the frame and every child are invalidated, erased and
        /// repainted synchronously.
        /// </summary>
        private const uint RDW_INVALIDATE = 0x0001, RDW_ERASE = 0x0004,
            RDW_ALLCHILDREN = 0x80, RDW_UPDATENOW = 0x0100, RDW_FRAME = 0x0400;
        [DllImport("user32.dll")]
        private static extern bool RedrawWindow(IntPtr h, IntPtr rect, IntPtr rgn, uint flags);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr h, out RECT r);
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }

        /// <summary>
        /// AutoScaleMode is None, so WinForms does no scaling of its own and every layout value in
        /// the constructor goes through this helper.
        /// </summary>
        private int P(int v) => Theme.Px(this, v);

        private Komunikat(string tekst, string tytul, int flagi)
        {
            Theme.Load();
            // Example: "message box" or "  " becomes NORREMEX, while " Uwaga " becomes "Uwaga".
            Text = string.IsNullOrWhiteSpace(tytul) || tytul.Trim().StartsWith("Message",
                StringComparison.OrdinalIgnoreCase) ? TytulDomyslny : tytul.Trim();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ShowIcon = false;
            // Lets OnKeyDown see Escape before the focused button does.
            KeyPreview = true;
            BackColor = Theme.Back;
            ForeColor = Theme.Text;
            Font = new Font("Segoe UI", 9F);
            AutoScaleMode = AutoScaleMode.None;
            StartPosition = FormStartPosition.Manual;

            // Zestaw przycisków wg flag (kody jak w System.Windows.Forms.DialogResult).
            var defs = new List<(string tekst, int kod)>();
            // The low four bits follow MessageBoxButtons: 1 OKCancel, 3 YesNoCancel, 4 YesNo; any
            // other value, such as 2 or 5, gives a single OK.
            switch (flagi & 0x0F)
            {
                case 1: defs.Add(("OK", 1)); defs.Add(("Anuluj", 2)); break;
                case 3: defs.Add(("Tak", 6)); defs.Add(("Nie", 7)); defs.Add(("Anuluj", 2)); break;
                case 4: defs.Add(("Tak", 6)); defs.Add(("Nie", 7)); break;
                default: defs.Add(("OK", 1)); break;
            }
            // Escape maps to Cancel (2) when present, else No (7), else OK (1); a YesNo box
            // therefore closes with 7.
            wynikEsc = defs.Exists(d => d.kod == 2) ? 2 : defs.Exists(d => d.kod == 7) ? 7 : 1;
            // Bits 8–9 choose the default button, clamped to the last one: flagi 0x204 (YesNo,
            // third button requested) gives index 1, Nie.
            int domyslny = Math.Min(defs.Count - 1, (flagi >> 8) & 3);

            // Icon bits are 0x70; when none are set, Yes/No sets get the question glyph and every
            // other set the information glyph.
            int ikonaTyp = flagi & 0x70;
            if (ikonaTyp == 0)
                ikonaTyp = ((flagi & 0x0F) == 3 || (flagi & 0x0F) == 4) ? (int)MessageBoxIcon.Question
                    : (int)MessageBoxIcon.Information;
            string znak;
            Color kolor;
            switch (ikonaTyp)
            {
                case (int)MessageBoxIcon.Warning:
                    znak = "\uE7BA";   // WarningSolid
                    kolor = Theme.JestCiemny ? Color.FromArgb(242, 179, 61) : Color.FromArgb(196, 120, 0);
                    break;
                case (int)MessageBoxIcon.Error:
                    znak = "\uEA39";   // StatusErrorFull
                    kolor = Theme.Usun;
                    break;
                case (int)MessageBoxIcon.Question:
                    (znak, kolor) = ("\uE9CE", Theme.AkcentIkony);   // Unknown
                    break;
                case (int)MessageBoxIcon.Information:
                    (znak, kolor) = ("\uE946", Theme.AkcentIkony);   // Info
                    break;
                default:
                    (znak, kolor) = ("\uE946", Theme.AkcentIkony);   // Info
                    break;
            }

            // Tekst komunikatu: jednolite końce wierszy, bez pustych wierszy i spacji na brzegach.
            tekst = (tekst ?? "").Replace("\r\n", "\n").Replace('\r', '\n')
                .Trim('\n', ' ');

            // Wysokość tekstu z dokładnym pomiarem (wszystkie nowe wiersze, dokładnie zawijanie).
            int kolumnaTekstu = P(Margines) + P(Ikona) + P(12);
            // At unit scale the text starts at 16 + 32 + 12 = 60 and is 420 − 60 − 16 = 344 wide.
            int szerTekstu = P(Szer) - kolumnaTekstu - P(Margines);
            var rozmiarTekstu = TextRenderer.MeasureText(tekst, Font,
                new Size(szerTekstu, int.MaxValue),
                TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);
            // The content row is never shorter than the icon, so a one-line message still fills
            // the icon's height.
            int wys = Math.Max(P(Ikona), rozmiarTekstu.Height);

            int wysPanelu = P(Margines) * 2 + wys;
            var panel = new Panel { BackColor = Theme.Card, Location = Point.Empty,
                Size = new Size(P(Szer), wysPanelu) };
            var ikona = new Label { AutoSize = false, Location = new Point(P(Margines), P(Margines)),
                Size = new Size(P(Ikona), P(Ikona)), BackColor = Theme.Card };
            // Draws the chosen glyph on each paint; znak and kolor are captured from the switch
            // above.
            ikona.Paint += (s, e) => Theme.RysujZnak(e.Graphics, ikona.ClientRectangle,
                znak, false, kolor, 20F);

            // Text shorter than the icon is centred against it: a 15-px line at unit scale sits
            // (32 − 15) / 2 = 8 px lower; P(4) is added to the measured height.
            var tresc = new DLabel
            {
                Zawijaj = true, AutoSize = false, Text = tekst,
                ForeColor = Theme.Text, BackColor = Theme.Card,
                Location = new Point(kolumnaTekstu, P(Margines) + Math.Max(0, (P(Ikona) - rozmiarTekstu.Height) / 2)),
                Size = new Size(szerTekstu, rozmiarTekstu.Height + P(4)),
            };

            panel.Controls.Add(ikona);
            panel.Controls.Add(tresc);
            Controls.Add(panel);

            // Przyciski w stopce, prawym dolnym rogu (pogrubiony wyróżniony = domyślny, Enter).
            int y = panel.Bottom + P(12);
            // Buttons are placed right to left from the right margin: at unit scale three buttons
            // occupy 312–404, 212–304 and 112–204, so they keep definition order on screen.
            int x = P(Szer) - P(Margines);
            for (int i = defs.Count - 1; i >= 0; i--)
            {
                // kod is a fresh variable in each iteration, so each click handler closes with its
                // own code.
                var (txt, kod) = defs[i];
                var b = new DButton
                {
                    Text = txt,
                    Primary = i == domyslny,
                    Size = new Size(P(PrzyciskW), P(PrzyciskH)),
                };
                if (i == domyslny) b.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
                x -= b.Width;
                b.Location = new Point(x, y);
                x -= P(8);
                // wynik is set before Close, so the value is in place when the modal call returns.
                b.Click += (s, e) => { wynik = kod; Close(); };
                Controls.Add(b);
                przyciski.Add((b, kod));
                // The default button also takes the focus, as Enter presses the focused button.
                if (i == domyslny) { AcceptButton = b; ActiveControl = b; }
            }

            ClientSize = new Size(P(Szer), y + P(PrzyciskH) + P(12));
            wynik = wynikEsc;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                wynik = wynikEsc;
                Close();
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            // Cloaks at once so the window is not seen before its first full repaint; OnShown
            // uncloaks it.
            base.OnHandleCreated(e);
            Zaslon(true);
            if (!Theme.JestCiemny) return;
            int on = 1;
            try
            {
                // Tries attribute 20 first and falls back to 19 when the first call returns a
                // nonzero HRESULT.
                if (DwmSetWindowAttribute(Handle, 20, ref on, sizeof(int)) != 0)
                    DwmSetWindowAttribute(Handle, 19, ref on, sizeof(int));
            }
            catch { /* poza systemami DWM */ }
        }

        protected override void OnShown(EventArgs e)
        {
            // The finally block uncloaks even when the redraw throws, so a failed redraw does not
            // leave the dialog cloaked.
            try { base.OnShown(e); RedrawWindow(Handle, IntPtr.Zero, IntPtr.Zero, RDW_INVALIDATE | RDW_ERASE | RDW_ALLCHILDREN | RDW_UPDATENOW | RDW_FRAME); }
            catch { }
            finally { Zaslon(false); }
        }

        private void Zaslon(bool zaslon)
        {
            int on = zaslon ? 1 : 0;
            try
            {
                DwmSetWindowAttribute(Handle, 13 /*DWMWA_CLOAK*/, ref on, sizeof(int));
            }
            catch { /* poza systemami DWM */ }
        }

        /// <summary>Właściciel okna dla ShowModalDialog: główne okno AutoCAD.</summary>
        private sealed class Wlasciciel : IWin32Window
        {
            public Wlasciciel(IntPtr h) { Handle = h; }
            public IntPtr Handle { get; }
        }

        internal static int Pokaz(string tekst, string tytul, int flagi)
        {
            // AcceptButton is always set, because defs holds at least one entry and domyslny lies
            // between 0 and defs.Count − 1.
            var f = new Komunikat(tekst, tytul, flagi);
            // The dialog's own fonts (the form's and the bold default button's) go with it.
            using (f.Font) using (((Control)f.AcceptButton).Font) using (f)
            {
                IntPtr glowne = IntPtr.Zero;
                // When the main window cannot be read, glowne stays zero, the position is left
                // unchanged and the dialog gets no owner.
                try { glowne = Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle; } catch { }
                // Centres the outer size, border included, over AutoCAD's frame and clamps it to
                // that screen's working area.
                if (glowne != IntPtr.Zero && GetWindowRect(glowne, out var ramka))
                {
                    var work = Screen.FromHandle(glowne).WorkingArea;
                    var rozm = f.SizeFromClientSize(f.ClientSize);
                    // Example: a frame spanning 0–1920 and a 436-px-wide dialog give x = (0 + 1920
                    // − 436) / 2 = 742.
                    int x = (ramka.Left + ramka.Right - rozm.Width) / 2;
                    int y = (ramka.Top + ramka.Bottom - rozm.Height) / 2;
                    f.Location = new Point(
                        Math.Max(work.Left, Math.Min(x, work.Right - rozm.Width)),
                        Math.Max(work.Top, Math.Min(y, work.Bottom - rozm.Height)));
                }
                // The false argument asks AutoCAD not to persist or restore the dialog's size and
                // position; if the call throws, the form falls back to a plain ShowDialog without
                // an owner.
                try { Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(
                    glowne != IntPtr.Zero ? new Wlasciciel(glowne) : null, f, false); }
                catch { f.ShowDialog(); }
                // Read after the modal call returns and before the using blocks dispose the form.
                return f.wynik;
            }
        }
    }
}
