/*
 * Lays out a form designed at 96 DPI either inside an AutoCAD PaletteSet or inside a modeless
 * window, scaling positions to the current DPI and stretching them to the container width. Derived
 * forms add controls in design coordinates through Add and its helpers. Each control is recorded
 * as an Item with its design rectangle, owning card and tab. Relayout then recomputes vertical
 * positions (collapsed cards and hidden bands pull later content up), horizontal stretch, the
 * scrollbar, and the pinned header and footer. Per-user state lives under a per-Name registry key
 * in HKCU, and events reach the host through Nui.Fire. For palettes, a thread mouse hook and a
 * subclassed palette window keep the palette from shrinking below the content width; the hook also
 * routes wheel scrolling.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.AutoCAD.Windows;

namespace NORREMEX.UI
{
    /// <summary>
    /// Okno dla wystaw FORM Nui: paleta AutoCAD-a albo niezależne okno modelessowe (tryb „okno”).
    /// Wspólne: skala DPI, auto-layout, zakładki, przewijanie.
    /// </summary>
    internal abstract class NuiForm
    {
        /// <summary>
        /// Spare pixels added to the minimum palette width when the frame width is not yet
        /// measured; MinPaletaZapasTresci is the smaller spare used once it is. MarginesOkna is the
        /// inner gap at both sides of each layout, and GoraMniej is the design Y that maps to the
        /// top of the content when there is no header.
        /// </summary>
        private const int MinPaletaZapas = 16;
        private const int MinPaletaWys = 240;
        private const int MinPaletaZapasTresci = 4;
        private const int MarginesOkna = 4;
        private const int GoraMniej = 6;

        /// <summary>
        /// Design pixels scrolled per wheel notch (delta 120); at 144 DPI one notch moves S(48) =
        /// 72 px. Also the minimum part of a window that must stay on its working area for a saved
        /// or current position to be kept.
        /// </summary>
        private const int KolkoKrok = 48;

        internal const string FontName = "Segoe UI";
        internal const float FontSize = 9f;

        /// <summary>Nazwa wystawy – klucz ustawień per user w rejestrze.</summary>
        public string Name { get; }
        /// <summary>
        /// The single control handed to the palette (ps.Add) or docked into the modeless window
        /// (RootDoOkna); all other controls live below it.
        /// </summary>
        protected readonly UserControl Root;

        /// <summary>
        /// body fills Root and hosts tresc (the scrolled content panel), pasek (the custom
        /// scrollbar) and the optional header and footer panels; przew is the current scroll offset
        /// in pixels.
        /// </summary>
        private readonly DBody body;
        private readonly Panel tresc;
        private readonly DScroll pasek;
        private int przew;

        /// <summary>
        /// Name-to-control lookup for Find, case-insensitive; adding a second control with the same
        /// name replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<string, Control> map = new Dictionary<string, Control>(StringComparer.OrdinalIgnoreCase);
        internal readonly ToolTip Tips = new ToolTip();
        private readonly List<Item> items = new List<Item>();
        /// <summary>
        /// Design-space tops of top-level items after collapsed cards and hidden bands are
        /// accounted for, rebuilt by PoliczPionowo at the start of each layout pass.
        /// </summary>
        private readonly Dictionary<Item, int> noweGory = new Dictionary<Item, int>();
        private readonly List<Pas> pasy = new List<Pas>();
        private readonly List<Rzad> rzedy = new List<Rzad>();
        /// <summary>
        /// Controls hidden explicitly through Widocznosc; tab switching and PokazPas consult this
        /// set so they do not show such a control again.
        /// </summary>
        private readonly HashSet<Control> ukryte = new HashSet<Control>();
        /// <summary>
        /// Width of the palette frame, measured by Zmierz as palette window width minus body client
        /// width; -1 until a plausible reading has been taken.
        /// </summary>
        private int ramka = -1;
        /// <summary>
        /// Tab index stamped onto items as they are added; -1 means the item belongs to every tab.
        /// </summary>
        private int biezacaZakladka = -1;

        private readonly string title;
        private readonly Guid guid;
        private readonly Size size;
        private readonly float scale;
        private readonly int designW, designH, margin;
        private PaletteSet ps;
        private Timer timer, koniecZmiany;
        private MinSzerokosc straz;
        private KursorStraz kursor;
        /// <summary>
        /// Re-entrancy flag for Relayout, set while Uloz runs.
        /// </summary>
        private bool wUkladzie;

        // stopka/nagłówek (przyklejone do dołu/góry okna, nie przewijają się)
        private Panel stopka, naglowek;
        /// <summary>
        /// Design Y where the footer begins (topmost footer item minus GoraMniej) and design Y
        /// where the header ends (lowest header item plus NaglowekDol).
        /// </summary>
        private int stopkaY0, naglowekY1;
        private const int StopkaGora = 6;
        private const int StopkaOdstep = 8;
        private const int NaglowekDol = 4;
        /// <summary>
        /// Delay in ms after the last body resize before the full repaint layout runs.
        /// </summary>
        private const int KoniecMs = 120;

        // WinAPI do pasków przewijania i odświeżania
        private const int WM_SETREDRAW = 0x000B;
        /// <summary>
        /// RedrawWindow flags; the FRAME flag is added only on full redraws after a layout and when
        /// showing the modeless window.
        /// </summary>
        private const uint RDW_INVALIDATE = 0x0001, RDW_ERASE = 0x0004,
                           RDW_ALLCHILDREN = 0x0080, RDW_UPDATENOW = 0x0100, RDW_FRAME = 0x0400;
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ShowScrollBar(IntPtr h, int bar, bool show);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr h, int msg, IntPtr w, IntPtr l);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vk);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool RedrawWindow(IntPtr h, IntPtr rect, IntPtr rgn, uint flags);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr h, out RECT r);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(POINT p);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool IsChild(IntPtr parent, IntPtr child);

        private struct POINT { public int X, Y; }
        private struct RECT { public int Left, Top, Right, Bottom; }

        // ---- dok (AutoCAD) ----
        private const int DokZapas = 2;
        /// <summary>
        /// Cursor probe interval for PoszerzDok; each probe position is checked one tick after the
        /// cursor was moved there.
        /// </summary>
        private const int DokKursorMs = 40;
        private const int DokSprawdzMs = 300;
        private const bool DokPoszerzaj = false;

        private Timer dokTimer;
        /// <summary>
        /// bylaWDoku remembers the docked state from the previous TickDok pass, and dokPoPokazaniu
        /// forces the next pass to treat the palette as newly shown; poszerzanie blocks a second
        /// PoszerzDok while one is in progress.
        /// </summary>
        private bool bylaWDoku, dokPoPokazaniu, poszerzanie;

        // ---- tryb okna (Nui.Tryb = „okno”): ten sam układ w oknie modelessowym ----
        private readonly bool jakoOkno, zmiennyRozmiar;
        private OknoNui okno;
        protected Button Zatwierdz, Anuluj;
        /// <summary>
        /// Index of the tab currently shown; items whose Tab differs are hidden by
        /// WidocznoscZakladek.
        /// </summary>
        private int aktywnaZakladka;
        private DTabStrip pasekZakladek;

        /// <summary>
        /// Palette-mode constructor, also chained to by the window-mode one. It loads the theme,
        /// reads the screen DPI once and builds Root → body → {tresc, pasek}, wiring scroll, wheel
        /// and resize to layout.
        /// </summary>
        protected NuiForm(string name, string title, Guid guid, int width, int height, int margin = 12)
        {
            Name = name;
            this.title = title;
            this.guid = guid;
            Theme.Load();
            // scale is DpiX / 96, so 120 DPI gives 1.25 and 144 DPI gives 1.5; every S() call
            // multiplies by it.
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) scale = g.DpiX / 96f;
            size = new Size(S(width), S(height));
            designW = width;
            designH = height;
            this.margin = margin;
            // AutoScaleMode is None because all scaling is done by hand through S and the stretch
            // factors in Uloz; automatic scaling on top would scale twice.
            Root = new UserControl
            {
                BackColor = Theme.Back,
                ForeColor = Theme.Text,
                Font = new Font(FontName, FontSize),
                AutoScaleMode = AutoScaleMode.None
            };
            body = new DBody { Dock = DockStyle.Fill, BackColor = Theme.Back, ForeColor = Theme.Text };
            tresc = new Panel { BackColor = Theme.Back, ForeColor = Theme.Text, Location = Point.Empty, Size = size };
            pasek = new DScroll { Visible = false };
            body.Controls.Add(tresc);
            body.Controls.Add(pasek);
            pasek.BringToFront();
            // The scrollbar reports an absolute offset; exceptions are reported through Nui.Msg
            // instead of escaping into the WinForms event loop.
            pasek.Przewin += v => Bezpiecznie(() => PrzewinNa(v));
            // d is the raw wheel delta, so +120 scrolls up by S(KolkoKrok) and -240 scrolls down
            // by twice that.
            body.Kolko += d => Bezpiecznie(() => PrzewinNa(przew - d * S(KolkoKrok) / 120));
            // During a resize a fast layout runs without the frame repaint (koniec = false), and
            // KoniecZmiany schedules one full repaint after the resize ends.
            body.Resize += (s, e) =>
            {
                Bezpiecznie(() => Relayout(false));
                KoniecZmiany();
            };
            Root.Controls.Add(body);
        }

        /// <summary>Skaluje piksel z projektu (96 DPI) do bieżącego DPI palety – treść i okna.</summary>
        protected int S(int v) => (int)Math.Round(v * scale);

        /// <summary>Szerokość treści palety (projekt, 96 DPI) – żądana, niezależnie od zoomu.</summary>
        private int SzerTresci => S(designW - 2 * margin + 8);

        /// <summary>
        /// Returns null for names that were never added with a non-empty name.
        /// </summary>
        internal Control Find(string name) => map.TryGetValue(name, out Control c) ? c : null;

        /// <summary>
        /// Registers a control at a design rectangle (96 DPI, form coordinates, including the
        /// margin). The control becomes a child of the card containing its top-left point,
        /// otherwise of the content panel. It is placed once at scale 1 so it has sane bounds
        /// before the first Relayout.
        /// </summary>
        protected T Add<T>(T c, string name, int x, int y, int w, int h, string text = null) where T : Control
        {
            c.Name = name;
            if (text != null) c.Text = text;
            var it = new Item { C = c, R = new Rectangle(x, y, w, h) };
            if (!(c is DCard))
            {
                // FindLast picks the most recently added matching card, so a card nested inside
                // another wins over its parent. Cards themselves are never parented to a card, and
                // only cards on the current tab or on all tabs qualify.
                it.Card = items.FindLast(k => k.C is DCard && k.R.Contains(x, y) && (k.Tab < 0 || k.Tab == biezacaZakladka));
            }
            // Items inside a card keep Tab = -1 and follow the card's visibility, so only
            // top-level items carry a tab index.
            if (it.Card == null) it.Tab = biezacaZakladka; // w karcie dziedziczy zakładkę przez kartę
            items.Add(it);
            (it.Card?.C ?? tresc).Controls.Add(c);
            // Brings the control above earlier siblings such as the card background drawn beneath
            // it.
            c.BringToFront(); // u góry karty i nad paskiem przewijania
            Place(it, 1f, 0);
            if (!string.IsNullOrEmpty(name)) map[name] = c;
            return c;
        }

        /// <summary>
        /// Label with fixed size and left-middle text; dim picks Theme.TextDim instead of
        /// Theme.Text, bold swaps in a bold font of the same face and size.
        /// </summary>
        protected DLabel Lbl(string name, int x, int y, int w, int h, string text, bool dim = true, bool bold = false)
        {
            DLabel l = Add(new DLabel { AutoSize = false, TextAlign = ContentAlignment.MiddleLeft }, name, x, y, w, h, text);
            l.ForeColor = dim ? Theme.TextDim : Theme.Text;
            if (bold) l.Font = new Font(FontName, FontSize, FontStyle.Bold);
            return l;
        }

        /// <summary>
        /// A collapsible card restores its collapsed flag from the registry value named after the
        /// card (1 = collapsed). Each toggle writes the flag back and re-lays out, because a
        /// collapsed card counts as 24 design px in NowaWys and Place.
        /// </summary>
        protected DCard Frame(string name, int x, int y, int w, int h, string text, bool zwijana = false)
        {
            DCard k = Add(new DCard { Collapsible = zwijana }, name, x, y, w, h, text);
            if (zwijana)
            {
                k.Collapsed = Ustawienie(name) == 1;
                k.CollapsedChanged += (s, e) => { Zapisz(name, k.Collapsed ? 1 : 0); Bezpiecznie(() => Relayout(true)); };
            }
            return k;
        }

        private string RegKlucz => "Software\\NORREMEX\\UI\\" + Name;

        /// <summary>Ustawienie per user w rejestrze (zwinięcie kart, zakładka itp.).</summary>
        private int Ustawienie(string nazwa)
        {
            // Missing key, missing value, a non-DWORD value and any registry exception all yield
            // 0, so the defaults are an expanded card and the first tab.
            try
            {
                using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegKlucz))
                    return k?.GetValue(nazwa) is int v ? v : 0;
            }
            catch { return 0; }
        }

        private void Zapisz(string nazwa, int v)
        {
            // CreateSubKey opens or creates the key; write failures are swallowed so a layout
            // change never fails on the registry.
            try
            {
                using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegKlucz))
                    k.SetValue(nazwa, v, Microsoft.Win32.RegistryValueKind.DWord);
            }
            catch { }
        }

        /// <summary>Wysokość elementu we współrzędnych bieżących karty (zwinięte pasy poza).</summary>
        private int NowaWys(Item it)
        {
            // A collapsed card counts as 24 design px; an open card loses the total height of its
            // hidden bands, e.g. a 200 px card with a hidden 40 px band counts as 160.
            if (it.C is DCard k)
                return k.Collapsed ? 24 : it.R.Height - PasyWKarcie(k);
            return it.R.Height;
        }

        /// <summary>Pionowy ciąg palet na bieżąco – zachowuje odstępy, zwinięte pasy liczą jako pusta szczelina.</summary>
        private void PoliczPionowo()
        {
            // Walks top-level items on the shown tab (not header or footer) in design Y order.
            // Each item's new top is the largest new bottom among already processed items above it
            // that overlap it horizontally, plus its original gap to the lowest of their original
            // bottoms. Example: A at y 10, h 100, collapsed to 24, and B at y 120 → styk 110, gora
            // 34, B moves to 44. An item with nothing above keeps its design Y.
            noweGory.Clear();
            var bok = items.Where(i => i.Card == null && NaZakladce(i) && !i.Stopka && !i.Naglowek).OrderBy(i => i.R.Y).ToList();
            foreach (var nb in bok)
            {
                int styk = int.MinValue, gora = int.MinValue;
                foreach (var pop in bok)
                    if (!ReferenceEquals(pop, nb)
                        && pop.R.Bottom <= nb.R.Y && pop.R.Right > nb.R.Left && nb.R.Right > pop.R.Left
                        && noweGory.TryGetValue(pop, out int pg))
                    {
                        styk = Math.Max(styk, pop.R.Bottom);
                        gora = Math.Max(gora, pg + NowaWys(pop));
                    }
                // For an all-tabs item, the gap is measured from the lowest item of any tab above
                // it, while the new top still comes from shown items only. Example: shown page
                // bottom 150, other page bottom 200, common item at 210 → it moves to 150 + 10 =
                // 160.
                if (nb.Tab < 0 && styk != int.MinValue)
                    foreach (var o in items)
                        if (o.Card == null && o.Tab >= 0
                            && o.R.Bottom <= nb.R.Y && o.R.Right > nb.R.Left && nb.R.Right > o.R.Left)
                            styk = Math.Max(styk, o.R.Bottom);
                noweGory[nb] = styk == int.MinValue ? nb.R.Y : gora + (nb.R.Y - styk);
            }
        }

        private int GoraProjekt(Item it)
        {
            // Top-level items take the value computed by PoliczPionowo; items not in that pass
            // (header, footer, other tab) keep their design Y.
            if (it.Card == null)
                return noweGory.TryGetValue(it, out int g) ? g : it.R.Y;
            // Inside a card the top is the card's new top plus the item's design offset in the
            // card, minus the hidden bands of that card ending at or above the item. Nested cards
            // resolve recursively up to a top-level card.
            int cofnij = 0;
            foreach (var pas in pasy)
                if (pas.Ukryty && ReferenceEquals(pas.Karta, it.Card.C) && pas.Y1 <= it.R.Y)
                    cofnij += pas.Y1 - pas.Y0;
            return GoraProjekt(it.Card) + (it.R.Y - it.Card.R.Y) - cofnij;
        }

        /// <summary>Wysokość treści – dolny brzeg elementów we współrzędnych wystawy.</summary>
        private int WysokoscTresci()
        {
            // dolProjekt is the lowest design bottom of the shown top-level items and dol the
            // lowest bottom after collapsing; the result is a design Y.
            int dolProjekt = 0, dol = 0;
            foreach (var i in items)
                if (i.Card == null && NaZakladce(i) && !i.Stopka && !i.Naglowek)
                {
                    dolProjekt = Math.Max(dolProjekt, i.R.Bottom);
                    dol = Math.Max(dol, GoraProjekt(i) + NowaWys(i));
                }
            // With a footer the content ends StopkaOdstep below the last item. Without one,
            // designH shrinks by what collapsing removed; e.g. designH 500, design bottom 480, new
            // bottom 400 → 420.
            return stopka != null ? dol + StopkaOdstep : designH - (dolProjekt - dol);
        }

        /// <summary>
        /// Footer height spans from stopkaY0 to the design height; the visible content height is
        /// what remains of body after footer and header, never below 0.
        /// </summary>
        private int StopkaH => stopka == null ? 0 : S(designH - stopkaY0);
        private int WidokH => Math.Max(0, body.ClientSize.Height - StopkaH - NaglowekH);

        /// <summary>
        /// Moves already added top-level controls into a panel pinned to the bottom of body that
        /// does not scroll. Controls not registered through Add, or sitting inside a card, are
        /// skipped. stopkaY0 starts at int.MaxValue on first use so the first Math.Min takes the
        /// topmost footer item. pasek is raised again so the scrollbar stays above the new panel.
        /// </summary>
        protected void Stopka(params Control[] cs)
        {
            if (stopka == null)
            {
                stopka = new Panel { BackColor = Theme.Back, ForeColor = Theme.Text };
                stopka.Paint += (s, e) => { using (var p = new Pen(Theme.Header)) e.Graphics.DrawLine(p, 0, 0, stopka.Width, 0); };
                body.Controls.Add(stopka);
                stopka.BringToFront();
                pasek.BringToFront();
                stopkaY0 = int.MaxValue;
            }
            foreach (Control c in cs)
            {
                Item it = Of(c);
                if (it == null || it.Card != null) continue;
                it.Stopka = true;
                tresc.Controls.Remove(c);
                stopka.Controls.Add(c);
                stopkaY0 = Math.Min(stopkaY0, it.R.Y - GoraMniej);
            }
            Relayout(true);
        }

        /// <summary>
        /// Builds a clickable update bar over the version control's rectangle, widened right to the
        /// furthest of the given labels. All passed controls must have been added through Add. The
        /// bar's visibility follows wersja.Enabled: enabling wersja shows the bar and hides wersja
        /// and the labels. The bar's click fires OnClicked under the version control's name.
        /// </summary>
        protected Control PasekAktualizacji(Control wersja, params Control[] napisy)
        {
            Rectangle r = Of(wersja).R;
            int prawo = r.Right;
            foreach (Control n in napisy) prawo = Math.Max(prawo, Of(n).R.Right);
            DPasekAktualizacji pasek = Add(new DPasekAktualizacji(), "PasekAktualizacji", r.X, r.Y, prawo - r.X, r.Height);
            pasek.Font = new Font(FontName, FontSize - 1f, FontStyle.Bold);
            Tips.SetToolTip(pasek, "Zobacz, co nowego, i zainstaluj aktualizację");
            pasek.Click += (s, e) => Nui.Fire(Name, wersja.Name, "OnClicked", true);
            wersja.Enabled = false;
            Widocznosc(pasek, false);
            wersja.EnabledChanged += (s, e) =>
            {
                bool na = wersja.Enabled;
                Widocznosc(pasek, na);
                Widocznosc(wersja, !na);
                foreach (Control n in napisy) Widocznosc(n, !na);
            };
            return pasek;
        }

        /// <summary>
        /// Header height runs from GoraMniej to naglowekY1; GoraTresci is the design Y mapped to
        /// pixel 0 of the scrolled content, which moves down to the header's bottom once a header
        /// exists.
        /// </summary>
        private int NaglowekH => naglowek == null ? 0 : S(naglowekY1 - GoraMniej);
        private int GoraTresci => naglowek == null ? GoraMniej : naglowekY1;

        /// <summary>
        /// Same pattern as Stopka but pinned to the top of body; naglowekY1 grows to the lowest
        /// header item's bottom plus NaglowekDol.
        /// </summary>
        protected void Naglowek(params Control[] cs)
        {
            if (naglowek == null)
            {
                naglowek = new Panel { BackColor = Theme.Back, ForeColor = Theme.Text };
                naglowek.Paint += (s, e) => { using (var p = new Pen(Theme.Header)) e.Graphics.DrawLine(p, 0, naglowek.Height - 1, naglowek.Width, naglowek.Height - 1); };
                body.Controls.Add(naglowek);
                naglowek.BringToFront();
                pasek.BringToFront();
            }
            foreach (Control c in cs)
            {
                Item it = Of(c);
                if (it == null || it.Card != null) continue;
                it.Naglowek = true;
                tresc.Controls.Remove(c);
                naglowek.Controls.Add(c);
                naglowekY1 = Math.Max(naglowekY1, it.R.Bottom + NaglowekDol);
            }
            Relayout(true);
        }

        // ---- zwijane pasy: pas karty, który znikając podciąga puste miejsce ----
        protected Pas UkrywanyPas(int y0, int y1, DCard karta = null)
        {
            // Without an explicit card, the most recently added card whose design rectangle spans
            // the whole band y0..y1 is used; bands are in the same design coordinates as Add.
            DCard k = karta ?? items.FindLast(i => i.C is DCard && i.R.Y <= y0 && i.R.Bottom >= y1)?.C as DCard;
            if (k == null) throw new ArgumentException($"pas {y0}-{y1} nie leży w żadnej karcie");
            var pas = new Pas { Y0 = y0, Y1 = y1, Karta = k };
            pasy.Add(pas);
            return pas;
        }

        /// <summary>
        /// Shows or hides the items of the band's card whose design top lies in [Y0, Y1). Controls
        /// hidden through Widocznosc stay hidden. A relayout follows because hidden bands shrink
        /// the card and shift later items up.
        /// </summary>
        protected void PokazPas(Pas p, bool widoczny)
        {
            p.Ukryty = !widoczny;
            foreach (Item it in items)
                if (ReferenceEquals(it.Card?.C, p.Karta) && it.R.Y >= p.Y0 && it.R.Y < p.Y1)
                    it.C.Visible = widoczny && !ukryte.Contains(it.C);
            Bezpiecznie(() => Relayout(true));
        }

        private int PasyWKarcie(DCard k)
        {
            // Sums the heights of the hidden bands registered for card k; 0 when none are hidden.
            int razem = 0;
            foreach (Pas pas in pasy)
                if (pas.Ukryty && ReferenceEquals(pas.Karta, k)) razem += pas.Y1 - pas.Y0;
            return razem;
        }

        /// <summary>
        /// Linear search by reference; returns null for controls not added through Add.
        /// </summary>
        private Item Of(Control c) => items.Find(i => ReferenceEquals(i.C, c));

        /// <summary>
        /// For each control, first restores its saved value from the Stan subkey under its Name,
        /// then subscribes to its change event to save new values. Restoring before subscribing
        /// keeps the restore from writing the value straight back. Combo indexes outside the item
        /// range are ignored, and parse errors are swallowed.
        /// </summary>
        protected void Zapamietuj(params Control[] cs)
        {
            foreach (Control c in cs)
            {
                if (CzytajStan(c.Name) is string w)
                    try
                    {
                        switch (c)
                        {
                            case ColorCombo y: y.Aci = int.Parse(w); break;
                            case ComboBox y:
                                if (int.TryParse(w, out int l) && l >= 0 && l < y.Items.Count) y.SelectedIndex = l;
                                break;
                            case CheckBox y: y.Checked = w == "1"; break;
                            case RadioButton y: y.Checked = w == "1"; break;
                            default: c.Text = w; break;
                        }
                    }
                    catch { }
                switch (c)
                {
                    case ColorCombo a: a.AciZmieniony += (s, e) => ZapiszStan(c.Name, a.Aci.ToString()); break;
                    case ComboBox y: y.SelectedIndexChanged += (s, e) => ZapiszStan(c.Name, y.SelectedIndex.ToString()); break;
                    case CheckBox y: y.CheckedChanged += (s, e) => ZapiszStan(c.Name, y.Checked ? "1" : "0"); break;
                    case RadioButton y: y.CheckedChanged += (s, e) => ZapiszStan(c.Name, y.Checked ? "1" : "0"); break;
                    default: c.TextChanged += (s, e) => ZapiszStan(c.Name, c.Text); break;
                }
            }
        }

        /// <summary>
        /// Returns null when the key or value is missing, is not a string, or the registry throws.
        /// </summary>
        protected string CzytajStan(string nazwa)
        {
            try
            {
                using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegKlucz + @"\Stan"))
                    return k?.GetValue(nazwa) as string;
            }
            catch { return null; }
        }

        /// <summary>
        /// A null value is stored as an empty string.
        /// </summary>
        protected void ZapiszStan(string nazwa, string v)
        {
            try
            {
                using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegKlucz + @"\Stan"))
                    k.SetValue(nazwa, v ?? "", Microsoft.Win32.RegistryValueKind.String);
            }
            catch { }
        }

        /// <summary>
        /// Declares a row: the field's right edge ends where the listed buttons, packed from the
        /// right, leave room (see UlozRzad).
        /// </summary>
        protected void Wiersz(Control pole, params Control[] przyciskiOdPrawej)
            => rzedy.Add(new Rzad { Pole = pole, Przyciski = przyciskiOdPrawej });

        /// <summary>
        /// Records the explicit choice in ukryte, then sets Visible only if the item is also on the
        /// shown tab. Items inside cards or not registered skip the tab check. A relayout runs only
        /// for controls that belong to a row, since row field widths depend on which buttons are
        /// visible.
        /// </summary>
        internal void Widocznosc(Control c, bool on)
        {
            if (c == null) return;
            if (on) ukryte.Remove(c); else ukryte.Add(c);
            Item it = Of(c);
            c.Visible = on && (it == null || it.Card != null || NaZakladce(it));
            PoZmianieWidocznosci(c, on);
            if (rzedy.Exists(r => ReferenceEquals(r.Pole, c) || Array.IndexOf(r.Przyciski, c) >= 0))
                Bezpiecznie(() => Relayout(true));
        }

        protected virtual void PoZmianieWidocznosci(Control c, bool widoczna) { }
        internal virtual void PoZmianieObrazka(Control c, int numer) { }

        /// <summary>
        /// Fixed items keep their design width and follow the stretched right edge; PrzyLewej items
        /// keep design offset and width, ignoring the stretch factor (see Place).
        /// </summary>
        protected void Fixed(params Control[] cs) { foreach (Control c in cs) Of(c).Fixed = true; }

        protected void PrzyLewej(params Control[] cs) { foreach (Control c in cs) Of(c).Lewa = true; }

        protected void Stretch() => Stretch(new Control[0]);

        /// <summary>
        /// Marks items that take the spare vertical space (Grow) and items pushed down by it
        /// (Below). A card listed as below also marks all its direct children, since their
        /// positions are card-relative and follow the card.
        /// </summary>
        protected void Stretch(Control[] rosnace, params Control[] ponizej)
        {
            foreach (Control c in rosnace) Of(c).Grow = true;
            foreach (Control c in ponizej)
            {
                Of(c).Below = true;
                if (c is DCard)
                    foreach (var it in items)
                        if (ReferenceEquals(it.Card?.C, c)) it.Below = true;
            }
            Relayout(true);
        }

        /// <summary>
        /// Wires clicks for the DButtons registered so far plus the given labels; buttons added
        /// after this call are not wired.
        /// </summary>
        protected void ZglaszajKlikniecia(params Control[] etykiety)
        {
            foreach (Item it in items)
                if (it.C is DButton) ZglaszajKlik(it.C);
            foreach (Control c in etykiety) ZglaszajKlik(c);
        }

        private void ZglaszajKlik(Control c)
        {
            // Clicks on disabled controls are dropped; otherwise TrwajacaFunkcja.Start runs with
            // the control before OnClicked is fired with the control's name.
            c.Click += (s, e) =>
            {
                if (!c.Enabled) return;
                TrwajacaFunkcja.Start(c);
                Nui.Fire(Name, c.Name, "OnClicked", true);
            };
        }

        /// <summary>
        /// Primary buttons also get a bold font; tip, when given, becomes the tooltip.
        /// </summary>
        protected DButton Btn(string name, int x, int y, int w, int h, string text, string tip = null, bool primary = false)
        {
            DButton b = Add(new DButton { Primary = primary }, name, x, y, w, h, text);
            if (primary) b.Font = new Font(FontName, FontSize, FontStyle.Bold);
            if (tip != null) Tips.SetToolTip(b, tip);
            return b;
        }

        protected virtual void PrzyPokazaniu() { }

        /// <summary>Pokazuje okno palety (paleta) lub okno modelessowe (tryb okna).</summary>
        public void Show()
        {
            // Palette path: create the palette on first use, pull a floating palette onto
            // AutoCAD's monitor, show it, then queue a second monitor check, width guard attach
            // and dock check to run after pending messages.
            Bezpiecznie(PrzyPokazaniu);
            if (jakoOkno) { PokazOkno(); return; }
            EnsurePalette();
            NaMonitorzeAutocada();
            ps.Visible = true;
            if (Root.IsHandleCreated)
                Root.BeginInvoke(new Action(() => { NaMonitorzeAutocada(); PodlaczStraz(); SprawdzDok(true); }));
        }

        public void Close()
        {
            // In window mode Close only saves the position and hides, without firing OnClose;
            // ZamknijOkno is the path that fires it.
            if (jakoOkno) { if (okno != null && okno.Visible) { ZapiszPolozenieOkna(); okno.Hide(); } return; }
            if (ps != null) ps.Visible = false;
        }

        public bool IsActive => jakoOkno ? okno != null && okno.Visible : ps != null && ps.Visible;

        /// <summary>
        /// Window mode: Root fills the given form.
        /// </summary>
        internal void RootDoOkna(Form o)
        {
            Root.Dock = DockStyle.Fill;
            o.Controls.Add(Root);
        }

        /// <summary>
        /// One-shot timer: each Tick stops it before firing OnTimer, a new call restarts the
        /// countdown, and values below 1 ms become 1.
        /// </summary>
        public void StartTimer(int ms)
        {
            if (timer == null)
            {
                timer = new Timer();
                timer.Tick += (s, e) => { timer.Stop(); Nui.Fire(Name, null, "OnTimer", false); };
            }
            timer.Stop();
            timer.Interval = Math.Max(1, ms);
            timer.Start();
        }

        public void StopTimer() => timer?.Stop();

        private void SprawdzDok(bool poPokazaniu)
        {
        }

        /// <summary>Poszerza zadokowaną paletę, gdy za wąska na sloty Nui (layout/zoom gubią kliknięcia).</summary>
        private void PoszerzDok()
        {
            // Nothing to do while already widening, for a floating, hidden, anchored or rolled-up
            // palette, or before the palette has a handle.
            if (poszerzanie || ps == null || !ps.Visible || ps.Dock == DockSides.None
                || ps.Handle == IntPtr.Zero || ps.Anchored || ps.AutoRollUp || ps.RolledUp) return;
            // Uses the measured minimum; before the frame has been measured it falls back to the
            // estimate used in EnsurePalette.
            int min = MinPaleta;
            if (min <= 0) min = SzerTresci + S(10) + S(MinPaletaZapas);
            if (!Dok.GetWindowRect(ps.Handle, out Dok.RECT pr)) return;
            int width = pr.Right - pr.Left;
            if (width >= min) return;
            bool lewo = (ps.Dock & DockSides.Left) != 0;
            int krawedz = lewo ? pr.Right : pr.Left;
            int kierunek = lewo ? -1 : 1;
            // Positive multiples of kierunek fall inside the palette whichever side it is docked
            // on, negative ones just outside its inner edge, and all probes use the vertical
            // middle of the palette.
            int yPal = (pr.Top + pr.Bottom) / 2;
            // These are probe columns close to the dock edge, tried in this order on both sides.
            // Here kierunek points into the palette for a right dock and outward for a left dock.
            int[] xs = { krawedz + 2 * kierunek, krawedz + 4 * kierunek, krawedz + kierunek,
                          krawedz - kierunek, krawedz - 3 * kierunek, krawedz + 6 * kierunek, krawedz - 5 * kierunek };
            // Drag distance is the shortfall plus DokZapas, positive (rightward) for a left dock
            // and negative for a right dock; e.g. min 320, width 300 at 96 DPI → 22 px.
            int deltaPal = (min - width + S(DokZapas)) * (lewo ? 1 : -1);
            if (!Dok.GetCursorPos(out Dok.POINT start)) return;
            poszerzanie = true;
            int i = 0;
            var t = new Timer { Interval = DokKursorMs };
            // Stops and disposes the probe timer, puts the cursor back where the user had it, and
            // allows the next widening attempt.
            Action koniec = () => { t.Stop(); t.Dispose(); Dok.SetCursorPos(start.X, start.Y); poszerzanie = false; };
            // Each tick tests the column the cursor was moved to on the previous tick, giving the
            // window under it time to set its cursor shape. On a hit it drags once and re-checks
            // the width 150 ms later. After the last column it gives up with a message; an
            // exception ends the attempt the same way.
            t.Tick += (s, e) =>
            {
                try
                {
                    if (ps == null || ps.Dock == DockSides.None) { koniec(); return; }
                    if (Dok.UchwytSzerokosci(new Point(xs[i], yPal), body))
                    {
                        t.Stop(); t.Dispose();
                        Dok.Przeciagnij(xs[i], yPal, deltaPal);
                        var po = new Timer { Interval = 150 };
                        po.Tick += (s2, e2) =>
                        {
                            po.Stop(); po.Dispose();
                            Dok.SetCursorPos(start.X, start.Y);
                            poszerzanie = false;
                            if (ps != null && Dok.GetWindowRect(ps.Handle, out Dok.RECT pr2) && pr2.Right - pr2.Left < min)
                                Nui.Msg("nie udało się poszerzyć zadokowanej palety „" + title + "” – poszerz ją raz krawędzią doku.");
                        };
                        po.Start();
                        return;
                    }
                    if (++i >= xs.Length)
                    {
                        koniec();
                        Nui.Msg("nie znaleziono krawędzi doku palety „" + title + "” – poszerz ją raz ręcznie.");
                        return;
                    }
                    Dok.SetCursorPos(xs[i], yPal);
                }
                catch { koniec(); }
            };
            Dok.SetCursorPos(xs[0], yPal);
            t.Start();
        }

        /// <summary>
        /// Recolours the whole control tree (and the modeless window and its title bar) from the
        /// old palette of colours to the new one.
        /// </summary>
        internal void ZmienMotyw(Color[] stare, Color[] nowe)
        {
            Bezpiecznie(() =>
            {
                Przemaluj(Root, stare, nowe);
                if (okno != null) { Przemaluj(okno, stare, nowe); okno.PasekTytulu(); }
                Root.Invalidate(true);
                okno?.Invalidate(true);
            });
        }

        /// <summary>
        /// Recurses through every child; list views also refresh their bars through MotywPaskow.
        /// </summary>
        private static void Przemaluj(Control c, Color[] stare, Color[] nowe)
        {
            c.BackColor = Mapuj(c.BackColor, c, stare, nowe);
            c.ForeColor = Mapuj(c.ForeColor, c, stare, nowe);
            if (c is DListView lv) lv.MotywPaskow();
            foreach (Control d in c.Controls) Przemaluj(d, stare, nowe);
        }

        /// <summary>
        /// Maps a colour to the new palette entry at the same index as the old entry it equals;
        /// colours not in the old palette stay unchanged. When several old entries share the value,
        /// the first wins, except index 5 is preferred for text boxes, list views and combos and
        /// used for other controls only if nothing else matches. Example: stare[2] == stare[5] → a
        /// TextBox gets nowe[5], a label nowe[2].
        /// </summary>
        private static Color Mapuj(Color k, Control c, Color[] stare, Color[] nowe)
        {
            int argb = k.ToArgb(), i = -1;
            bool tekst = c is TextBoxBase || c is ListView || c is ComboBox;
            for (int n = 0; n < stare.Length; n++)
                if (stare[n].ToArgb() == argb)
                {
                    if (i < 0) i = n;
                    if (n == 5 && tekst) { i = n; break; }
                    if (i == 5 && !tekst) i = n;
                }
            return i < 0 ? k : nowe[i];
        }

        internal bool JakoOkno => jakoOkno;

        /// <summary>
        /// Window-mode constructor: no palette, hence Guid.Empty; zmiennyRozmiar lets the window be
        /// resized and makes its saved size be restored.
        /// </summary>
        protected NuiForm(string name, string title, int width, int height, bool zmiennyRozmiar = false, int margin = 12)
            : this(name, title, Guid.Empty, width, height, margin)
        {
            jakoOkno = true;
            this.zmiennyRozmiar = zmiennyRozmiar;
        }

        /// <summary>
        /// Creates the modeless window once, with a client area of the content width by the design
        /// height below GoraMniej, and starts listening for document activation.
        /// </summary>
        private void UtworzOkno()
        {
            if (okno != null) return;
            var rozmiar = new Size(SzerTresci, S(designH - GoraMniej));
            okno = new OknoNui(this, title, size, rozmiar, zmiennyRozmiar);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated += OnDocActivated;
        }

        /// <summary>
        /// Window mode only: creates the window and forces native handles for the whole tree ahead
        /// of the first show.
        /// </summary>
        internal void Przygotuj()
        {
            if (!jakoOkno) return;
            UtworzOkno();
            Uchwyty(okno);
        }

        /// <summary>
        /// Reading Handle creates the native window if it does not exist yet.
        /// </summary>
        private static void Uchwyty(Control c)
        {
            var _ = c.Handle;
            foreach (Control d in c.Controls) Uchwyty(d);
        }

        /// <summary>
        /// Already visible → just activate. Otherwise the window is positioned, covered while
        /// AutoCAD shows it modeless with its main window as owner, fully repainted, and uncovered
        /// in finally even if showing fails. The mouse hook is created on first show for wheel
        /// routing.
        /// </summary>
        private void PokazOkno()
        {
            UtworzOkno();
            if (okno.Visible) { okno.Activate(); return; }
            UstawPolozenieOkna();
            okno.Zaslon(true);
            try
            {
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(
                    new Wlasciciel(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle), okno, false);
                try { RedrawWindow(okno.Handle, IntPtr.Zero, IntPtr.Zero, RDW_ALLCHILDREN | RDW_UPDATENOW | RDW_FRAME | RDW_ERASE | RDW_INVALIDATE); }
                catch { }
            }
            finally { okno.Zaslon(false); }
            if (kursor == null) kursor = new KursorStraz(this);
        }

        /// <summary>
        /// Unlike Close, this fires OnClose with the window's last screen position after saving and
        /// hiding it.
        /// </summary>
        internal void ZamknijOkno()
        {
            if (okno == null || !okno.Visible) return;
            ZapiszPolozenieOkna();
            Point pol = okno.Location;
            okno.Hide();
            Nui.Fire(Name, null, "OnClose", false, pol.X, pol.Y);
        }

        /// <summary>
        /// Enter clicks the confirm button if one is set and enabled, otherwise fires OnOK; a
        /// disabled confirm button swallows Enter.
        /// </summary>
        internal void EnterWOknie()
        {
            if (Zatwierdz != null) { if (Zatwierdz.Enabled) Zatwierdz.PerformClick(); }
            else Nui.Fire(Name, null, "OnOK", true);
        }

        /// <summary>
        /// Esc clicks the cancel button if set and enabled, otherwise closes the window through
        /// ZamknijOkno.
        /// </summary>
        internal void EscWOknie()
        {
            if (Anuluj != null) { if (Anuluj.Enabled) Anuluj.PerformClick(); }
            else ZamknijOkno();
        }

        /// <summary>
        /// Derived forms return true to open the window next to the mouse cursor instead of at the
        /// saved or centred position.
        /// </summary>
        protected virtual bool PrzyKursorze => false;

        private void UstawPolozenieOkna()
        {
            try
            {
                // Cursor mode: the window opens S(12) px right of and below the cursor, clamped
                // inside the working area of the monitor under the cursor.
                if (PrzyKursorze)
                {
                    Point kur = Cursor.Position;
                    Rectangle obszar = Screen.FromPoint(kur).WorkingArea;
                    var przy = new Rectangle(kur.X + S(12), kur.Y + S(12), okno.Width, okno.Height);
                    przy.X = Math.Max(obszar.Left, Math.Min(przy.X, obszar.Right - przy.Width));
                    przy.Y = Math.Max(obszar.Top, Math.Min(przy.Y, obszar.Bottom - przy.Height));
                    okno.Bounds = przy;
                    return;
                }
                IntPtr owner = Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle;
                Screen mon = Screen.FromHandle(owner);
                Rectangle work = mon.WorkingArea;
                Rectangle bounds = new Rectangle(okno.Location, okno.Size);
                // The saved value is "x,y,w,h"; the saved size is applied only to resizable
                // windows, and malformed values are ignored.
                string zap = CzytajStan("#Okno");
                if (zap != null)
                {
                    var p = zap.Split(',');
                    if (p.Length == 4 && int.TryParse(p[0], out int zx) && int.TryParse(p[1], out int zy)
                        && int.TryParse(p[2], out int zw) && int.TryParse(p[3], out int zh))
                        bounds = new Rectangle(zx, zy, zmiennyRozmiar ? zw : bounds.Width, zmiennyRozmiar ? zh : bounds.Height);
                }
                bounds.Width = Math.Max(okno.MinimumSize.Width, Math.Min(bounds.Width, work.Width));
                // The lower bound is capped at the working area height, so the height never
                // exceeds the working area even when the window's minimum height is larger.
                bounds.Height = Math.Max(Math.Min(okno.MinimumSize.Height, work.Height), Math.Min(bounds.Height, work.Height));
                int krok = S(KolkoKrok);
                // A saved position is kept only on AutoCAD's monitor and only if the title area is
                // within the working area vertically and at least one wheel step of width stays on
                // screen horizontally. Otherwise the window is centred on AutoCAD's main window
                // and clamped into the working area.
                bool sens = zap != null && Screen.FromRectangle(bounds).DeviceName == mon.DeviceName
                            && bounds.Top >= work.Top && bounds.Top <= work.Bottom - krok && bounds.Right >= work.Left + krok && bounds.Left <= work.Right - krok;
                if (!sens && GetWindowRect(owner, out RECT wr))
                {
                    bounds.X = (wr.Left + wr.Right) / 2 - bounds.Width / 2;
                    bounds.Y = (wr.Top + wr.Bottom) / 2 - bounds.Height / 2;
                    bounds.X = Math.Max(work.Left, Math.Min(bounds.X, work.Right - bounds.Width));
                    bounds.Y = Math.Max(work.Top, Math.Min(bounds.Y, work.Bottom - bounds.Height));
                }
                okno.Bounds = bounds;
            }
            catch { }
        }

        /// <summary>
        /// Only normal-state bounds are saved, so minimized or maximized bounds never overwrite the
        /// last usable position.
        /// </summary>
        internal void ZapiszPolozenieOkna()
        {
            if (okno == null || okno.WindowState != FormWindowState.Normal) return;
            Rectangle bounds = okno.Bounds;
            ZapiszStan("#Okno", bounds.X.ToString() + "," + bounds.Y + "," + bounds.Width + "," + bounds.Height);
        }

        /// <summary>
        /// Creates the palette set once, allowing left or right docking. Its minimum width is the
        /// content width plus the scrollbar and spare; at 96 DPI with designW 300 and margin 12
        /// that is 284 + 10 + 16 = 310.
        /// </summary>
        private void EnsurePalette()
        {
            if (ps != null) return;
            ps = new PaletteSet(title, "NORREMEX_" + Name, guid)
            {
                Style = PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowCloseButton,
                DockEnabled = DockSides.Left | DockSides.Right
            };
            ps.Add(title, Root);
            int min = SzerTresci + S(10) + S(MinPaletaZapas);
            ps.MinimumSize = new Size(min, S(MinPaletaWys));
            // A floating palette narrower than the minimum is widened to it. Its height is set to
            // at least the design height but no more than the monitor's working height less S(80),
            // and never below MinPaletaWys.
            if (ps.Dock == DockSides.None && ps.Size.Width < min)
            {
                int maks = int.MaxValue;
                try { maks = Screen.FromHandle(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle).WorkingArea.Height - S(80); }
                catch { }
                ps.Size = new Size(min, Math.Min(Math.Max(ps.Size.Height, size.Height), Math.Max(S(MinPaletaWys), maks)));
            }
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated += OnDocActivated;
        }

        /// <summary>
        /// Floating palettes only: one that is off AutoCAD's monitor, or shows less than one wheel
        /// step on its working area, is shrunk to fit that working area and centred on it.
        /// </summary>
        private void NaMonitorzeAutocada()
        {
            if (ps == null || ps.Dock != DockSides.None) return;
            try
            {
                Screen mon = Screen.FromHandle(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle);
                Rectangle prac = mon.WorkingArea;
                Rectangle sz = new Rectangle(ps.Location, ps.Size);
                int krok = S(KolkoKrok);
                if (Screen.FromRectangle(sz).DeviceName == mon.DeviceName
                    && sz.Top >= prac.Top && sz.Top <= prac.Bottom - krok
                    && sz.Right >= prac.Left + krok && sz.Left <= prac.Right - krok)
                    return;
                int h = Math.Min(sz.Height, prac.Height), w = Math.Min(sz.Width, prac.Width);
                if (h != sz.Height || w != sz.Width) ps.Size = new Size(w, h);
                ps.Location = new Point(prac.Left + (prac.Width - w) / 2, prac.Top + (prac.Height - h) / 2);
            }
            catch { }
        }

        /// <summary>
        /// Subclasses the palette window once; its width guard applies only while the palette
        /// floats. The mouse hook is created once, then the frame is measured to set the guard's
        /// minimum.
        /// </summary>
        private void PodlaczStraz()
        {
            if (ps == null || ps.Handle == IntPtr.Zero) return;
            if (straz == null)
            {
                straz = new MinSzerokosc { Plywajaca = () => ps != null && ps.Dock == DockSides.None };
                straz.AssignHandle(ps.Handle);
            }
            if (kursor == null) kursor = new KursorStraz(this);
            Zmierz();
        }

        /// <summary>
        /// Minimum width for a docked or floating palette: content, scrollbar, measured frame and
        /// spare. Returns 0 while the frame is unmeasured, which callers treat as "do nothing".
        /// </summary>
        private int MinPaleta
        {
            get
            {
                Zmierz();
                return ramka >= 0 ? SzerTresci + S(10) + ramka + S(MinPaletaZapasTresci) : 0;
            }
        }

        private void Zmierz()
        {
            if (ps == null || ps.Handle == IntPtr.Zero) return;
            // Accepts a frame of 0..120 px from positive widths only and keeps the previous value
            // otherwise, so readings taken before the palette is laid out do not corrupt the
            // minimum.
            int paleta = MinSzerokosc.Szerokosc(ps.Handle), kontener = body.ClientSize.Width;
            int r = paleta - kontener;
            if (paleta > 0 && kontener > 0 && r >= 0 && r <= 120)
                ramka = r;
            if (straz != null && ramka >= 0) straz.Min = SzerTresci + S(10) + ramka + S(MinPaletaZapasTresci);
        }

        /// <summary>
        /// Forwards document activation to the host only while the palette or window is shown.
        /// </summary>
        private void OnDocActivated(object s, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            if (IsActive) Nui.Fire(Name, null, "OnDocActivated", false);
        }

        /// <summary>
        /// Stops timers, unhooks the mouse hook (which also releases any cursor clip), detaches the
        /// width guard from the palette handle, then disposes the palette or window and Root.
        /// </summary>
        internal void Destroy()
        {
            timer?.Stop();
            timer?.Dispose();
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated -= OnDocActivated;
            kursor?.Dispose();
            kursor = null;
            koniecZmiany?.Stop();
            koniecZmiany?.Dispose();
            dokTimer?.Stop();
            dokTimer?.Dispose();
            straz?.ReleaseHandle();
            straz = null;
            if (ps != null) { ps.Visible = false; ps.Dispose(); ps = null; }
            if (okno != null) { okno.Hide(); okno.Dispose(); okno = null; }
            Root.Dispose();
        }

        /// <summary>
        /// Wraps layout callbacks so any exception is shown through Nui.Msg instead of propagating
        /// into WinForms event handlers.
        /// </summary>
        private static void Bezpiecznie(Action a)
        {
            try { a(); }
            catch (Exception e) { Nui.Msg("układ okna: " + e.Message); }
        }

        /// <summary>Układ okna bez rekurencji.</summary>
        private void Relayout(bool koniec = true)
        {
            // A layout pass can raise Resize or visibility events that call Relayout again; such
            // nested calls return at once and the outer pass finishes the work.
            if (wUkladzie) return;
            wUkladzie = true;
            try { Uloz(koniec); }
            finally { wUkladzie = false; }
        }

        /// <summary>
        /// One layout pass: recompute design tops, decide on the scrollbar, derive stretch factors,
        /// place every item, pack rows, then size the content panel, scrollbar, header and footer
        /// with redraw suspended. koniec chooses the full repaint including the frame.
        /// </summary>
        private void Uloz(bool koniec)
        {
            int sz = body.ClientSize.Width;
            int wid = WidokH;
            int nag = NaglowekH;
            PoliczPionowo();
            int ts = S(WysokoscTresci() - GoraTresci);
            // The scrollbar is used only for palettes; a window sized to its content shows no bar.
            bool pokazSuwak = !jakoOkno && wid > 0 && ts > wid;
            int zn = pokazSuwak ? S(10) : 0;
            int tsk = Math.Max(1, sz - zn);
            // kw is the horizontal stretch: usable width over designed width between margins.
            // Example: body 400 px at 96 DPI, designW 300, margin 12 → (400 − 8) / 276 ≈ 1.42. kh
            // uses the full width for the header and footer, which the scrollbar does not cover;
            // both are at least 0.5.
            float kw = Math.Max(0.5f, (tsk - 2f * S(MarginesOkna)) / (S(designW) - 2f * S(margin)));
            float kh = Math.Max(0.5f, (sz - 2f * S(MarginesOkna)) / (S(designW) - 2f * S(margin)));
            bool rosnace = items.Exists(i => i.Grow
                && !(i.C is DCard k && k.Collapsed)
                && !(i.Card?.C is DCard karta && karta.Collapsed));
            // Spare height goes to Grow items only when there is no scrollbar and at least one
            // such item is not collapsed or inside a collapsed card; e.g. view 600, content 450 →
            // 150 px.
            int ekspWys = !pokazSuwak && rosnace ? Math.Max(0, wid - ts) : 0;
            bool maluj = body.IsHandleCreated;
            // WM_SETREDRAW off stops body and its children from painting while dozens of bounds
            // change, avoiding flicker; it is turned back on before the RedrawWindow below.
            if (maluj) SendMessage(body.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
            tresc.SuspendLayout();
            // widoczność zakładek – tylko zmiana właściwości Visible
            WidocznoscZakladek();
            // Items are placed in registration order; a card is always registered before the items
            // it contains, so its Abs is already current when a child converts to card-relative
            // coordinates.
            foreach (Item it in items)
                Place(it, it.Naglowek || it.Stopka ? kh : kw, ekspWys);
            foreach (Rzad r in rzedy) UlozRzad(r);
            tresc.ResumeLayout();
            int wysokosc = Math.Max(ts + ekspWys, wid);
            // Keeps the scroll offset within the new content height and resets it to 0 when the
            // bar is hidden.
            przew = pokazSuwak ? Math.Max(0, Math.Min(przew, wysokosc - wid)) : 0;
            // The content panel is shifted up by the scroll offset and starts below the header;
            // its height is at least the view height.
            tresc.Bounds = new Rectangle(0, nag - przew, tsk, wysokosc);
            pasek.Bounds = new Rectangle(tsk, nag, Math.Max(1, zn), Math.Max(1, wid));
            pasek.Visible = pokazSuwak;
            pasek.Ustaw(wysokosc, wid, przew);
            if (naglowek != null) naglowek.Bounds = new Rectangle(0, 0, Math.Max(1, sz), Math.Max(1, nag));
            if (stopka != null) stopka.Bounds = new Rectangle(0, nag + wid, Math.Max(1, sz), Math.Max(1, StopkaH));
            if (!maluj) return;
            SendMessage(body.Handle, WM_SETREDRAW, (IntPtr)1, IntPtr.Zero);
            if (koniec)
            {
                RedrawWindow(body.Handle, IntPtr.Zero, IntPtr.Zero, RDW_INVALIDATE | RDW_ERASE | RDW_ALLCHILDREN | RDW_FRAME);
                body.Invalidate(true);
            }
            else
            {
                RedrawWindow(body.Handle, IntPtr.Zero, IntPtr.Zero, RDW_INVALIDATE | RDW_ERASE | RDW_ALLCHILDREN);
            }
        }

        /// <summary>
        /// Called from the mouse hook for every wheel message on the thread; true means the message
        /// was handled and the hook swallows it. Only wheels over body or its descendants count.
        /// Tile views and list views under the cursor get the wheel first, and the content scrolls
        /// only in palette mode.
        /// </summary>
        internal bool Kolko(Point p, int delta)
        {
            if (!IsActive || !body.IsHandleCreated || !body.Visible) return false;
            IntPtr cel = WindowFromPoint(new POINT { X = p.X, Y = p.Y });
            if (cel != body.Handle && !IsChild(body.Handle, cel)) return false;
            for (Control c = Control.FromChildHandle(cel); c != null; c = c.Parent)
            {
                if (c is DKafelki dk) { dk.Kolko(delta); return true; }
                if (c is ListView lv)
                {
                    // Re-sends WM_MOUSEWHEEL to the list view with the delta in the high word of
                    // wParam and the screen point packed into lParam.
                    SendMessage(lv.Handle, 0x020A, (IntPtr)(delta << 16), (IntPtr)(p.Y << 16 | p.X & 0xFFFF));
                    return true;
                }
            }
            if (jakoOkno) return false;
            PrzewinNa(przew - delta * S(KolkoKrok) / 120);
            return true;
        }

        /// <summary>
        /// Clamps the offset to [0, content height − view height] and only moves the content panel,
        /// without a relayout; it does nothing when the bar is hidden or the offset is unchanged.
        /// </summary>
        private void PrzewinNa(int v)
        {
            if (!pasek.Visible) return;
            v = Math.Max(0, Math.Min(Math.Max(0, tresc.Height - WidokH), v));
            if (v == przew) return;
            przew = v;
            tresc.Top = NaglowekH - przew;
            pasek.Ustaw(tresc.Height, WidokH, przew);
        }

        /// <summary>
        /// Debounce for resizing: each resize restarts the timer. A tick while the left button
        /// (virtual key 0x01) is held waits for the next tick, so one full repaint runs at least
        /// KoniecMs after the drag ends.
        /// </summary>
        private void KoniecZmiany()
        {
            if (koniecZmiany == null)
            {
                koniecZmiany = new Timer { Interval = KoniecMs };
                koniecZmiany.Tick += (s, e) =>
                {
                    if ((GetAsyncKeyState(0x01) & 0x8000) != 0) return;
                    koniecZmiany.Stop();
                    Bezpiecznie(() => Relayout(true));
                };
            }
            koniecZmiany.Stop();
            koniecZmiany.Start();
        }

        /// <summary>
        /// Converts an item's design rectangle to pixels. The right edge scales by k from the
        /// margin, the left edge too unless Fixed keeps the width or Lewa ignores k. Example:
        /// margin 12, x 112, w 100, k 1.5 at 96 DPI → x 154, w 150; Fixed → x 204, w 100; Lewa → x
        /// 104, w 100.
        /// </summary>
        private void Place(Item it, float k, int extra)
        {
            int m = S(margin);
            int zd = S(MarginesOkna);
            int lewo = S(it.R.X);
            int szer = S(it.R.Width);
            int x2 = (int)Math.Round(zd + (lewo + szer - m) * k);
            int x = it.Fixed ? x2 - szer : (int)Math.Round(zd + (lewo - m) * k);
            int w = x2 - x;
            if (it.Lewa) { x = zd + (lewo - m); w = szer; }
            // Footer items are measured from stopkaY0, header items from GoraMniej, and all others
            // from GoraTresci using the collapsed-aware top; Below items also move down by the
            // spare height.
            int yAbs = it.Stopka ? S(it.R.Y - stopkaY0)
                : (it.Naglowek ? S(it.R.Y - GoraMniej) : S(GoraProjekt(it) - GoraTresci) + ((it.Below ? extra : 0)));
            int wys;
            if (it.C is DCard kz)
                wys = kz.Collapsed ? S(24) : S(it.R.Height - PasyWKarcie(kz)) + ((it.Grow ? extra : 0));
            else
                wys = S(it.R.Height) + ((it.Grow ? extra : 0));
            it.Abs = new Rectangle(x, yAbs, w, wys);
            // Abs stays in the coordinates of the hosting panel; children of a card subtract the
            // card's Abs to get card-relative bounds.
            Point loc = it.Card != null ? new Point(x - it.Card.Abs.X, yAbs - it.Card.Abs.Y) : new Point(x, yAbs);
            it.C.Bounds = new Rectangle(loc, new Size(w, wys));
        }

        /// <summary>
        /// Sets an already computed rectangle, converting to card-relative bounds like Place does.
        /// </summary>
        private void UstawAbs(Item it, Rectangle abs)
        {
            it.Abs = abs;
            it.C.Bounds = it.Card != null
                ? new Rectangle(abs.X - it.Card.Abs.X, abs.Y - it.Card.Abs.Y, abs.Width, abs.Height)
                : abs;
        }

        /// <summary>
        /// Packs the row's visible buttons right to left from the right edge Place gave the first
        /// button, S(4) apart. The field then stretches to just left of the last placed button,
        /// keeping at least S(40). Example: first button right 300, two 24 px buttons → buttons at
        /// 276 and 248, field right edge 244.
        /// </summary>
        private void UlozRzad(Rzad r)
        {
            Item prawy = Of(r.Przyciski[0]);
            Item pole = Of(r.Pole);
            if (prawy == null || pole == null) return;
            int x = prawy.Abs.Right;
            int gap = S(4);
            foreach (Control pr in r.Przyciski)
            {
                Item przy = Of(pr);
                if (przy == null || ukryte.Contains(pr)) continue;
                int nx = x - przy.Abs.Width;
                UstawAbs(przy, new Rectangle(nx, przy.Abs.Y, przy.Abs.Width, przy.Abs.Height));
                x = nx - gap;
            }
            UstawAbs(pole, new Rectangle(pole.Abs.X, pole.Abs.Y, Math.Max(S(40), x - pole.Abs.X), pole.Abs.Height));
        }

        /// <summary>
        /// Sets the tab for controls added afterwards; -1 puts them on every tab.
        /// </summary>
        protected void Zakladka(int nr) => biezacaZakladka = nr;

        /// <summary>
        /// The strip itself is added with tab -1 so it shows on every tab, then the previous tab
        /// setting is restored. The saved tab is clamped into range. A change saves the index,
        /// resets scrolling and re-lays out, since the page heights differ.
        /// </summary>
        protected DTabStrip Zakladki(string name, int x, int y, int w, int h, params string[] nazwy)
        {
            int stara = biezacaZakladka;
            biezacaZakladka = -1; // pasek zakładek widoczny na każdej zakładce
            var pasek = Add(new DTabStrip(nazwy), name, x, y, w, h, null);
            biezacaZakladka = stara;
            pasekZakladek = pasek;
            aktywnaZakladka = Math.Max(0, Math.Min(nazwy.Length - 1, Ustawienie(name)));
            pasek.Wybrana = aktywnaZakladka;
            pasek.Zmiana += nr =>
            {
                aktywnaZakladka = nr;
                Zapisz(name, nr);
                przew = 0;
                Bezpiecznie(() => Relayout(true));
            };
            return pasek;
        }

        private bool NaZakladce(Item it) => it.Tab < 0 || it.Tab == aktywnaZakladka;

        /// <summary>
        /// Only top-level items carry a tab; items in cards follow their card. Visible is written
        /// only when it changes, and controls hidden through Widocznosc stay hidden on their own
        /// tab.
        /// </summary>
        private void WidocznoscZakladek()
        {
            if (pasekZakladek == null) return;
            foreach (Item it in items)
                if (it.Card == null && it.Tab >= 0)
                {
                    bool p = it.Tab == aktywnaZakladka && !ukryte.Contains(it.C);
                    if (it.C.Visible != p) it.C.Visible = p;
                }
        }

        /// <summary>
        /// Waits until the left button is released, then widens the palette when it has just become
        /// docked or on the first check after it was shown.
        /// </summary>
        private void TickDok(object sender, EventArgs e)
        {
            Bezpiecznie(() =>
            {
                if ((Dok.GetAsyncKeyState(0x01) & 0x8000) != 0) return;
                dokTimer.Stop();
                bool wDoku = ps != null && ps.Visible && ps.Dock != DockSides.None;
                bool pokazanie = wDoku && (!bylaWDoku || dokPoPokazaniu);
                bylaWDoku = wDoku;
                dokPoPokazaniu = false;
                if (pokazanie) PoszerzDok();
            });
        }

        /// <summary>
        /// Layout record of one added control: R is the design rectangle at 96 DPI, Abs the placed
        /// pixel rectangle in the hosting panel, Card the containing card item, and Tab the tab (-1
        /// = all).
        /// </summary>
        private sealed class Item
        {
            public Control C;
            public Rectangle R;
            public Item Card;
            public bool Fixed, Grow, Below, Lewa, Stopka, Naglowek;
            public Rectangle Abs;
            public int Tab = -1;
        }

        /// <summary>
        /// A collapsible band inside a card, Y0..Y1 in the same design coordinates as Add; Ukryty
        /// is set by PokazPas.
        /// </summary>
        protected sealed class Pas
        {
            internal int Y0, Y1;
            internal bool Ukryty;
            internal DCard Karta;
        }

        /// <summary>
        /// A field followed by buttons listed from the right, packed by UlozRzad.
        /// </summary>
        private sealed class Rzad
        {
            public Control Pole;
            public Control[] Przyciski;
        }

        /// <summary>Interop do szukania uchwytu szerokości doku i przeciągania go myszą.</summary>
        private static class Dok
        {
            private struct CURSORINFO { public int cbSize, flags; public IntPtr hCursor; public POINT pt; }
            private struct INPUT { public uint type; public MOUSEINPUT mi; }
            private struct MOUSEINPUT { public int dx, dy; public uint mouseData, dwFlags, time; public IntPtr dwExtraInfo; }
            internal struct POINT { public int X, Y; }
            internal struct RECT { public int Left, Top, Right, Bottom; }
            private const int IDC_SIZEWE = 32644;
            private static readonly int[] Zwykle = { 32512, 32513, 32514, 32515, 32645, 32646, 32648, 32649, 32650 };

            [System.Runtime.InteropServices.DllImport("user32.dll")] internal static extern bool GetWindowRect(IntPtr h, out RECT r);
            [System.Runtime.InteropServices.DllImport("user32.dll")] internal static extern bool GetCursorPos(out POINT p);
            [System.Runtime.InteropServices.DllImport("user32.dll")] internal static extern bool SetCursorPos(int x, int y);
            [System.Runtime.InteropServices.DllImport("user32.dll")] internal static extern short GetAsyncKeyState(int vk);
            [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern bool GetCursorInfo(ref CURSORINFO ci);
            [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern IntPtr LoadCursor(IntPtr inst, int id);
            [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern IntPtr WindowFromPoint(POINT p);
            [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern bool IsChild(IntPtr parent, IntPtr child);
            [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern uint SendInput(uint n, INPUT[] inputs, int size);

            /// <summary>
            /// True when the cursor really sits at p and shows the horizontal-resize cursor. It is
            /// also true when the cursor is none of the listed system cursors and the window under
            /// it lies outside the content control.
            /// </summary>
            internal static bool UchwytSzerokosci(Point p, Control tresc)
            {
                var ci = new CURSORINFO { cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CURSORINFO)) };
                if (!GetCursorInfo(ref ci) || ci.hCursor == IntPtr.Zero) return false;
                // The probe only counts once SetCursorPos has actually moved the cursor to the
                // tested point.
                if (ci.pt.X != p.X || ci.pt.Y != p.Y) return false;
                if (ci.hCursor == LoadCursor(IntPtr.Zero, IDC_SIZEWE)) return true;
                foreach (int id in Zwykle)
                    if (ci.hCursor == LoadCursor(IntPtr.Zero, id)) return false;
                IntPtr cel = WindowFromPoint(new POINT { X = p.X, Y = p.Y });
                return tresc.IsHandleCreated && cel != tresc.Handle && !IsChild(tresc.Handle, cel);
            }

            /// <summary>
            /// Sends a synthetic drag along row y: move to x, press, move half-way, move to x + d,
            /// release. Points are normalised to 0..65535 across the virtual desktop; e.g. a 1920
            /// px wide desktop starting at 0 maps x 960 to about 32784.
            /// </summary>
            internal static void Przeciagnij(int x, int y, int d)
            {
                Rectangle v = SystemInformation.VirtualScreen;
                INPUT M(int px, uint f) => new INPUT
                {
                    type = 0,
                    mi = new MOUSEINPUT
                    {
                        dx = (int)Math.Round((px - v.Left) * 65535.0 / Math.Max(1, v.Width - 1)),
                        dy = (int)Math.Round((y - v.Top) * 65535.0 / Math.Max(1, v.Height - 1)),
                        dwFlags = f | 0x0001 /*MOUSEEVENTF_MOVE*/ | 0x8000 /*MOUSEEVENTF_ABSOLUTE*/ | 0x4000 /*MOUSEEVENTF_VIRTUALDESK*/
                    }
                };
                INPUT[] wej =
                {
                    M(x, 0), M(x, 0x0002 /*LEFTDOWN*/),
                    M(x + d / 2, 0), M(x + d, 0), M(x + d, 0x0004 /*LEFTUP*/)
                };
                SendInput((uint)wej.Length, wej, System.Runtime.InteropServices.Marshal.SizeOf(typeof(INPUT)));
            }
        }

        /// <summary>
        /// Lets a raw window handle serve as the owner passed to ShowModelessDialog.
        /// </summary>
        private sealed class Wlasciciel : IWin32Window
        {
            public Wlasciciel(IntPtr h) => Handle = h;
            public IntPtr Handle { get; }
        }

        /// <summary>Hak myszy wątku: przy wciśnięciu na krawędzi zadokowanej palety ogranicza kursor tak,
        /// by paleta nie zwęziła się poniżej minimum; przekazuje też kółko myszy do przewijania wystawy.</summary>
        private sealed class KursorStraz : IDisposable
        {
            /// <summary>
            /// How close, in pixels, a press must be to the palette's inner edge to be treated as
            /// an edge drag.
            /// </summary>
            private const int Chwyt = 10;
            private const int WH_MOUSE = 7;
            private const int WM_LBUTTONDOWN = 0x0201;
            private const int WM_LBUTTONUP = 0x0202;
            private const int WM_NCLBUTTONDOWN = 0x00A1;
            private const int WM_NCLBUTTONUP = 0x00A2;
            private const int WM_MOUSEWHEEL = 0x020A;

            [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern IntPtr SetWindowsHookEx(int id, HookProc proc, IntPtr mod, uint thread);
            [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern bool UnhookWindowsHookEx(IntPtr h);
            [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern IntPtr CallNextHookEx(IntPtr h, int code, IntPtr w, IntPtr l);
            [System.Runtime.InteropServices.DllImport("kernel32.dll")] private static extern uint GetCurrentThreadId();
            [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern bool ClipCursor(ref RECT r);
            [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ClipCursor")] private static extern bool ClipCursorOff(IntPtr r);
            [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern bool GetWindowRect(IntPtr h, out RECT r);
            [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern short GetAsyncKeyState(int vk);
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
            private struct POINT { public int X, Y; }
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
            private struct MOUSEHOOKSTRUCT { public POINT pt; public IntPtr hwnd; public uint hitTest; public IntPtr extra; }
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
            private struct MOUSEHOOKSTRUCTEX { public MOUSEHOOKSTRUCT h; public uint mouseData; }
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
            private struct RECT { public int Left, Top, Right, Bottom; }
            private delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

            private IntPtr hook;
            private readonly NuiForm f;
            /// <summary>
            /// The delegate is kept in a field so it stays alive as long as the hook that calls it.
            /// </summary>
            private readonly HookProc proc;
            /// <summary>
            /// Polls every 100 ms while the cursor is clipped and releases the clip once the left
            /// button is up, in case the button-up message never reaches the hook.
            /// </summary>
            private readonly Timer zwolnij = new Timer { Interval = 100 };
            private bool zacisk;

            public KursorStraz(NuiForm f)
            {
                this.f = f;
                proc = Hak;
                // The hook watches mouse messages of the current thread only.
                hook = SetWindowsHookEx(WH_MOUSE, proc, IntPtr.Zero, GetCurrentThreadId());
                zwolnij.Tick += (s, e) =>
                {
                    try { if ((GetAsyncKeyState(0x01) & 0x8000) == 0) Zwolnij(); }
                    catch { }
                };
            }

            /// <summary>
            /// Left presses may clip the cursor and releases remove the clip. Wheel messages go to
            /// Kolko and are swallowed when handled. Anything else, or an exception (which also
            /// releases the clip), passes to the next hook.
            /// </summary>
            private IntPtr Hak(int code, IntPtr w, IntPtr l)
            {
                try
                {
                    if (code >= 0)
                    {
                        int wm = w.ToInt32();
                        if (wm == WM_LBUTTONDOWN || wm == WM_NCLBUTTONDOWN)
                            Wcisniety(((MOUSEHOOKSTRUCT)System.Runtime.InteropServices.Marshal.PtrToStructure(l, typeof(MOUSEHOOKSTRUCT))).pt);
                        else if (wm == WM_LBUTTONUP || wm == WM_NCLBUTTONUP) { Zwolnij(); f.SprawdzDok(false); }
                        else if (wm == WM_MOUSEWHEEL)
                        {
                            var m = (MOUSEHOOKSTRUCTEX)System.Runtime.InteropServices.Marshal.PtrToStructure(l, typeof(MOUSEHOOKSTRUCTEX));
                            // The wheel delta is the signed high word of mouseData, e.g. +120 per
                            // notch away from the user.
                            int delta = (short)((m.mouseData >> 16) & 0xffff);
                            if (f.Kolko(new Point(m.h.pt.X, m.h.pt.Y), delta)) return (IntPtr)1;
                        }
                    }
                }
                catch { Zwolnij(); }
                return CallNextHookEx(hook, code, w, l);
            }

            /// <summary>
            /// For a docked palette, a press near its inner edge clips the cursor so the edge can
            /// travel at most the width above the minimum. Example: width 350, minimum 310 → the
            /// cursor may move 40 px toward the palette. Presses elsewhere or above/below the
            /// palette leave the cursor free.
            /// </summary>
            private void Wcisniety(POINT p)
            {
                PaletteSet ps = f.ps;
                if (ps == null || !ps.Visible || ps.Dock == DockSides.None || ps.Handle == IntPtr.Zero) return;
                int min = f.MinPaleta;
                if (min <= 0 || !GetWindowRect(ps.Handle, out RECT pr) || p.Y < pr.Top || p.Y > pr.Bottom) return;
                int nadmiar = Math.Max(0, pr.Right - pr.Left - min);
                Rectangle v = SystemInformation.VirtualScreen;
                var clip = new RECT { Left = v.Left, Top = v.Top, Right = v.Right, Bottom = v.Bottom };
                // The flag is true for a left dock, whose inner edge is the right one.
                bool prawa = (ps.Dock & DockSides.Left) != 0;
                if (prawa && Math.Abs(p.X - pr.Right) <= Chwyt) clip.Left = p.X - nadmiar;
                else if (!prawa && Math.Abs(p.X - pr.Left) <= Chwyt) clip.Right = p.X + nadmiar + 1;
                else return;
                ClipCursor(ref clip);
                zacisk = true;
                zwolnij.Start();
            }

            /// <summary>
            /// Removes the clip only if this class set it, so clips from other code are not lifted.
            /// </summary>
            private void Zwolnij()
            {
                if (!zacisk) return;
                zacisk = false;
                ClipCursorOff(IntPtr.Zero);
                zwolnij.Stop();
            }

            /// <summary>
            /// Releases the clip first, then stops the poll timer and removes the hook.
            /// </summary>
            public void Dispose()
            {
                Zwolnij();
                zwolnij.Dispose();
                if (hook != IntPtr.Zero) { UnhookWindowsHookEx(hook); hook = IntPtr.Zero; }
            }
        }

        /// <summary>Strażnik szerokości palety: łapie każdą próbowaną zmianę rozmiaru
        /// (<c>WM_WINDOWPOSCHANGING</c>) i nie pozwala zejść poniżej <see cref="Min"/>.</summary>
        private sealed class MinSzerokosc : NativeWindow
        {
            [StructLayout(LayoutKind.Sequential)]
            private struct RECT { public int Left, Top, Right, Bottom; }
            [StructLayout(LayoutKind.Sequential)]
            private struct WINDOWPOS { public IntPtr hwnd, hwndInsertAfter; public int x, y, cx, cy; public uint flags; }

            private const int WM_WINDOWPOSCHANGING = 0x0046;
            private const int SWP_NOSIZE = 0x0001;
            private const int SWP_NOMOVE = 0x0002;

            [DllImport("user32.dll")] private static extern bool GetWindowRect(IntPtr h, out RECT r);
            [DllImport("user32.dll")] private static extern IntPtr GetParent(IntPtr h);
            [DllImport("user32.dll")] private static extern int MapWindowPoints(IntPtr from, IntPtr to, ref RECT r, int n);

            /// <summary>
            /// Minimum width in pixels, set by Zmierz; 0 disables the guard. Plywajaca limits it to
            /// when the palette floats, and a null delegate means it always applies.
            /// </summary>
            public int Min;
            public Func<bool> Plywajaca;

            /// <summary>
            /// Returns 0 when the window rectangle cannot be read.
            /// </summary>
            internal static int Szerokosc(IntPtr h) => GetWindowRect(h, out RECT r) ? r.Right - r.Left : 0;

            protected override void WndProc(ref System.Windows.Forms.Message m)
            {
                // Rewrites a size request below Min to Min before the window applies it; requests
                // that keep the size or carry no width pass unchanged.
                if (m.Msg == WM_WINDOWPOSCHANGING && Min > 0 && m.LParam != IntPtr.Zero && (Plywajaca?.Invoke() ?? true))
                {
                    var wp = (WINDOWPOS)Marshal.PtrToStructure(m.LParam, typeof(WINDOWPOS));
                    if ((wp.flags & SWP_NOSIZE) == 0 && wp.cx > 0 && wp.cx < Min)
                    {
                        if ((wp.flags & SWP_NOMOVE) == 0 && GetWindowRect(Handle, out RECT r))
                        {
                            // Converts the current screen rectangle into the parent's coordinates,
                            // the space WINDOWPOS x is expressed in.
                            MapWindowPoints(IntPtr.Zero, GetParent(Handle), ref r, 2);
                            // When the left edge is being dragged, x shifts left by the width
                            // added so the right edge stays put. Example: Min 310, request x 120,
                            // cx 280 with current left 100 → x 90, cx 310, right edge 400 as
                            // requested.
                            if (wp.x != r.Left) wp.x -= Min - wp.cx;
                        }
                        wp.cx = Min;
                        Marshal.StructureToPtr(wp, m.LParam, false);
                    }
                }
                base.WndProc(ref m);
            }

        }
    }
}
