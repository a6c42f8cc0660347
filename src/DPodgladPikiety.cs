using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>
    /// Podgląd pikiety w oknie importu: punkt, jego symbol i opisy (nazwa, rzędna, kod) wysokości
    /// WysTekstu w skali rysunku, w kolorze importu.
    /// </summary>
    internal class DPodgladPikiety : Control
    {
        /// <summary>Skala podglądu: pikseli (96 DPI) na jednostkę rysunku; symbol zajmuje jedną jednostkę.</summary>
        private const int Skala = 40;

        public int Symbol { get; set; } = 1000;
        public string Nazwa { get; set; }
        public string H { get; set; }
        public string Kod { get; set; }
        public bool PokazNazwe { get; set; }
        public bool PokazH { get; set; }
        public bool PokazKod { get; set; }
        public double WysTekstu { get; set; }
        public int Dokladnosc { get; set; }
        public Color Kolor { get; set; }

        public DPodgladPikiety()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Theme.Box(g, new Rectangle(0, 0, Width - 1, Height - 1), Theme.Px(this, 6), Theme.Input, Theme.Border);
            float k = Theme.Px(this, Skala);
            // Punkt w lewej części podglądu, opisy na prawo od symbolu.
            int px = Width / 3, py = Height / 2, bok = (int)k;
            MiniaturaSymbolu.RysujWybor(g, new Rectangle(px - bok / 2, py - bok / 2, bok, bok), Symbol, Kolor);
            using (var pedzel = new SolidBrush(Kolor))
            {
                float r = Theme.Px(this, 2);
                g.FillEllipse(pedzel, px - r, py - r, 2 * r, 2 * r);
                var napisy = new List<string>();
                if (PokazNazwe) napisy.Add(Nazwa);
                if (PokazH)
                    napisy.Add(double.TryParse(H, NumberStyles.Float, CultureInfo.InvariantCulture, out double h)
                        ? h.ToString("F" + Dokladnosc, CultureInfo.InvariantCulture) : H);
                if (PokazKod) napisy.Add(Kod);
                // Wysokość tekstu w skali rysunku; zero (pole nieczytelne) nie rysuje opisów.
                float wys = (float)Math.Min(WysTekstu * k, Height);
                if (napisy.Count == 0 || wys < 1f) return;
                float y = py - napisy.Count * wys * 1.2f / 2f;
                using (var f = new Font(NuiForm.FontName, wys, GraphicsUnit.Pixel))
                    foreach (string s in napisy)
                    {
                        g.DrawString(s, f, pedzel, px + bok / 2f, y);
                        y += wys * 1.2f;
                    }
            }
        }
    }
}
