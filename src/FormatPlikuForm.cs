/*
 * Builds a dialog that describes an ASCII point file. Five rows map Nazwa, X, Y, Z and Kod to
 * column numbers with spin controls, a radio group picks the separator, and a memo holds sample
 * data. Each edit of the memo runs a detection pass over up to 500 non-empty lines that guesses
 * the separator and the column order. When it succeeds, it writes the guesses back into the
 * radios, the custom separator box, the spins, their number fields and the preview frame title.
 * Spin changes and clicks on enabled OK/Cancel buttons are forwarded through Nui.Fire under this
 * form's name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>Kreator formatu pliku ASCII (SpinButton1..5, OptionButton1..3, TextBox3..7).</summary>
    internal sealed class FormatPlikuForm : NuiForm
    {
        private const int W = 560, H = 388;
        private const string TytulPodgladu = "Podgląd danych";
        private const int WykrywanieWierszy = 500;      // ilość wierszy brana do wykrycia
        private const double ProgLiczbowy = 0.6;        // udział liczb w kolumnie, by uznać ją za liczbową

        /// <summary>
        /// Row order sets the on-screen order and the index i used for layout and default column
        /// numbers. The spin names do not follow that order: X uses SpinButton3 and Y uses
        /// SpinButton2.
        /// </summary>
        private static readonly (string spin, string pole, string klucz)[] Wiersze =
        {
            ("SpinButton1", "TextBox3", "Nazwa"),
            ("SpinButton3", "TextBox5", "X"),
            ("SpinButton2", "TextBox4", "Y"),
            ("SpinButton4", "TextBox6", "Z"),
            ("SpinButton5", "TextBox7", "Kod"),
        };

        /// <summary>
        /// Order matters for detection: separators are tried top to bottom, and only a strictly
        /// better score replaces an earlier one, so on a tie Tab wins over ';', ',' and space.
        /// </summary>
        private static readonly (char sep, string nazwa)[] Separatory =
        {
            ('\t', "Tab"),
            (';', "średnik"),
            (',', "przecinek"),
            (' ', "spacja"),
        };

        private readonly DCard kPodglad;
        private readonly DMemo podglad;

        public FormatPlikuForm(string nazwa, string tytul) : base(nazwa, tytul, W, H, false, 12)
        {
            // ---- Kolejność danych ----------------------------------------
            Frame("FrameKolejnosc", 12, 10, 200, 216, "Kolejność danych");
            for (int i = 0; i < Wiersze.Length; i++)
            {
                var (spin, pole, klucz) = Wiersze[i];
                int y = 40 + i * 36;
                Lbl("Label" + klucz, 24, y, 70, 28, klucz);
                // Read-only mirror of the spin value, starting at i + 1, so the default mapping is
                // Nazwa=1, X=2, Y=3, Z=4, Kod=5.
                var nr = Add(new DInput { ReadOnly = true }, pole, 100, y, 60, 28, (i + 1).ToString());
                nr.Wyrownanie = HorizontalAlignment.Center;
                nr.CzcionkaPola = new Font(FontName, 11, FontStyle.Bold);
                var kol = Add(new DSpin { Value = i + 1 }, spin, 164, y, 36, 28, null);
                // Keeps the visible number in step with the spin and forwards the change under the
                // spin's own name.
                kol.Zmiana += (v, d) =>
                {
                    nr.Text = v.ToString();
                    Nui.Fire(Name, spin, "OnChanged", true, v, d);
                };
            }

            // ---- Separator --------------------------------------------------
            var kSep = Frame("FrameSeparator", 12, 234, 200, 100, "Separator");
            Add(new DRadio { Checked = true, First = true }, "OptionButton1", 24, 264, 58, 28, "Spacja");
            Add(new DRadio(), "OptionButton2", 82, 264, 58, 28, "Tab");
            var ob3 = Add(new DRadio { Last = true }, "OptionButton3", 140, 264, 60, 28, "Inny");
            var sepWlasny = Add(new DInput(), "TextBox1", 24, 298, 176, 26);
            Tips.SetToolTip(sepWlasny, "Separator „Inny” - np. ; lub ,");

            // ---- Podgląd ---------------------------------------------------
            kPodglad = Frame("FramePodglad", 220, 10, 328, 324, TytulPodgladu);
            podglad = Add(new DMemo(), "TextBox2", 232, 40, 304, 282);

            // ---- Dolny pasek -----------------------------------------------
            var anuluj = Btn("TextButton4", 340, 344, 100, 32, "Anuluj");
            var ok = Btn("TextButton3", 448, 344, 100, 32, "OK", null, true);
            Zatwierdz = ok; Anuluj = anuluj;

            Zapamietuj(Find("OptionButton1"), Find("OptionButton2"), Find("OptionButton3"), sepWlasny);
            Stretch();
            var pasInny = UkrywanyPas(296, 326, kSep);
            ob3.CheckedChanged += (s, e) => PokazPas(pasInny, ob3.Checked);
            // Called once here so the custom separator strip starts in the state of OptionButton3,
            // before any CheckedChanged event has fired.
            PokazPas(pasInny, ob3.Checked);
            Click(ok);
            Click(anuluj);

            // Detection is driven only by preview text changes; a separator or spin the user sets
            // by hand stays until the next edit of the preview.
            podglad.TextChanged += (s, e) => WykryjFormat();
        }

        private void UstawTytul(string t)
        {
            kPodglad.Text = t;
            // Forces the frame to repaint so the new caption shows at once.
            kPodglad.Invalidate();
        }

        /// <summary>Automatyczne wykrycie separatora i kolejności danych w podglądzie.</summary>
        private void WykryjFormat()
        {
            var wyn = Wykryj(podglad.Text);
            // A blank preview restores the plain caption; any other failed detection keeps all
            // current settings and only changes the caption.
            if (wyn is null) { UstawTytul(podglad.Text.Trim().Length == 0 ? TytulPodgladu : "Podgląd danych · nie rozpoznano formatu"); return; }
            var (sep, kol, liczba) = wyn.Value;
            ((RadioButton)Find("OptionButton1")).Checked = sep == ' ';
            ((RadioButton)Find("OptionButton2")).Checked = sep == '\t';
            ((RadioButton)Find("OptionButton3")).Checked = sep != ' ' && sep != '\t';
            // TextBox1 is filled only for separators other than space and Tab, so for those two it
            // keeps its previous text.
            if (sep != ' ' && sep != '\t') Find("TextBox1").Text = sep.ToString();
            foreach (var (spin, pole, klucz) in Wiersze)
            {
                var s = (DSpin)Find(spin);
                // kol holds 1-based column numbers from 1 to 5, because Wykryj returns null
                // whenever any entry would be 0.
                s.Value = kol[klucz];
                Find(pole).Text = s.Value.ToString();
            }
            // sep always comes from Separatory, so First finds a match.
            var wSep = Separatory.First(s => s.sep == sep).nazwa;
            UstawTytul($"{TytulPodgladu} · wykryto: {wSep}, {liczba} kol.");
        }

        /// <summary>Automatyczne wykrycie separatora i kolejności kolumn w podglądzie:
        /// - separator = ten, przy którym największy udział wierszy ma najczęstszą
        ///   liczbę pól (min. 2, w tym min. 2 kolumny liczbowe);
        /// - X, Y, Z = kolejne kolumny liczbowe za nazwą, X i Y rozróżniane
        ///   wg zakresów PL-2000;
        /// - kod = pierwsza nieliczbowa kolumna za współrzędnymi.</summary>
        private static (char sep, Dictionary<string, int> kol, int liczba)? Wykryj(string tresc)
        {
            // Lines are split on '\n' and trimmed of spaces and '\r', so both LF and CRLF input
            // work; empty lines are dropped before the 500-line cap.
            var wiersze = tresc.Split('\n')
                .Select(l => l.Trim(' ', '\r')).Where(l => l.Length > 0).Take(WykrywanieWierszy).ToList();
            if (wiersze.Count == 0) return null;

            var najSep = '\0'; double najWynik = 0;
            int najLicz = 0; List<string[]> najPola = null;
            foreach (var (sep, _) in Separatory)
            {
                var pola = wiersze.Select(l => l.Split(sep)).ToList();
                // For each separator, the most common field count is taken, with ties going to the
                // larger count. Score example: 8 of 10 lines with 4 fields gives 0.8.
                var wG = pola.GroupBy(p => p.Length)
                    .OrderByDescending(g => g.Count()).ThenByDescending(g => g.Key).First();
                if (wG.Key < 2) continue;                      // co najmniej 2 kolumny
                var zgodne = wG.ToList();
                int liczyc = Enumerable.Range(0, wG.Key).Count(c => Liczbowa(zgodne, c));
                if (liczyc < 2) continue;
                // Only lines with the dominant field count are scored and used later; lines with
                // any other count are ignored.
                double wynik = (double)zgodne.Count / pola.Count;
                if (wynik > najWynik) { najWynik = wynik; najSep = sep; najPola = zgodne; najLicz = wG.Key; }
            }
            if (najPola is null) return null;

            var licz = Enumerable.Range(0, najLicz).Select(c => Liczbowa(najPola, c)).ToArray();
            int ck;
            // A numeric first column counts as the name column (ck = 0) if no row's first field
            // has a '.' and two or more numeric columns follow. It also counts if three or more
            // numeric columns follow and its values do not all fall in one PL-2000 range.
            // Otherwise ck = -1, meaning there is no name column and column 0 holds data.
            if (licz[0])
            {
                bool BezKropki() => najPola.All(p => p[0].IndexOf('.') < 0);
                ck = BezKropki() && Enumerable.Skip(licz, 1).Count(b => b) >= 2
                     ? 0
                     : Enumerable.Skip(licz, 1).Count(b => b) >= 3 && !WspolrzednaPL2000(najPola, 0)
                         ? 0
                         : -1;
            }
            else ck = 0;

            var dane = Enumerable.Range(ck + 1, najLicz - ck - 1).Where(c => licz[c]).ToList();
            if (dane.Count < 2) return null;
            int kx = dane[0], ky = dane[1];
            // Example: with X column 7400000 and Y column 5500000, the first value fits only the Y
            // zone pattern and the second fits both, so the pair is swapped.
            if (ZamienXY(najPola, kx, ky)) (kx, ky) = (ky, kx);
            int kz = dane.Count > 2 ? dane[2] : -1;
            int ostatniaWsp = Math.Max(Math.Max(kx, ky), kz);
            // Kod is the first non-numeric column after the last coordinate. Failing that, it is
            // the column right after the coordinates, whether numeric or not.
            int kkod = Enumerable.Range(ostatniaWsp + 1, najLicz - ostatniaWsp - 1)
                .Where(c => !licz[c]).DefaultIfEmpty(-1).First();
            if (kkod < 0 && ostatniaWsp + 1 < najLicz) kkod = ostatniaWsp + 1;
            if (ck < 0 && kkod < 0)
                kkod = Enumerable.Range(0, najLicz).Where(c => !licz[c]).DefaultIfEmpty(-1).First();

            var kol = new Dictionary<string, int>
            { ["Nazwa"] = ck, ["X"] = kx, ["Y"] = ky, ["Z"] = kz, ["Kod"] = kkod };
            // The form offers only five column positions, so X or Y beyond the fifth column cannot
            // be shown.
            if (kx >= 5 || ky >= 5) return null;
            foreach (var k in kol.Keys.ToList())        // numeracja kolumn od 1
                kol[k] = kol[k] >= 0 && kol[k] < 5 ? kol[k] + 1 : 0;
            // Unfilled roles take free positions in this order: first positions past the last real
            // column, then any unused of 1 to 5. Example: with 3 columns mapped to X=1, Y=2 and
            // Z=3, free positions are 4 and 5, which go to Kod and then Nazwa.
            var wolne = Enumerable.Range(najLicz + 1, Math.Max(0, 5 - najLicz))
                .Concat(Enumerable.Range(1, 5)).Distinct().Where(c => !kol.Values.Contains(c)).ToList();
            foreach (var k in new[] { "Z", "Kod", "Nazwa" })
                if (kol[k] == 0 && wolne.Count > 0) { kol[k] = wolne[0]; wolne.RemoveAt(0); }
            if (kol.Values.Any(c => c == 0)) return null;
            return (najSep, kol, najLicz);
        }

        private static bool Liczba(string s) => s.Length > 0
            && double.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _);

        private static bool Liczbowa(List<string[]> pola, int c)
        {
            int n = 0, l = 0;
            foreach (var p in pola)
                if (p[c].Length > 0) { n++; if (Liczba(p[c])) l++; }
            // Empty cells, such as those from repeated spaces, do not count. Example: 6 numbers
            // among 10 non-empty cells meets the 0.6 threshold.
            return n > 0 && l >= ProgLiczbowy * n;
        }

        /// <summary>
        /// Absolute values are returned, so a sign does not affect the PL-2000 range checks.
        /// </summary>
        private static List<double> Wartosci(List<string[]> pola, int c) =>
            pola.Select(p => Liczba(p[c])
                ? Math.Abs(double.Parse(p[c], CultureInfo.InvariantCulture))
                : double.NaN).Where(v => !double.IsNaN(v)).ToList();

        // PL-2000: Y = strefa (5-8) * 1 000 000 + od 300 000 do 700 000;
        // X = od 5 400 000 do 6 100 000
        private static bool JakY(double v)
        {
            // Example: 7450000 gives zone 7 and remainder 450000, which fits. 6200000 gives zone 6
            // and remainder 200000, which does not.
            int strefa = (int)(v / 1_000_000);
            double pozostaly = v - strefa * 1_000_000;
            return strefa >= 5 && strefa <= 8 && pozostaly >= 300000 && pozostaly <= 700000;
        }

        private static bool JakX(double v) => v >= 5_400_000 && v <= 6_100_000;

        /// <summary>
        /// Values that fit both the X and Y ranges (for example 5500000) make neither test true, so
        /// ambiguous columns never force a swap.
        /// </summary>
        private static bool NaPewnoY(List<double> w) =>
            w.Any() && w.All(JakY) && !w.All(JakX);
        private static bool NaPewnoX(List<double> w) =>
            w.Any() && w.All(JakX) && !w.All(JakY);

        private static bool WspolrzednaPL2000(List<string[]> pola, int c)
        {
            var w = Wartosci(pola, c);
            return w.Count > 0 && (w.All(JakX) || w.All(JakY));
        }

        /// <summary>Sprawdza, czy kolumny X i Y (wg wartości w wierszach podglądu)
        /// to w rzeczywistości Y i X.</summary>
        private static bool ZamienXY(List<string[]> pola, int c1, int c2)
        {
            List<double> wartosciKolumny(int c) => Wartosci(pola, c);
            // Swaps only with positive evidence for either column and none against the other. If
            // both columns are ambiguous, the order stays as found.
            return (NaPewnoY(wartosciKolumny(c1)) || NaPewnoX(wartosciKolumny(c2))) && !NaPewnoX(wartosciKolumny(c1)) && !NaPewnoY(wartosciKolumny(c2));
        }

        private void Click(Control c)
        {
            c.Click += (s, e) =>
            {
                // Disabled buttons do not forward the click.
                if (c.Enabled) Nui.Fire(Name, c.Name, "OnClicked", true);
            };
        }
    }
}
