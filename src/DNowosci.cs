/*
 * Shows a change log as a scrollable, owner-painted list of version blocks with coloured kind
 * badges. Assigning Text splits it into the file, the lower version and the upper version. Wczytaj
 * then parses the file, filters and sorts the versions, builds the title passed to Wczytano and
 * calls Uloz. Uloz measures every entry at the current width and stores each header's and entry's
 * Y offset and the total content height. OnPaint, OnMouseWheel and the DScroll bar all read these
 * together with the scroll offset przew.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>
    /// Widok „Co nowego" z pliku opisu zmian. Plik: blok ## &lt;numer&gt; | &lt;data&gt;,
    /// wpisy „+ ” nowości / „* ” zmiany / „- ” poprawki, wpis bez prefiksu = nowość,
    /// linia wcięta dokleja się do wpisu poprzedniego. Komentarze #.
    /// Text = "&lt;ścieżka&gt; | &lt;od_wersji&gt; | &lt;do_wersji&gt;" (od_wersji puste = wszystkie
    /// wersje do do_wersji, inaczej wersje z numerem w przedziale od_wersji–do_wersji).
    /// Przewijanie kółkiem myszy i własnym paskiem przewijania.
    /// </summary>
    internal class DNowosci : Control
    {
        public event Action<string> Wczytano; // hook rodzica (tekst tytułu)
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
        }


        private sealed class Wpis { public char Rodzaj; public string Tekst; public int Y, H; }
        private sealed class Wersja { public string Numer, Data; public int[] Liczby; public int Y; public readonly List<Wpis> Wpisy = new List<Wpis>(); }
        private readonly List<Wersja> wersje = new List<Wersja>();
        private string komunikat;
        private int wysTresci, przew;
        private Font fNaglowek, fPlakietka;
        private const int Margines = 12, OdstepWersji = 18, NaglowekH = 26, OdstepWpisu = 6, PlakietkaW = 74, PlakietkaH = 18, PoPlakietce = 10;
        private const string TekstZainstalowana = "zainstalowana";
        private const string TekstBrak = "Brak opisu zmian dla tej wersji.";
        private const string TekstBrakPliku = "Nie znaleziono pliku z opisem zmian.";

        // Text zawsze w postaci "<ścieżka> | <od_wersji> | <do_wersji>".
        // od_wersji puste = wszystkie wersje z pliku do do_wersji; inaczej pokazywane są wersje
        // z przedziału od_wersji–do_wersji (np. "1.4.4 | 1.4.38 | 1.4.51").
        private string zrodlo = "", doWersji = "";
        public override string Text
        {
            get { return zrodlo; }
            set
            {
                zrodlo = value ?? "";
                string[] t = zrodlo.Split('|');
                Wczytaj(t[0].Trim(), t.Length > 1 ? t[1].Trim() : "", t.Length > 2 ? t[2].Trim() : "");
            }
        }

        /// <summary>
        /// Splits on dots and parses each part; a part that is not a number becomes 0, and null or
        /// empty input gives [0]. E.g. "1.4.38" gives [1, 4, 38] and "1.x" gives [1, 0].
        /// </summary>
        internal static int[] Liczby(string v)
        {
            string[] cz = (v ?? "").Split('.');
            int[] l = new int[cz.Length];
            for (int i = 0; i < cz.Length; i++) int.TryParse(cz[i].Trim(), out l[i]);
            return l;
        }
        /// <summary>
        /// Compares part by part, treating missing trailing parts as 0, so [1, 4] equals [1, 4, 0]
        /// and [1, 4, 9] is less than [1, 4, 10]. Returns -1, 0 or 1.
        /// </summary>
        internal static int Porownaj(int[] a, int[] b)
        {
            for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                int x = i < a.Length ? a[i] : 0, y = i < b.Length ? b[i] : 0;
                if (x != y) return x < y ? -1 : 1;
            }
            return 0;
        }

        private void Wczytaj(string plik, string od, string doW)
        {
            wersje.Clear(); komunikat = null; przew = 0;
            doWersji = doW;
            List<Wersja> wszystkie = new List<Wersja>();
            // A read failure, including an empty or invalid path, lands in the catch and sets the
            // missing-file message.
            try
            {
                Wersja w = null; Wpis ost = null;
                foreach (string wiersz in File.ReadAllLines(plik, Encoding.UTF8))
                {
                    string r = wiersz.TrimEnd();
                    if (r.Trim().Length == 0) continue;
                    if (r.StartsWith("##"))
                    {
                        // A header such as "## 1.4.38 | ..." gives Numer "1.4.38" and takes Data
                        // from the text after the first bar. Clearing ost stops an indented line
                        // from attaching to an entry of the previous version.
                        string[] h = r.Substring(2).Split('|');
                        w = new Wersja { Numer = h[0].Trim(), Data = h.Length > 1 ? h[1].Trim() : "" };
                        w.Liczby = Liczby(w.Numer);
                        wszystkie.Add(w); ost = null;
                        continue;
                    }
                    if (r.StartsWith("#")) continue;
                    // Lines before the first header are ignored. A continuation needs an earlier
                    // entry in the same version; an indented line without one falls through and,
                    // lacking a prefix, becomes a new entry.
                    if (w != null && (r[0] == ' ' || r[0] == '\t') && ost != null) { ost.Tekst += " " + r.Trim(); continue; }
                    if (w != null && (r[0] == '+' || r[0] == '*' || r[0] == '-')) { w.Wpisy.Add(ost = new Wpis { Rodzaj = r[0], Tekst = r.Substring(1).Trim() }); continue; }
                    if (w != null) w.Wpisy.Add(ost = new Wpis { Rodzaj = '+', Tekst = r.Trim() }); // wpis bez prefiksu = nowość
                }
            }
            catch { komunikat = TekstBrakPliku; }
            int[] dOd = Liczby(od), dDo = Liczby(doW);
            // Keeps versions with od < version ≤ doW; e.g. "f | 1.4.38 | 1.4.51" keeps 1.4.39
            // through 1.4.51 but not 1.4.38 itself. With od empty only the upper bound applies,
            // and an empty doW compares as 0.
            foreach (Wersja w in wszystkie)
            {
                if (Porownaj(w.Liczby, dDo) > 0) continue; // wersje nowsze niż ta zainstalowana są ukryte
                if (od.Length > 0 && Porownaj(w.Liczby, dOd) <= 0) continue;
                wersje.Add(w);
            }
            wersje.Sort((a, b) => Porownaj(b.Liczby, a.Liczby)); // najnowsza na górze
            string tytul;
            // For a range, the title names the oldest and newest kept versions, which are the last
            // and first after the descending sort; if none match it falls back to doW.
            if (od.Length == 0)
                tytul = "Historia zmian programu NORREMEX (zainstalowana wersja " + doW + ")";
            else if (wersje.Count == 1)
                tytul = "Nowości w wersji " + wersje[0].Numer + ":";
            else if (wersje.Count > 1)
                tytul = "Nowości w wersjach " + wersje[wersje.Count - 1].Numer + " – " + wersje[0].Numer + ":";
            else
                tytul = "Nowości w wersji " + doW + ":";
            if (komunikat == null && wersje.Count == 0) komunikat = TekstBrak;
            Uloz();
            if (Wczytano != null) Wczytano(tytul);
        }

        public DNowosci()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = Theme.Input;
            Controls.Add(pasek);
            pasek.Przewin += delegate(int v) { przew = v; Invalidate(); };
        }
        private int P(int v) { return Theme.Px(this, v); }

        // Własny pasek przewijania; widoczny tylko gdy treść nie mieści się w widoku.
        private readonly DScroll pasek = new DScroll { Visible = false };

        private Font FNaglowek { get { return fNaglowek ?? (fNaglowek = new Font("Segoe UI", 10.5f, FontStyle.Bold)); } }
        private Font FPlakietka { get { return fPlakietka ?? (fPlakietka = new Font("Segoe UI", 7.0f, FontStyle.Bold)); } }
        // tekst wpisów zostawia na plakietki z prawej i na pionowy pasek
        private int SzerTekstu { get { return Math.Max(P(60), Width - P(PoPlakietce) - 2 * P(Margines) - P(PlakietkaW) - P(PoPlakietce)); } }
        /// <summary>
        /// Lays out in content coordinates from the top margin: each version takes its header
        /// height plus a gap, and each entry takes its wrapped text height (at least P(18)) plus a
        /// gap. Entries are measured at SzerTekstu, which reserves room for the badge, margins and
        /// scroll bar and never drops below P(60).
        /// </summary>
        private void Uloz()
        {
            if (Width <= 0) return;
            int m = P(Margines), y = m;
            const TextFormatFlags fl = TextFormatFlags.WordBreak | TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix;
            foreach (Wersja w in wersje)
            {
                w.Y = y; y += P(NaglowekH) + P(OdstepWpisu);
                foreach (Wpis wpis in w.Wpisy)
                {
                    Size s = TextRenderer.MeasureText(wpis.Tekst, Font, new Size(SzerTekstu, int.MaxValue), fl);
                    wpis.Y = y; wpis.H = Math.Max(P(18), s.Height);
                    y += wpis.H + P(OdstepWpisu);
                }
                y += P(OdstepWersji) - P(OdstepWpisu);
            }
            // After the loop, y is the last entry's bottom plus OdstepWersji; this turns it into
            // that bottom plus one entry gap plus the margin.
            wysTresci = y + m - P(OdstepWersji) + P(OdstepWpisu);
            przew = Math.Max(0, Math.Min(przew, Math.Max(0, wysTresci - Height)));
            pasek.Bounds = new Rectangle(Width - P(PoPlakietce), 0, P(PoPlakietce), Height);
            pasek.Visible = wysTresci > Height; // pasek tylko gdy jest gdzie przewijać
            pasek.Ustaw(wysTresci, Height, przew);
            Invalidate();
        }
        protected override void OnResize(EventArgs e) { base.OnResize(e); Uloz(); }
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // A standard wheel notch (Delta 120) moves by P(48), upward for positive Delta; the
            // result is clamped to the range 0 to wysTresci - Height.
            przew = Math.Max(0, Math.Min(Math.Max(0, wysTresci - Height), przew - e.Delta * P(48) / 120));
            pasek.Ustaw(wysTresci, Height, przew);
            Invalidate();
            HandledMouseEventArgs h = e as HandledMouseEventArgs; if (h != null) h.Handled = true;
        }

        // Kolory plakietek zależne od jasności motywu.
        private static Color KolorRodzaju(char r)
        {
            switch (r)
            {
                case '*': return Theme.Link; // zmiana — kolor odnośnika motywu
                case '-': return Theme.JestCiemny ? Color.FromArgb(224, 176, 80) : Color.FromArgb(168, 106, 0); // poprawka — bursztynowy
                default: return Theme.JestCiemny ? Color.FromArgb(76, 195, 138) : Color.FromArgb(26, 127, 75); // nowość — zielony
            }
        }
        private static string NazwaRodzaju(char r)
        {
            switch (r)
            {
                case '-': return "POPRAWKA";
                case '*': return "ZMIANA";
                default: return "NOWOŚĆ";
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Parent != null ? Parent.BackColor : Theme.Back);
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            Theme.Box(g, r, P(4), Theme.Input, Theme.Border);
            g.SetClip(new Rectangle(1, 1, Width - 2, Height - 2));
            int x = P(Margines), x2 = Width - P(PoPlakietce) - P(Margines);
            if (komunikat != null)
            {
                TextRenderer.DrawText(g, komunikat, Font, new Rectangle(x, x, x2 - x, P(40)),
                    Theme.TextDim, TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
            }
            const TextFormatFlags fl = TextFormatFlags.WordBreak | TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix;
            foreach (Wersja w in wersje)
            {
                int v = w.Y - przew;
                // Headers are in ascending Y order, so the loop stops at the first one below the
                // visible area.
                if (v > Height) break;
                // nagłówek wersji
                Rectangle nag = new Rectangle(x, v, x2 - x, P(NaglowekH) - P(4));
                string naglowek = "Wersja " + w.Numer;
                TextRenderer.DrawText(g, naglowek, FNaglowek, nag, Theme.Text,
                    TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                // The installed version is the one equal to doWersji part by part, so "1.4" and
                // "1.4.0" both get the badge.
                if (Porownaj(w.Liczby, Liczby(doWersji)) == 0)
                {
                    // zainstalowana — plakietka przy numerze
                    int nw = TextRenderer.MeasureText(g, naglowek, FNaglowek, Size.Empty, TextFormatFlags.NoPadding).Width;
                    int sz = TextRenderer.MeasureText(g, TekstZainstalowana, FPlakietka, Size.Empty, TextFormatFlags.NoPadding).Width + P(Margines);
                    Rectangle pl = new Rectangle(x + nw + P(PoPlakietce), nag.Y + (nag.Height - P(PlakietkaH)) / 2, sz, P(PlakietkaH));
                    Theme.Box(g, pl, pl.Height / 2, Theme.Mieszaj(Theme.Input, Theme.Accent, 0.25f), Theme.Accent);
                    TextRenderer.DrawText(g, TekstZainstalowana, FPlakietka, pl, Theme.Text,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
                }
                if (w.Data.Length > 0)
                {
                    TextRenderer.DrawText(g, w.Data, Font, nag, Theme.TextDim,
                        TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.Right);
                }
                using (Pen p = new Pen(Theme.Border))
                    g.DrawLine(p, x, v + P(NaglowekH) - P(2), x2, v + P(NaglowekH) - P(2));
                // wpisy
                foreach (Wpis wpis in w.Wpisy)
                {
                    int b = wpis.Y - przew;
                    // Entries entirely above the view are skipped, and the loop stops at the first
                    // one below it.
                    if (b + wpis.H < 0) continue;
                    if (b > Height) break;
                    Color kol = KolorRodzaju(wpis.Rodzaj);
                    // The badge is centred against at most the first P(20) of the entry, so a
                    // multi-line entry keeps its badge at the top.
                    Rectangle pl = new Rectangle(x, b + Math.Max(0, (Math.Min(wpis.H, P(20)) - P(PlakietkaH)) / 2), P(PlakietkaW), P(PlakietkaH));
                    Theme.Box(g, pl, pl.Height / 2, Theme.Mieszaj(Theme.Input, kol, 0.22f), kol);
                    TextRenderer.DrawText(g, NazwaRodzaju(wpis.Rodzaj), FPlakietka, pl, kol,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
                    // The text starts right of the badge and uses the same width Uloz measured
                    // with, so the wrapping matches the stored height.
                    Rectangle ramka = new Rectangle(x + P(PlakietkaW) + P(PoPlakietce), b + P(1), SzerTekstu, wpis.H);
                    TextRenderer.DrawText(g, wpis.Tekst, Font, ramka, Theme.Text, fl);
                }
            }
            g.ResetClip();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the fonts created on first use are disposed here; the scroll bar is in Controls
            // and is disposed by the base class.
            if (disposing) { if (fNaglowek != null) fNaglowek.Dispose(); if (fPlakietka != null) fPlakietka.Dispose(); }
            base.Dispose(disposing);
        }
    }
}
