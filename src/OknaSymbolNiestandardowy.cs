/*
 * Reads symbol descriptions from pipe-separated text, draws them scaled into a rectangle, and
 * builds four NuiForm windows. Czytaj turns each line into a ZnakUmowny with a colour and a list
 * of drawing primitives. Rysuj gets their bounding box from Zakres, derives one scale and offset
 * from it and draws each primitive, while NaTle adapts the colour to the theme. The forms lay out
 * controls and report clicks and double clicks through Nui.Fire under the form and control names.
 * The axis export window also counts marked axes, and the progress window turns a “done / total”
 * label into a bar fraction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>Znak umowny: kod, kategoria, rodzaj, nazwa, kolor i prymitywy rysunku.</summary>
    internal sealed class ZnakUmowny
    {
        public string Kod;
        public string Kategoria;
        public string Rodzaj;
        public string Nazwa;
        public Color Kolor;
        /// <summary>
        /// Each entry holds the letter first and its space-separated values after it; Czytaj keeps
        /// only entries with at least one value.
        /// </summary>
        public readonly List<string[]> Prymitywy = new List<string[]>();
    }

    /// <summary>Odczyt i rysowanie znaków umownych z opisu tekstowego.</summary>
    internal static class ZnakiUmowne
    {
        private static readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        /// <summary>
        /// Wiersz: kod|kategoria|rodzaj|nazwa|R,G,B|prymitywy rozdzielone średnikami;
        /// prymityw to litera i liczby rozdzielone spacjami.
        /// </summary>
        public static List<ZnakUmowny> Czytaj(string tekst)
        {
            var znaki = new List<ZnakUmowny>();
            // Null text gives an empty list. Lines are split on '\n' only; a trailing '\r' lands
            // in the last field, where Trim removes it from each primitive.
            foreach (string wiersz in (tekst ?? "").Split('\n'))
            {
                string[] pola = wiersz.Split('|');
                // Lines with fewer than six fields are skipped, and fields after the sixth are
                // ignored.
                if (pola.Length < 6) continue;
                var z = new ZnakUmowny
                {
                    Kod = pola[0].Trim(), Kategoria = pola[1], Rodzaj = pola[2], Nazwa = pola[3],
                    Kolor = Color.Black
                };
                // A colour that cannot be read, or has a component outside 0–255, leaves the
                // symbol black.
                string[] rgb = pola[4].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                int cr, cg, cb;
                // OR-ing the components and masking off the low eight bits catches every
                // out-of-range value: 300 keeps bit 0x100 and a negative value keeps its high
                // bits, so both fail.
                if (rgb.Length >= 3 && int.TryParse(rgb[0], out cr) && int.TryParse(rgb[1], out cg)
                    && int.TryParse(rgb[2], out cb) && ((cr | cg | cb) & ~0xFF) == 0)
                    z.Kolor = Color.FromArgb(cr, cg, cb);
                foreach (string p in pola[5].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] czesci = p.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (czesci.Length > 1) z.Prymitywy.Add(czesci);
                }
                // Only the code is trimmed; a blank code drops the line, and repeated codes are
                // all kept in order.
                if (z.Kod.Length > 0) znaki.Add(z);
            }
            return znaki;
        }

        /// <summary>
        /// Reads element i as an invariant-culture number; a missing or unparsable element counts
        /// as 0, so a short primitive uses the origin instead of failing.
        /// </summary>
        private static double N(string[] e, int i)
        {
            double v;
            if (i >= e.Length || !double.TryParse(e[i], NumberStyles.Float, Ci, out v)) return 0d;
            return v;
        }

        /// <summary>Czarny znak przyjmuje kolor tekstu; na ciemnym tle kolory są rozjaśniane.</summary>
        private static Color NaTle(Color c, Color tekst)
        {
            // Pure black takes the caller's text colour, and that colour is returned without any
            // theme adjustment.
            if (c.R == 0 && c.G == 0 && c.B == 0) return tekst;
            if (!Theme.JestCiemny) return c;
            return Theme.Mieszaj(c, Color.White, 0.35f);
        }

        /// <summary>
        /// Bounding box in symbol units over all primitives, with circles, discs and arcs taken as
        /// their full square x ± r, y ± r.
        /// </summary>
        private static RectangleF Zakres(ZnakUmowny z)
        {
            double x0 = double.MaxValue, y0 = double.MaxValue;
            double x1 = double.MinValue, y1 = double.MinValue;
            void Dodaj(double x, double y)
            {
                x0 = Math.Min(x0, x);
                y0 = Math.Min(y0, y);
                x1 = Math.Max(x1, x);
                y1 = Math.Max(y1, y);
            }

            foreach (string[] c in z.Prymitywy)
            {
                switch (c[0])
                {
                    case "O":
                    case "K":
                    case "A":
                        double promien = N(c, 3);
                        Dodaj(N(c, 1) - promien, N(c, 2) - promien);
                        Dodaj(N(c, 1) + promien, N(c, 2) + promien);
                        break;
                    case "T":
                        double wys = N(c, 3);
                        Dodaj(N(c, 1), N(c, 2));
                        // Text width is only estimated as height × 0.6 × 3 per word, with at least
                        // one word. Example: height 2 and two words reach 2 × 0.6 × 2 × 3 = 7.2 to
                        // the right of the anchor and 2 above it.
                        Dodaj(N(c, 1) + wys * 0.6 * Math.Max(1, c.Length - 4) * 3d, N(c, 2) + wys);
                        break;
                    default:
                        // Linia kreskowana ma po współrzędnych długości kresek – te pomija się.
                        for (int i = 1; i + 1 < c.Length && (c[0] != "D" || i < 5); i += 2)
                            Dodaj(N(c, i), N(c, i + 1));
                        break;
                }
            }

            // When no primitive added a point, the box stays inverted, and a 2 × 2 box around the
            // origin is used instead.
            if (x0 > x1) return new RectangleF(-1f, -1f, 2f, 2f);
            return new RectangleF((float)x0, (float)y0,
                (float)Math.Max(x1 - x0, 0.001), (float)Math.Max(y1 - y0, 0.001));
        }

        /// <summary>Rysuje znak wpasowany i wyśrodkowany w prostokącie.</summary>
        public static void Rysuj(Graphics g, Rectangle r, ZnakUmowny z, Color tekst)
        {
            if (z == null || z.Prymitywy.Count == 0) return;
            RectangleF b = Zakres(z);
            float margines = 2f;
            // One scale for both axes keeps proportions and fits the box inside a 2 px margin on
            // every side.
            float sk = Math.Min((r.Width - 2f * margines) / b.Width, (r.Height - 2f * margines) / b.Height);
            sk = Math.Min(sk, 30f);
            float ox = r.X + r.Width / 2f - (b.X + b.Width / 2f) * sk;
            // Symbol y grows upwards, so the centre offset is added here and P subtracts y × sk.
            // Example: box (0,0,10,10) in a 44 × 44 rectangle at the origin gives sk 4, ox 2 and
            // oy 42, so (0,0) lands at (2,42) and (10,10) at (42,2).
            float oy = r.Y + r.Height / 2f + (b.Y + b.Height / 2f) * sk;
            PointF P(double x, double y)
            {
                return new PointF((float)(ox + x * sk), (float)(oy - y * sk));
            }

            // The caller's smoothing mode is saved here and put back after the loop.
            SmoothingMode dawny = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Color kolor = NaTle(z.Kolor, tekst);
            using (Pen pioro = new Pen(kolor, 1.3f))
            using (SolidBrush pedzel = new SolidBrush(kolor))
            {
                foreach (string[] k in z.Prymitywy)
                {
                    try
                    {
                        switch (k[0])
                        {
                            case "L":
                                g.DrawLine(pioro, P(N(k, 1), N(k, 2)), P(N(k, 3), N(k, 4)));
                                break;
                            case "O":
                            {
                                PointF s = P(N(k, 1), N(k, 2));
                                float pr = (float)(N(k, 3) * sk);
                                g.DrawEllipse(pioro, s.X - pr, s.Y - pr, 2f * pr, 2f * pr);
                                break;
                            }
                            case "K":
                            {
                                PointF s = P(N(k, 1), N(k, 2));
                                // Filled discs keep a radius of at least 1.2 px, so small dots do
                                // not shrink to nothing at low scale.
                                float pr = Math.Max(1.2f, (float)(N(k, 3) * sk));
                                g.FillEllipse(pedzel, s.X - pr, s.Y - pr, 2f * pr, 2f * pr);
                                break;
                            }
                            case "A":
                            {
                                PointF s = P(N(k, 1), N(k, 2));
                                float pr = (float)(N(k, 3) * sk);
                                double poczatek = N(k, 4);
                                // Angles are degrees counterclockwise from start to end. A sweep
                                // of zero or less gets 360 added, so start 270 and end 90 give
                                // 180, and equal angles give a full circle.
                                double kat = N(k, 5) - poczatek;
                                if (kat <= 0d) kat += 360d;
                                // Both angles are negated for DrawArc because the y axis is
                                // flipped; arcs of 0.5 px radius or less are skipped.
                                if (pr > 0.5f)
                                    g.DrawArc(pioro, s.X - pr, s.Y - pr, 2f * pr, 2f * pr,
                                        (float)(-poczatek), (float)(-kat));
                                break;
                            }
                            case "F":
                            case "P":
                            case "Q":
                            {
                                var punkty = new List<PointF>();
                                // Values are read as x, y pairs. An odd last value is ignored, and
                                // fewer than two points draw nothing.
                                for (int i = 1; i + 1 < k.Length; i += 2)
                                    punkty.Add(P(N(k, i), N(k, i + 1)));
                                if (punkty.Count > 1)
                                {
                                    if (k[0] == "Q")
                                        g.DrawLines(pioro, punkty.ToArray());
                                    else
                                    {
                                        // F fills and then outlines, P only outlines the closed
                                        // shape, and Q draws open connected lines.
                                        if (k[0] == "F") g.FillPolygon(pedzel, punkty.ToArray());
                                        g.DrawPolygon(pioro, punkty.ToArray());
                                    }
                                }
                                break;
                            }
                            case "D":
                                using (Pen kreski = new Pen(kolor, 1.1f))
                                {
                                    // Dash and gap lengths come from elements 5 and 6, in pen
                                    // widths, each kept at least 0.5.
                                    kreski.DashPattern = new[]
                                    {
                                        (float)Math.Max(0.5, N(k, 5)), (float)Math.Max(0.5, N(k, 6))
                                    };
                                    g.DrawLine(kreski, P(N(k, 1), N(k, 2)), P(N(k, 3), N(k, 4)));
                                }
                                break;
                            case "T":
                            {
                                // Everything after the height is the text, rejoined with single
                                // spaces. With fewer than four elements the count is negative,
                                // string.Join throws and the catch below skips the primitive.
                                string napis = string.Join(" ", k, 4, k.Length - 4);
                                // Font height is the scaled symbol height in pixels, with a
                                // minimum of 6.
                                float wys = Math.Max(6f, (float)(N(k, 3) * sk));
                                using (Font czcionka = new Font("Arial", wys, GraphicsUnit.Pixel))
                                {
                                    PointF s = P(N(k, 1), N(k, 2));
                                    // DrawString places the top-left corner, so the text is lifted
                                    // by 1.15 × its height to sit above the anchor point.
                                    g.DrawString(napis, czcionka, pedzel, s.X, s.Y - wys * 1.15f);
                                }
                                break;
                            }
                        }
                    }
                    catch
                    {
                        // Uszkodzony prymityw pomija się, reszta znaku rysuje się dalej.
                    }
                }
            }
            g.SmoothingMode = dawny;
        }
    }

    /// <summary>
    /// Okno Form10 – opis symbolu. Obraz to <see cref="PictureBox1"/>;
    /// kliknięcie w obraz zgłasza modułowi wydarzenie OnClicked.
    /// </summary>
    internal sealed class OpisSymboluForm : NuiForm
    {
        private const string Title = "NORREMEX – Opis symbolu";
        private const int W = 620, H = 208;

        public OpisSymboluForm() : base("Form10", Title, W, H)
        {
            Frame("FrameOpis", 12, 10, 596, 188, "", false);

            DObraz obraz = Add(new DObraz { Cursor = Cursors.Hand }, "PictureBox1", 22, 20, 576, 168);
            Tips.SetToolTip(obraz, "Kliknij, aby zamknąć");
            obraz.Click += (s, e) => Nui.Fire(Name, "PictureBox1", "OnClicked");

            Stretch();
        }

        protected override bool PrzyKursorze { get { return true; } }
    }

    /// <summary>
    /// Okno Form12 – eksport osi do XML. Wskazuje się na planie linie osi
    /// literowych i liczbowych; moduł buduje przecięcia i zapisuje je do pliku.
    /// </summary>
    internal sealed class EksportOsiForm : NuiForm
    {
        private const string Title = "NORREMEX – Eksport osi";
        private const int W = 512, H = 452;

        /// <summary>Numer obrazka PictureBox oznaczający wskazaną oś.</summary>
        private const int ObrazWskazana = 200;

        private const string Podpowiedz =
            "Eksportowane są przecięcia wskazanych osi. Kliknij „wskazana”, aby usunąć oś z eksportu.";

        private static readonly string[] Litery = { "A", "B", "C", "D", "E", "F", "G", "H", "I" };
        private static readonly string[] Liczby = { "1", "2", "3", "4", "5", "6", "7", "8", "9" };

        private readonly DStanWskazania[] stany = new DStanWskazania[18];
        private readonly Label licznik;

        public EksportOsiForm() : base("Form12", Title, W, H)
        {
            var przyciski = new List<Control>();

            // Starting numbers 0 and 9 give control names TextBox1–9, GraphicButton1–9 and
            // PictureBox1–9 for letters and 10–18 for numbers.
            Kolumna("FrameLitery", 12, "Osie literowe", Litery, 0, przyciski);
            Kolumna("FrameLiczby", 260, "Osie liczbowe", Liczby, 9, przyciski);

            DLabel pod = Add(new DLabel { Zawijaj = true, AutoSize = false },
                "LabelPodpowiedz", 12, 380, 488, 18, Podpowiedz);
            pod.ForeColor = Theme.TextDim;

            licznik = Lbl("LabelLicznik", 12, 408, 200, 32, "", false);
            Button reset = Btn("TextButton2", 252, 408, 112, 32, "Resetuj osie", "Usuń wszystkie wskazane osie", false);
            Button eksport = Btn("TextButton1", 372, 408, 128, 32, "Eksportuj punkty",
                "Zapisz do pliku punkty przecięć wskazanych osi", true);

            przyciski.Add(eksport); przyciski.Add(reset);
            // Policz runs here, after licznik is assigned, so the label has its text even before
            // any state changes.
            Policz();

            Stretch();
            // Click reporting is attached after layout to every axis button, every state picture
            // and both bottom buttons; the name boxes are not reported.
            foreach (Control c in przyciski) Click(c);
        }

        /// <summary>
        /// Jedna kolumna: lista osi, każda jako trójka „TextBox + GraphicButton +
        /// PictureBox” (nazwa, wskazanie na rysunku, stan wskazania).
        /// </summary>
        private void Kolumna(string karta, int x, string tytul, string[] nazwy, int n0,
            List<Control> przyciski)
        {
            DCard grupa = Frame(karta, x, 10, 240, 362, tytul, false);
            grupa.Znak = "\uE707"; grupa.Linia = true;
            Lbl("LabelNazwa" + karta, x + 12, 40, 64, 16, "Nazwa", true);
            Lbl("LabelStan" + karta, x + 118, 40, 110, 16, "Stan", true);

            for (int i = 0; i < nazwy.Length; i++)
            {
                int n = n0 + i + 1;
                // Rows are 34 px apart from y 58, so the ninth row ends at 58 + 8 × 34 + 30 = 360,
                // inside the frame that reaches 10 + 362.
                int y = 58 + i * 34;
                DInput nazwa = Add(new DInput(), "TextBox" + n, x + 12, y, 64, 30, nazwy[i]);
                nazwa.Wyrownanie = HorizontalAlignment.Center;
                nazwa.CzcionkaPola = new Font(FontName, 11f, FontStyle.Bold);

                DButton wskaz = Btn("GraphicButton" + n, x + 80, y, 30, 30, "",
                    "Wskaż na rysunku linię osi", false);
                // The callback reads wskaz.Enabled at paint time, so enabling or disabling the
                // button recolours the icon without reassigning Ikona.
                wskaz.Ikona = (g, r, fg, tlo) =>
                {
                    Theme.RysujZnakPogrubiony(g, Rectangle.Inflate(r, 4, 4), "\uE707",
                        wskaz.Enabled ? Theme.AkcentIkony : Theme.Disabled, 11f, 0.6f);
                };

                DStanWskazania stan = Add(new DStanWskazania(), "PictureBox" + n, x + 118, y + 3, 110, 24);
                Tips.SetToolTip(stan, "Kliknij wskazaną oś, aby usunąć ją z eksportu");
                stan.ZmianaStanu += (s, e) => Policz();
                stany[n - 1] = stan;

                przyciski.Add(wskaz); przyciski.Add(stan);
            }
        }

        private void Policz()
        {
            if (licznik == null) return;      // konstruktor, zanim zdążono dodać etykietę
            int n = System.Linq.Enumerable.Count(stany, s => s != null && s.Wskazany);
            licznik.Text = "Wskazane osie: " + n + " z " + stany.Length;
            licznik.ForeColor = n >= 2 ? Theme.Text : Theme.TextDim;   // mniej niż dwie osie to za mało
        }

        internal override void PoZmianieObrazka(Control c, int numer)
        {
            DStanWskazania s = c as DStanWskazania;
            // Picture number 200 marks the axis, and any other number unmarks it; controls that
            // are not state pictures are ignored.
            if (s != null) s.Wskazany = numer == ObrazWskazana;
        }

        private void Click(Control c)
        {
            // Enabled is checked at click time, so a disabled control reports nothing.
            c.Click += (s, e) => { if (c.Enabled) Nui.Fire(Name, c.Name, "OnClicked"); };
        }
    }

    /// <summary>
    /// Okno Form13 – pasek postępu pracy modułu.
    /// Etykieta Label2 w postaci „0 / 412” ustawia ułamek paska; przy innym
    /// tekście pasek dostaje wartość -1.
    /// </summary>
    internal sealed class PostepForm : NuiForm
    {
        private const string Title = "NORREMEX – Trwa praca";
        private const int W = 440, H = 122;

        /// <summary>
        /// Finds the first “digits / digits” anywhere in the text, with spaces allowed around the
        /// slash.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex Ulamek =
            new System.Text.RegularExpressions.Regex(@"(\d+)\s*/\s*(\d+)");

        public PostepForm() : base("Form13", Title, W, H)
        {
            Frame("FramePostep", 12, 10, 416, 100, "", false);

            Label dzialanie = Lbl("Label1", 24, 22, 392, 24, "Trwa pobieranie punktów...", false);
            dzialanie.Font = new Font(FontName, 11f, FontStyle.Bold);

            DPasekPostepu pasek = Add(new DPasekPostepu(), "PasekPostepu", 24, 54, 392, 10);
            Label pozycja = Lbl("Label2", 24, 72, 392, 22, "", true);

            // Etykiety odświeżane od razu, bez czekania na kolejkę komunikatów.
            dzialanie.TextChanged += (s, e) => { if (dzialanie.IsHandleCreated) dzialanie.Refresh(); };
            pozycja.TextChanged += (s, e) =>
            {
                Match m = Ulamek.Match(pozycja.Text ?? "");
                double w;
                // Example: “37 / 412” sets 37 / 412 ≈ 0.09; text with no match or with a total of
                // 0, such as “5 / 0”, sets -1.
                pasek.Wartosc = m.Success && double.TryParse(m.Groups[2].Value, out w) && w > 0
                    ? double.Parse(m.Groups[1].Value) / w : -1;
                // Refresh is skipped before the window handle exists, since nothing is on screen
                // to paint yet.
                if (pozycja.IsHandleCreated) pozycja.Refresh();
            };
            Stretch();
        }

        /// <summary>
        /// The bar goes back to -1 each time this runs, so a previous fraction does not carry over
        /// to the next display.
        /// </summary>
        protected override void PrzyPokazaniu()
        {
            ((DPasekPostepu)Find("PasekPostepu")).Wartosc = -1;
        }
    }

    /// <summary>
    /// Okno Form11 / Form18 – lista wyników modułu odchyłek lub uczytelniania.
    /// </summary>
    internal sealed class WynikiForm : NuiForm
    {
        private const int W = 660, H = 420;

        /// <summary>
        /// Two variants, each with the window name, title, summary card title and two counter
        /// labels with their descriptions.
        /// </summary>
        private static readonly (string okno, string tytul, string nazwaStatusu,
            (string pole, string opis)[] pola)[] Odmiany =
        {
            ("Form11", "NORREMEX – Wyniki odchyłek", "Punkty do sprawdzenia",
             new[] { ("Label3", "Punkty przekraczające dopuszczalną odchyłkę"),
                     ("Label4", "Punkty bez prostopadłego obiektu") }),
            ("Form18", "NORREMEX – Wyniki uczytelniania", "Napisy do sprawdzenia",
             new[] { ("Label1", "Napisy bez wolnego miejsca"),
                     ("Label4", "Napisy z dodanym odnośnikiem") })
        };

        private const string Podpowiedz = "Dwuklik w wiersz (albo lupa) przybliża rysunek do punktu.";

        private readonly DListView lv;

        public WynikiForm(string okno) :
            base(okno, Odmiana(okno).tytul, W, H, zmiennyRozmiar: true)
        {
            var o = Odmiana(okno);

            DCard podsum = Frame("FramePodsumowanie", 12, 10, 636, 70, o.nazwaStatusu, false);
            podsum.Znak = "\uE946"; podsum.Linia = true;
            for (int i = 0; i < 2; i++)
            {
                // The two counters sit side by side at x 24 and 336.
                int x = 24 + i * 312;
                Label licz = Lbl(o.pola[i].pole, x, 40, 44, 28, "0", false);
                licz.Font = new Font(FontName, 15f, FontStyle.Bold);
                licz.TextAlign = ContentAlignment.MiddleLeft;
                licz.ForeColor = Theme.TextDim;
                // A counter reading 0 or blank stays dim, and any other text turns it Theme.Usun.
                licz.TextChanged += (s, e) => licz.ForeColor = licz.Text.Trim() == "0" || licz.Text.Trim() == ""
                    ? Theme.TextDim : Theme.Usun;
                Lbl("LabelOpis" + i, x + 48, 40, 252, 28, o.pola[i].opis, true);
            }

            DCard lista = Frame("FrameLista", 12, 88, 636, 276, "Lista", false);
            lista.Linia = true;
            lv = Add(new DListView { FullRowSelect = true, MultiSelect = false, HideSelection = false,
                HeaderStyle = ColumnHeaderStyle.Nonclickable }, "ListView1", 24, 118, 612, 234);
            // Lupa działa jak dwuklik: wydarzenie dostaje numer wiersza i kolumnę 0.
            lv.DodajAkcje("\uE71E", Theme.Link,
                w => Nui.Fire(Name, "ListView1", "OnDblClicked", true, w, 0));
            lv.MouseDoubleClick += (s, e) =>
            {
                ListViewHitTestInfo h = lv.HitTest(e.Location);
                // Double clicks on empty space are ignored, and so are those where lv.NaAkcji
                // reports the point, leaving that spot to the action registered above.
                if (h.Item == null || lv.NaAkcji(e.Location)) return;
                // The column index is the hit subitem's position; without a subitem, column 0 is
                // sent.
                int k = h.SubItem == null ? 0 : h.Item.SubItems.IndexOf(h.SubItem);
                Nui.Fire(Name, "ListView1", "OnDblClicked", true, h.Item.Index, k);
            };

            Label pod = Lbl("LabelPodpowiedz", 12, 376, 520, 32, Podpowiedz, true);
            Button zatw = Btn("TextButton1", 548, 376, 100, 32, "OK", null, true);
            Zatwierdz = Anuluj = zatw;
            zatw.Click += (s, e) => { if (zatw.Enabled) Nui.Fire(Name, zatw.Name, "OnClicked"); };

            Stretch(new Control[] { lista, lv }, pod, zatw);
        }

        private static (string okno, string tytul, string nazwaStatusu, (string pole, string opis)[] pola) Odmiana(string okno)
        {
            foreach (var o in Odmiany) if (o.okno == okno) return o;
            // An unknown window name falls back to the Form11 variant.
            return Odmiany[0];
        }

        protected override void PrzyPokazaniu()
        {
            // Each time this runs, the rows are cleared between lv.Paczka and lv.ZglosZmiane, in
            // that order.
            lv.Paczka();
            lv.Items.Clear();
            lv.ZglosZmiane();
        }
    }
}
