/*
 * Draws a boundary outline, an optional hatch pattern clipped to it, a direction arrow, selectable
 * sides and a polyline being drawn, all from a small line-based text format. Setting Text runs
 * Wczytaj, which resets every field and parses the rows; each paint then runs Rysuj, which
 * recomputes the fit (zakres, skala, przesX/przesY) and maps points to pixels through Ekran. The
 * mouse handlers reuse the fit from the last paint: BokPod finds the side under the cursor, and
 * Swiat turns clicks back into drawing coordinates. Stored points are relative to the first parsed
 * point (x0, y0), while the drawn polyline and the pattern math use absolute coordinates. Parsed
 * pattern files are cached in a static dictionary shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    // =====================================================================
    //  Podglad brzegu i linii kierunku ukladania wzoru kreskowania.
    //  Tekst:
    //     E x1 y1 x2 y2 ...
    //     K x1 y1 x2 y2 ...   (ostatni odcinek ma grot)
    // =====================================================================
    internal class DPodgladWypelnienia : Control
    {
        /// <summary>
        /// Invariant culture makes parsing of the text and the pattern file, and the formatting of
        /// drawn points, independent of the system locale.
        /// </summary>
        private static readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        // --- Rodzina linii wzoru wczytana z pliku. Buforowana wedlug
        //     czasu zapisu pliku.
        private sealed class Rodzina
        {
            /// <summary>
            /// Kat is in degrees; X/Y is the family's offset from the base point and Dx/Dy is the
            /// step between successive lines, all in pattern units multiplied later by skalaWzoru.
            /// </summary>
            public double Kat, X, Y, Dx, Dy;
            public double[] Kreski;   // kolejne dlugosci kresek, ujemna to przerwa
        }

        /// <summary>
        /// Keyed by the path string exactly as given; the DateTime is the file's UTC last write
        /// time, and an entry is reused only when that time is equal.
        /// </summary>
        private static readonly Dictionary<string, (DateTime, List<Rodzina>)> wzory =
            new Dictionary<string, (DateTime, List<Rodzina>)>();

        private const int Margines = 14;
        private const int TolKlik  = 8;   // px - promien trafienia w bok
        /// <summary>
        /// Limit on dash segments collected in one paint; going over it replaces the dashes with a
        /// translucent fill.
        /// </summary>
        private const int MaxKresek = 60000;
        private const float MinOdstepWzoru = 1.5F;   // px - gestszy wzor zastepuje szare tlo

        /// <summary>
        /// Each entry is a polyline relative to (x0, y0); its index in this list is the side number
        /// used by KlikBoku, 'wybrane' and podBokiem.
        /// </summary>
        private readonly List<PointF[]> boki = new List<PointF[]>();
        /// <summary>
        /// Lines from 'L' rows; only their first and last points are used when painting.
        /// </summary>
        private readonly List<PointF[]> kreski = new List<PointF[]>();
        private PointF[] kierunek;
        private bool klikalne;
        /// <summary>
        /// Side indices from 'B' rows; indices outside boki are skipped when painting.
        /// </summary>
        private readonly HashSet<int> wybrane = new HashSet<int>();
        /// <summary>
        /// Index of the side under the mouse, or -1; it is set on mouse move and cleared on leave.
        /// </summary>
        private int podBokiem = -1;

        // --- Wypelnienie wzorem
        private bool   pelne;
        /// <summary>
        /// Pattern file path from the 'H' row; null means no pattern.
        /// </summary>
        private string wzor;
        private double skalaWzoru = 1.0;
        /// <summary>
        /// Base point of the pattern, in absolute coordinates, not relative to x0/y0.
        /// </summary>
        private double poczX, poczY;

        // --- Rysowanie linii polamanej. Gdy 'rysowanie' jest wlaczone,
        //     klik dodaje punkt, a dwuklik albo PPM konczy linie.
        private bool   rysowanie;
        /// <summary>
        /// Vertices of the polyline being drawn, kept in absolute coordinates from Swiat, so they
        /// are passed straight to Ekran.
        /// </summary>
        private readonly List<(double x, double y)> nowa = new List<(double x, double y)>();
        /// <summary>
        /// Last mouse position in client pixels, used for the dotted segment from the last vertex;
        /// null hides that segment.
        /// </summary>
        private Point? kursor;

        private double x0, y0;      // punkt odniesienia wspolrzednych
        /// <summary>
        /// Cleared by each Wczytaj, so the reference becomes the first valid point of the new text,
        /// whatever row it is in.
        /// </summary>
        private bool maOdniesienie;
        /// <summary>
        /// Pixels per drawing unit; together with zakres and przesX/przesY it is recomputed on
        /// every paint, and the mouse handlers use the values from the last paint.
        /// </summary>
        private float skala;
        private RectangleF zakres;
        private float przesX, przesY;

        private string napis;   // co wpisac, gdy zbior nie ma brzegu
        /// <summary>
        /// Raw text kept so the getter returns what was set, with null turned into an empty string.
        /// </summary>
        private string tekst = "";

        /// <summary>
        /// Raised with the side index on a left click near a side, only when 'C 1' is set and
        /// drawing mode is not active.
        /// </summary>
        public event Action<int> KlikBoku;
        /// <summary>
        /// Coordinates are x y pairs separated by single spaces, four decimals each.
        /// </summary>
        public event Action<string> NarysowanaLinia;   // tekst gotowych wspolrzednych

        public DPodgladWypelnienia()
        {
            // Double buffering with AllPaintingInWmPaint avoids flicker from the frequent
            // Invalidate calls during mouse moves; ResizeRedraw makes the fit recompute on every
            // resize.
            SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.Selectable |
                     ControlStyles.AllPaintingInWmPaint, true);
        }

        public override string Text
        {
            get { return tekst; }
            set
            {
                // Setting the text resets all state, including a polyline in progress, then
                // repaints.
                tekst = value ?? "";
                Wczytaj(tekst);
                Invalidate();
            }
        }

        private static Color TloRysunku
        {
            get { return Theme.JestCiemny ? Color.FromArgb(33, 40, 48) : Color.White; }
        }

        private static Color KolorWzoru
        {
            get { return Theme.JestCiemny ? Color.FromArgb(200, 206, 214) : Color.FromArgb(40, 40, 40); }
        }

        // Wspolrzedne trzymamy wzgledem pierwszego punktu - AutoCAD potrafi pisac
        // wspolrzedne rzedu setek tysiecy, a takie liczby w float daja szum.
        private PointF[] Punkty(string[] t, int od)
        {
            // Tokens from index 'od' are read as x y pairs; a trailing odd token is ignored and a
            // pair with either number unparsable is skipped as a whole. Example: tokens "E 100 200
            // 110 x 120 220" give pairs (100,200) and (120,220); if these are the first points,
            // they are stored as (0,0) and (20,20).
            var l = new List<PointF>();
            for (int i = od; i + 1 < t.Length; i += 2)
            {
                if (double.TryParse(t[i], NumberStyles.Float, Ci, out double x) &&
                    double.TryParse(t[i + 1], NumberStyles.Float, Ci, out double y))
                {
                    // The first valid point in the whole text becomes the reference, and every
                    // later point in any row is stored relative to it.
                    if (!maOdniesienie) { x0 = x; y0 = y; maOdniesienie = true; }
                    l.Add(new PointF((float)(x - x0), (float)(y - y0)));
                }
            }
            return l.ToArray();
        }

        private void Wczytaj(string s)
        {
            // Everything is cleared first, so rows missing from the new text leave nothing from
            // the previous one.
            boki.Clear(); kreski.Clear(); kierunek = null; wybrane.Clear();
            podBokiem = -1; klikalne = false;
            pelne = false; wzor = null; napis = null; skalaWzoru = 1;
            maOdniesienie = false;
            rysowanie = false; nowa.Clear(); kursor = null;

            // Trim removes the '\r' of CRLF line ends. Rows are chosen by their first character
            // only; unknown characters are ignored, a later 'K' replaces an earlier one, 'B' rows
            // accumulate and for the flag rows the last one wins.
            foreach (string linia in s.Split('\n'))
            {
                var l = linia.Trim();
                if (l.Length < 1) continue;
                // Only spaces separate tokens, so tab-separated numbers stay joined and fail to
                // parse.
                var t = l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                switch (l[0])
                {
                    case 'E':
                    {
                        // Bok obrysu jako lamana.
                        var p = Punkty(t, 1);
                        // Polylines with fewer than two valid points are dropped and take no side
                        // number, so side indices count only the kept sides.
                        if (p.Length > 1) boki.Add(p);
                        break;
                    }
                    case 'L':
                    {
                        // Linia juz przycieta do obrysu - nie brzeg,
                        // wiec nie wchodzi do 'boki'.
                        var p = Punkty(t, 1);
                        if (p.Length > 1) kreski.Add(p);
                        break;
                    }
                    case 'K':
                    {
                        var p = Punkty(t, 1);
                        if (p.Length > 1) kierunek = p;
                        break;
                    }
                    case 'B':
                        for (int i = 1; i < t.Length; i++)
                            if (int.TryParse(t[i], out int k)) wybrane.Add(k);
                        break;
                    case 'C':
                        // Only a token that is exactly "1" turns the flag on; a missing or
                        // different token turns it off. 'S' and 'R' follow the same rule.
                        klikalne = t.Length > 1 && t[1] == "1";
                        break;
                    case 'S':
                        pelne = t.Length > 1 && t[1] == "1";
                        break;
                    case 'R':
                        rysowanie = t.Length > 1 && t[1] == "1";
                        break;
                    case 'T':
                        // Czemu zbior nie ma konturu - wpisuje sie wtedy w okno zamiast rysunku.
                        napis = l.Length > 2 ? l.Substring(2) : "";
                        break;
                    case 'H':
                        // Plik wzoru i jego skala: H sciezka|skala|x|y.
                        var h = l.Substring(1).Trim().Split('|');
                        wzor = h[0];
                        if (h.Length > 1)
                            double.TryParse(h[1], NumberStyles.Float, Ci, out skalaWzoru);
                        if (skalaWzoru <= 0) skalaWzoru = 1;
                        // Punkt bazowy, od ktorego zaczyna sie umieszczanie wzoru.
                        poczX = poczY = 0;
                        if (h.Length > 3)
                        {
                            double.TryParse(h[2], NumberStyles.Float, Ci, out poczX);
                            double.TryParse(h[3], NumberStyles.Float, Ci, out poczY);
                        }
                        break;
                }
            }
            // With no sides there is nothing to hit, so the cursor stays default; drawing mode
            // takes precedence over clickable sides.
            Cursor = boki.Count == 0 ? Cursors.Default :
                     rysowanie ? Cursors.Cross :
                     klikalne  ? Cursors.Hand : Cursors.Default;
        }

        // Rodziny linii pierwszej definicji wzoru w pliku. Bufor jest
        // odswiezany, gdy plik zmieni czas zapisu.
        private static List<Rodzina> Wzor(string sciezka)
        {
            // Returns null for an empty or missing path or on any exception while reading, and the
            // caller then draws no pattern.
            try
            {
                if (string.IsNullOrEmpty(sciezka) || !File.Exists(sciezka)) return null;
                var czas = File.GetLastWriteTimeUtc(sciezka);
                if (wzory.TryGetValue(sciezka, out var wpis) && wpis.Item1 == czas) return wpis.Item2;

                var r = new List<Rodzina>();
                bool wDefinicji = false;
                foreach (var s in File.ReadAllLines(sciezka))
                {
                    var w = s.Trim();
                    // Text after ';' is dropped before the emptiness check, so comment-only lines
                    // are skipped.
                    int sr = w.IndexOf(';');
                    if (sr >= 0) w = w.Substring(0, sr).Trim();
                    if (w.Length == 0) continue;
                    // A '*' line is a definition header, and reaching a second one stops reading;
                    // rows that come before the first header are read as well.
                    if (w[0] == '*')
                    {
                        // Czytana jest tylko pierwsza definicja w pliku.
                        if (wDefinicji) break;
                        wDefinicji = true;
                        continue;
                    }
                    var p = w.Split(',');
                    // A row needs at least angle, x, y, dx and dy; values that fail to parse
                    // become 0. Example: "45,0,0,0,0.125,0.25,-0.125" gives Kat 45, Dy 0.125 and
                    // Kreski [0.25, -0.125]; with only five values Kreski is empty, which means a
                    // continuous line.
                    if (p.Length < 5) continue;
                    var v = new double[p.Length];
                    for (int i = 0; i < p.Length; i++)
                        double.TryParse(p[i].Trim(), NumberStyles.Float, Ci, out v[i]);
                    var k = new double[p.Length - 5];
                    Array.Copy(v, 5, k, 0, k.Length);
                    r.Add(new Rodzina { Kat = v[0], X = v[1], Y = v[2], Dx = v[3], Dy = v[4], Kreski = k });
                }
                // An empty list is cached too, so an empty file is not read again until its write
                // time changes.
                wzory[sciezka] = (czas, r);
                return r;
            }
            catch { return null; }
        }

        /// <summary>
        /// Takes absolute coordinates: x0/y0 and the range origin are subtracted before scaling.
        /// Example: Height 200, skala 2, range at (0,0), przesX 5, przesY 0 and a relative point
        /// (10,30) give X = 14+20+5 = 39 and Y = 200-14-60-0 = 126.
        /// </summary>
        private PointF Ekran(double x, double y)
        {
            // y w dol, AutoCAD od dolu.
            // zakres odjety przed skalowaniem, niezaleznie od miejsca na zrzucie.
            return new PointF(
                (float)(Margines + (x - x0 - zakres.X) * skala + przesX),
                (float)(Height - Margines - (y - y0 - zakres.Y) * skala - przesY));
        }

        private PointF E(PointF p)
        {
            // Adds the reference back to a stored relative point so it can go through Ekran.
            return Ekran(p.X + x0, p.Y + y0);
        }

        private void PrzeliczZakres()
        {
            // The fit covers the sides and the direction arrow only; 'L' lines, the pattern and
            // drawn vertices may fall outside it.
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            void Dodaj(IEnumerable<PointF> ps)
            {
                foreach (var p in ps)
                {
                    minX = Math.Min(minX, p.X); minY = Math.Min(minY, p.Y);
                    maxX = Math.Max(maxX, p.X); maxY = Math.Max(maxY, p.Y);
                }
            }
            foreach (var bok in boki) Dodaj(bok);
            if (kierunek != null) Dodaj(kierunek);
            // With no points the bounds are left inverted, and the empty range makes Rysuj and the
            // mouse handlers do nothing.
            if (minX > maxX) { zakres = RectangleF.Empty; return; }

            // The 1e-6 minimum keeps the division below finite for a single point or a purely
            // horizontal or vertical outline.
            zakres = new RectangleF(minX, minY, Math.Max(maxX - minX, 1e-6f), Math.Max(maxY - minY, 1e-6f));
            // skala dobrana tak, by cala figura miescila sie w oknie, z zachowaniem proporcji.
            float dx = Width - 2 * Margines, dy = Height - 2 * Margines;
            // Example: Width 228 and Height 128 give dx 200 and dy 100; for a 50×10 range the
            // scale is min(4, 10) = 4, so przesX is 0 and przesY is (100-40)/2 = 30, centring the
            // figure vertically.
            skala = Math.Min(dx / zakres.Width, dy / zakres.Height);
            przesX = (dx - zakres.Width * skala) / 2;
            przesY = (dy - zakres.Height * skala) / 2;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(TloRysunku);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (var p = new Pen(Theme.Border))
                g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);

            // Any exception while drawing is swallowed, leaving the background, the border and any
            // message text.
            try { Rysuj(g); } catch { }

            // Napis tylko wtedy, gdy nie trwa rysowanie linii.
            if (!string.IsNullOrEmpty(napis) && nowa.Count == 0)
                TextRenderer.DrawText(g, napis, Font,
                    new Rectangle(8, 8, Width - 16, Height - 16), Theme.TextDim,
                    TextFormatFlags.WordBreak | TextFormatFlags.HorizontalCenter |
                    TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
        }

        private void Rysuj(Graphics g)
        {
            if (boki.Count == 0) return;
            PrzeliczZakres();
            if (zakres.IsEmpty) return;

            // Obrys ze wszystkich bokow jako jeden wielokat, wypelniany Alternate.
            var pts = new List<PointF>();
            // When sides are chained end to end, skipping each side's last point avoids repeating
            // the joint with the next side's first point. Alternate fill leaves areas covered an
            // even number of times unfilled, so inner rings act as holes.
            foreach (var bok in boki)
                for (int i = 0; i < bok.Length - 1; i++)      // zamknie AddPolygon
                    pts.Add(E(bok[i]));
            using (var gp = new GraphicsPath(FillMode.Alternate))
            {
                if (pts.Count > 2) gp.AddPolygon(pts.ToArray());

                // Pelne wypelnienie - kolorem wzoru. Rysuje sie POD brzegiem,
                // zeby linia byla czytelna.
                if (pelne && pts.Count > 2)
                    using (var b = new SolidBrush(KolorWzoru))
                        g.FillPath(b, gp);

                // Wzor przyciety do obrysu.
                var w = wzor != null ? Wzor(wzor) : null;
                if (w != null && pts.Count > 2)
                {
                    // The previous clip is restored right after the pattern, so the 'L' lines,
                    // sides and arrow are drawn unclipped.
                    using (var poprzedni = g.Clip)
                    {
                        g.SetClip(gp);
                        RysujWzor(g, w);
                        g.Clip = poprzedni;
                    }
                }

                // Drawn after the pattern as a single segment from the first to the last point;
                // middle points are ignored.
                using (var pen = new Pen(KolorWzoru, 1f))
                    foreach (var k in kreski)
                        g.DrawLine(pen, E(k[0]), E(k[k.Length - 1]));
            }

            // Kierunek ukladania wzoru.
            if (kierunek != null && nowa.Count == 0)
            {
                using (var pen = new Pen(Theme.Accent, 1.5f) { DashStyle = DashStyle.Dash })
                {
                    // kierunek always has at least two points, so kp.Length - 2 is a valid index;
                    // the two barbs are 9 px long, ±0.45 rad off the reversed direction of the
                    // last segment.
                    var kp = Array.ConvertAll(kierunek, E);
                    g.DrawLines(pen, kp);
                    // grot strzalki na ostatnim punkcie
                    var a = kp[kp.Length - 2]; var b = kp[kp.Length - 1];
                    double kat = Math.Atan2(b.Y - a.Y, b.X - a.X);
                    using (var grot = new Pen(Theme.Accent, 1.5f))
                        for (int s = -1; s <= 1; s += 2)
                            g.DrawLine(grot, b, new PointF(
                                (float)(b.X - 9 * Math.Cos(kat + s * 0.45)),
                                (float)(b.Y - 9 * Math.Sin(kat + s * 0.45))));
                }
            }

            using (var pen = new Pen(Theme.Text, 1.4f))
            using (var zaznaczony = new Pen(Theme.Accent, 3.2f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            using (var najechany = new Pen(Color.FromArgb(150, Theme.Accent), 3.2f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                // Plain sides are drawn first, then the hovered side, then the selected ones, so a
                // selection stays visible over the hover.
                for (int i = 0; i < boki.Count; i++)
                    g.DrawLines(pen, Array.ConvertAll(boki[i], E));
                if (klikalne && podBokiem >= 0 && podBokiem < boki.Count)
                    g.DrawLines(najechany, Array.ConvertAll(boki[podBokiem], E));
                foreach (int k in wybrane)
                    if (k >= 0 && k < boki.Count)
                        g.DrawLines(zaznaczony, Array.ConvertAll(boki[k], E));
            }

            // Rysowana lamana z wierzcholkami i odcinkiem do kursora.
            if (nowa.Count > 0)
            {
                // nowa already holds absolute coordinates, so Ekran is used here instead of E.
                var lp = nowa.ConvertAll(p => Ekran(p.x, p.y));
                using (var pen = new Pen(Theme.Accent, 2f))
                using (var przerywana = new Pen(Theme.Accent, 1.2f) { DashStyle = DashStyle.Dot })
                using (var kropka = new SolidBrush(Theme.Accent))
                {
                    if (lp.Count > 1) g.DrawLines(pen, lp.ToArray());
                    if (kursor.HasValue && lp.Count > 0)
                        g.DrawLine(przerywana, lp[lp.Count - 1], kursor.Value);
                    foreach (var p in lp)
                        g.FillEllipse(kropka, p.X - 3, p.Y - 3, 6, 6);
                }
            }
        }

        // Przemiana odwrotna do Ekran.
        private (double x, double y) Swiat(Point m)
        {
            // Inverse of Ekran using the last paint's fit. Example: with the numbers used at
            // Ekran, pixel (39,126) gives ((39-14-5)/2 + x0, (200-14-0-126)/2 + y0) = (10+x0,
            // 30+y0).
            return (
                (m.X - Margines - przesX) / skala + zakres.X + x0,
                (Height - Margines - przesY - m.Y) / skala + zakres.Y + y0);
        }

        private void ZakonczRysowanie()
        {
            // Example: vertices (1,2) and (3.5,4) give "1.0000 2.0000 3.5000 4.0000"; with fewer
            // than two vertices the line is discarded and no event is raised.
            if (nowa.Count >= 2)
            {
                var sb = new System.Text.StringBuilder();
                foreach (var p in nowa)
                    sb.Append(p.x.ToString("F4", Ci)).Append(' ')
                      .Append(p.y.ToString("F4", Ci)).Append(' ');
                NarysowanaLinia?.Invoke(sb.ToString().Trim());
            }
            else nowa.Clear();
            kursor = null;
            Invalidate();
        }
        // Porzuca rozpoczeta linie.
        public void PrzerwijRysowanie()
        {
            // Returns early so that nothing is repainted when no line was started.
            if (nowa.Count == 0) return;
            nowa.Clear();
            kursor = null;
            Invalidate();
        }

        // Kreski wzoru liczone w prostokacie zakresu; przyciecie do obrysu
        // zalatwia Clip ustawiony przez wywolujacego.
        private void RysujWzor(Graphics g, List<Rodzina> w)
        {
            // Range bounds in absolute coordinates; zakres.Top holds the smallest Y, because
            // drawing Y grows upward.
            double minX = zakres.Left + x0, minY = zakres.Top + y0;
            double maxX = zakres.Right + x0, maxY = zakres.Bottom + y0;
            var kr = new List<(PointF, PointF)>();
            int n = 0;
            foreach (var r in w)
            {
                double da = r.Kat * Math.PI / 180.0;
                double ca = Math.Cos(da), sa = Math.Sin(da);
                // (ca, sa) is the unit direction along the lines and (rnx, rny) is the same
                // direction turned 90° counter-clockwise.
                double rnx = -sa, rny = ca;
                // Poczatek rodziny: punkt bazowy plus jej przesuniecie w skali.
                double bx = poczX + r.X * skalaWzoru, by = poczY + r.Y * skalaWzoru;
                // Przesuniecie miedzy kolejnymi liniami rodziny (Dx wzdluz, Dy w poprzek).
                double osX = (r.Dx * ca + r.Dy * rnx) * skalaWzoru;
                // The Dx part moves each line along itself, which staggers the dashes of
                // neighbouring lines.
                double osY = (r.Dx * sa + r.Dy * rny) * skalaWzoru;
                // Odstep miedzy liniami rodziny to |Dy| w skali.
                double a = Math.Abs(r.Dy) * skalaWzoru;
                // Dy of zero means every line of the family coincides, so the family is skipped.
                if (a <= 0) continue;

                // Lines less than 1.5 px apart abandon the whole pattern; setting n to
                // int.MaxValue forces the translucent fill below. Example: Dy 0.1 at pattern scale
                // 1 and skala 10 gives 1 px spacing.
                if (a * skala < MinOdstepWzoru)
                {
                    n = int.MaxValue;
                    break;
                }
                // dlugosc jednego powtorzenia wzoru kreskowego
                double dlKreski = 0;
                foreach (double k in r.Kreski) dlKreski += Math.Abs(k) * skalaWzoru;

                double mn = double.MaxValue, mx = double.MinValue;
                foreach (var s in new[] { (minX, minY), (maxX, minY), (minX, maxY), (maxX, maxY) })
                {
                    // Signed number of line steps from the base to each corner along the normal.
                    // Dividing by Dy rather than |Dy| keeps the index consistent with osX/osY, and
                    // the extra step added on each side of the range covers rounding at the edges.
                    double o = ((s.Item1 - bx) * rnx + (s.Item2 - by) * rny) / (r.Dy * skalaWzoru);
                    mn = Math.Min(mn, o); mx = Math.Max(mx, o);
                }
                for (long i = (long)Math.Floor(mn) - 1; i <= (long)Math.Ceiling(mx) + 1; i++)
                {
                    double wx = bx + i * osX, wy = by + i * osY;
                    // A family with no dashes is a continuous line: projecting the corners onto
                    // its direction gives a segment that crosses the whole range.
                    if (dlKreski <= 0 || r.Kreski.Length == 0)
                    {
                        double t1 = double.MaxValue, t2 = double.MinValue;
                        foreach (var s in new[] { (minX, minY), (maxX, minY), (minX, maxY), (maxX, maxY) })
                        {
                            double t = (s.Item1 - wx) * ca + (s.Item2 - wy) * sa;
                            t1 = Math.Min(t1, t); t2 = Math.Max(t2, t);
                        }
                        kr.Add((Ekran(wx + t1 * ca, wy + t1 * sa), Ekran(wx + t2 * ca, wy + t2 * sa)));
                        if (++n > MaxKresek) break;
                        continue;
                    }

                    double mt1 = double.MaxValue, mt2 = double.MinValue;
                    foreach (var s in new[] { (minX, minY), (maxX, minY), (minX, maxY), (maxX, maxY) })
                    {
                        double t = (s.Item1 - wx) * ca + (s.Item2 - wy) * sa;
                        mt1 = Math.Min(mt1, t); mt2 = Math.Max(mt2, t);
                    }
                    // Powtorzenia wzoru kreskowego liczone od poczatku linii 'wx'.
                    for (long s = (long)Math.Floor(mt1 / dlKreski) - 1; s <= (long)Math.Ceiling(mt2 / dlKreski); s++)
                    {
                        double ss = s * dlKreski;
                        foreach (double rozpietosc in r.Kreski)
                        {
                            double dlugosc = Math.Abs(rozpietosc) * skalaWzoru;
                            // A zero-length entry is a dot, drawn one pixel long.
                            double kreska = rozpietosc == 0 ? 1 / skala : dlugosc;
                            // Negative entries are gaps: only the position moves on.
                            if (rozpietosc >= 0)
                                kr.Add((Ekran(wx + ss * ca, wy + ss * sa),
                                        Ekran(wx + (ss + kreska) * ca, wy + (ss + kreska) * sa)));
                            ss += dlugosc;
                        }
                        // Every entry, gaps included, counts toward the limit, and the break is
                        // passed through the outer loops by the checks that follow.
                        if ((n += r.Kreski.Length) > MaxKresek) break;
                    }
                    if (n > MaxKresek) break;
                }
                if (n > MaxKresek) break;
            }

            if (n > MaxKresek)
            {
                // Za gesty wzor - zamiast kresek polprzezroczyste wypelnienie.
                using (var b = new SolidBrush(Color.FromArgb(60, KolorWzoru)))
                    g.FillRectangle(b, ClientRectangle);
                return;
            }
            using (var pen = new Pen(KolorWzoru, 1f))
                foreach (var k in kr)
                    g.DrawLine(pen, k.Item1, k.Item2);
        }

        // Najblizszy bok w promieniu TolKlik pikseli od kursora.
        private int BokPod(Point m)
        {
            // Returns the side whose nearest segment point is closest, measured in pixels. t is
            // the projection clamped to [0,1], and squared distances are compared with TolKlik² =
            // 64. Example: for segment (0,0)-(10,0), mouse (5,6) gives 36 and a hit, while (5,9)
            // gives 81 and a miss. A zero-length segment uses its start point, and on a tie the
            // earlier side is kept.
            if (!klikalne || boki.Count == 0 || zakres.IsEmpty) return -1;
            int najlepszy = -1;
            double dn = TolKlik * TolKlik;
            for (int k = 0; k < boki.Count; k++)
            {
                var bok = boki[k];
                for (int i = 0; i + 1 < bok.Length; i++)
                {
                    var a = E(bok[i]); var b = E(bok[i + 1]);
                    double dx = b.X - a.X, dy = b.Y - a.Y;
                    double dl = dx * dx + dy * dy;
                    double t = dl > 0 ? Math.Max(0, Math.Min(1, ((m.X - a.X) * dx + (m.Y - a.Y) * dy) / dl)) : 0;
                    double px = m.X - (a.X + t * dx), py = m.Y - (a.Y + t * dy);
                    double d = px * px + py * py;
                    if (d < dn) { dn = d; najlepszy = k; }
                }
            }
            return najlepszy;
        }

        /// <summary>
        /// Besides the 'R' flag, this needs a fitted figure with a positive scale from a paint,
        /// because Swiat divides by skala.
        /// </summary>
        bool MoznaRysowac => rysowanie && boki.Count > 0
                             && !zakres.IsEmpty && skala > 0;
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (MoznaRysowac)
            {
                // Before the first vertex there is nothing to follow; side hover is off while
                // drawing.
                if (nowa.Count > 0) { kursor = e.Location; Invalidate(); }
                return;
            }
            int k = BokPod(e.Location);
            if (k != podBokiem) { podBokiem = k; Invalidate(); }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (kursor.HasValue) { kursor = null; Invalidate(); }
            if (podBokiem >= 0) { podBokiem = -1; Invalidate(); }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (MoznaRysowac)
            {
                // A right click ends the line; a left click adds a vertex in absolute coordinates
                // and starts the dotted segment to the cursor.
                if (e.Button == MouseButtons.Right) ZakonczRysowanie();
                else if (e.Button == MouseButtons.Left)
                {
                    nowa.Add(Swiat(e.Location));
                    kursor = e.Location;
                    Invalidate();
                }
                return;
            }
            // Outside drawing mode only left clicks select a side.
            if (e.Button != MouseButtons.Left) return;
            int k = BokPod(e.Location);
            if (k >= 0) KlikBoku?.Invoke(k);
        }

        // Dwuklik konczy linie. Punkt dwukliku tuz obok ostatniego wierzcholka
        // nie jest dopisywany drugi raz.
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (!MoznaRysowac || e.Button != MouseButtons.Left) return;
            var p = Swiat(e.Location);
            // WinForms raises MouseClick for the first click of a double-click, which already adds
            // a vertex, so a point within 2 px of the last vertex on either axis is not added
            // again.
            if (nowa.Count == 0 ||
                Math.Abs(nowa[nowa.Count - 1].x - p.x) * skala > 2 ||
                Math.Abs(nowa[nowa.Count - 1].y - p.y) * skala > 2)
                nowa.Add(p);
            ZakonczRysowanie();
        }
    }
}
