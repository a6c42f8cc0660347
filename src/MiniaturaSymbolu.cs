using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace NORREMEX.UI
{
    /// <summary>
    /// Miniatura symbolu z <see cref="SymboleWektorowe.Bloki"/>: elementy bloku zamienione na
    /// prymitywy znaku umownego i narysowane przez <see cref="ZnakiUmowne.Rysuj"/> (wpasowanie
    /// w granice bloku, wyśrodkowanie, oś Y w górę).
    /// </summary>
    internal static class MiniaturaSymbolu
    {
        private static readonly Dictionary<int, ZnakUmowny> znaki = new Dictionary<int, ZnakUmowny>();

        /// <summary>Rysuje symbol o kodzie kod w prostokącie r, w kolorze kolor; kod bez bloku nic nie rysuje.</summary>
        public static void RysujWybor(Graphics g, Rectangle r, int kod, Color kolor)
        {
            if (!znaki.TryGetValue(kod, out ZnakUmowny z))
                znaki[kod] = z = Znak(kod);
            // Znak jest czarny, więc Rysuj maluje go kolorem „tekstu”, czyli kolor.
            ZnakiUmowne.Rysuj(g, r, z, kolor);
        }

        private static ZnakUmowny Znak(int kod)
        {
            var z = new ZnakUmowny { Kod = kod.ToString(CultureInfo.InvariantCulture), Kolor = Color.Black };
            if (!SymboleWektorowe.Bloki.TryGetValue(kod, out SymboleWektorowe.Element[] blok)) return z;
            foreach (SymboleWektorowe.Element e in blok)
                switch (e)
                {
                    // O okrąg, K koło wypełnione, L linia, A łuk (od–do, także przez 0°), T tekst, P/F wielokąt.
                    case SymboleWektorowe.Okrag o: Dodaj(z, o.Wypelniony ? "K" : "O", null, o.X, o.Y, o.R); break;
                    case SymboleWektorowe.Linia l: Dodaj(z, "L", null, l.X1, l.Y1, l.X2, l.Y2); break;
                    case SymboleWektorowe.Luk a: Dodaj(z, "A", null, a.X, a.Y, a.R, a.Od, a.Do); break;
                    case SymboleWektorowe.Tekst t: Dodaj(z, "T", t.T, t.X, t.Y, t.H); break;
                    case SymboleWektorowe.Wielokat w: Dodaj(z, w.Wypelniony ? "F" : "P", null, w.Xy); break;
                }
            return z;
        }

        private static void Dodaj(ZnakUmowny z, string litera, string tekst, params float[] liczby)
        {
            var p = new List<string> { litera };
            foreach (float v in liczby) p.Add(v.ToString("R", CultureInfo.InvariantCulture));
            if (tekst != null) p.Add(tekst);
            z.Prymitywy.Add(p.ToArray());
        }
    }
}
