/*
 * Lists the active drawing's layers in an owner-drawn drop-down, each row showing on/off, frozen
 * and locked icons, a colour swatch and the name. Every time the list opens, Odswiez reads the
 * layer table in an open/close transaction and hands the result to Ustaw. Ustaw sorts the layers,
 * refills the items, restores the previous selection by name and widens the drop-down. DrawContent
 * lays the three state columns out at a fixed width so the icons line up across rows, and draws
 * the frozen state as a star from Snieg rather than a font glyph.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace NORREMEX.UI
{
    // Lista rozwijana warstw rysunku: przy kazdej warstwie ikony stanu
    // (MDL2: E82F zarowka, E706 slonce, E72E klodka, E785 odblokowana; zamrozenie = sniezynka),
    // probka koloru i nazwa.
    // Zaczytanie z AutoCAD: Odswiez(); Ustaw(...) dostarcza dane.
    internal class DComboWarstw : DCombo
    {
        private static readonly string ZnWlaczona = ((char)0xE82f).ToString();
        private static readonly string ZnSlonce = ((char)0xE706).ToString();
        private static readonly string ZnZablokowana = ((char)0xE72e).ToString();
        private static readonly string ZnOdblokowana = ((char)0xE785).ToString();
        /// <summary>
        /// Fixed tints for the lit bulb, the sun (thawed) and the snow star (frozen); unlike the
        /// other icon colours they do not come from Theme.
        /// </summary>
        private static readonly Color KolorZarowki = Color.FromArgb(0xf5, 0xc5, 0x18);
        private static readonly Color KolorSlonca = Color.FromArgb(0xf0, 0xaa, 0x28);
        private static readonly Color KolorSniegu = Color.FromArgb(0x5a, 0xaa, 0xf0);

        /// <summary>
        /// Snapshot of one layer's state; ToString returns the name, which Ustaw uses to find the
        /// previously selected row.
        /// </summary>
        internal sealed class Warstwa
        {
            public string Nazwa;
            public bool Wylaczona;
            public bool Zamrozona;
            public bool Zablokowana;
            public Color Kolor;
            public override string ToString() { return Nazwa; }
        }

        // Aktualne warstwy rysunku (API AutoCAD: LayerTable + LayerTableRecord:
        // IsOff/IsFrozen/IsLocked, Color.ColorValue); zero-doc → brak zmian.
        internal void Odswiez()
        {
            List<Warstwa> wyniki = new List<Warstwa>();
            // Any exception while reading the table returns before Ustaw, so a failed read leaves
            // the previous list in place rather than emptying it.
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc == null) return;
                using (OpenCloseTransaction tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                {
                    LayerTable lt = (LayerTable)tr.GetObject(doc.Database.LayerTableId, OpenMode.ForRead);
                    foreach (ObjectId id in lt)
                    {
                        LayerTableRecord warstwa = (LayerTableRecord)tr.GetObject(id, OpenMode.ForRead);
                        if (warstwa.IsErased) continue;
                        Color kol = Color.White;
                        // If the layer colour cannot be turned into an RGB value the swatch falls
                        // back to white; FromArgb(255, ...) below forces full opacity.
                        try { kol = warstwa.Color.ColorValue; } catch { }
                        wyniki.Add(new Warstwa { Nazwa = warstwa.Name, Wylaczona = warstwa.IsOff, Zamrozona = warstwa.IsFrozen,
                            Zablokowana = warstwa.IsLocked, Kolor = Color.FromArgb(255, kol) });
                    }
                    tr.Commit();
                }
            }
            catch { return; }
            Ustaw(wyniki);
        }

        // Podmiana listy (sortowanie jak AutoCAD: alfabetycznie wg nazwy),
        // zachowuje zaznaczenie po nazwie i poszerza liste by nazwy sie zmiescily.
        internal void Ustaw(List<Warstwa> warstwy)
        {
            // Sorts the caller's list in place, case-insensitively in the current culture, so the
            // index found below refers to the sorted order.
            warstwy.Sort((a, b) => string.Compare(a.Nazwa, b.Nazwa, StringComparison.CurrentCultureIgnoreCase));
            string wybrana = SelectedIndex >= 0 ? Items[SelectedIndex].ToString() : null;
            BeginUpdate();
            Items.Clear();
            Items.AddRange(warstwy.ToArray());
            EndUpdate();
            // Matching is ordinal and case-insensitive; if the layer no longer exists FindIndex
            // yields -1, which clears the selection.
            if (wybrana != null) SelectedIndex = warstwy.FindIndex(w => string.Equals(w.Nazwa, wybrana, StringComparison.OrdinalIgnoreCase));
            int szer = Width;
            // Each name is measured and Theme.Px(this, 96) is added for the icons and swatch; the
            // result never falls below the control's own width.
            foreach (Warstwa w in warstwy) szer = Math.Max(szer, Theme.Px(this, 96) + TextRenderer.MeasureText(w.Nazwa, Font).Width);
            DropDownWidth = Math.Min(szer, Theme.Px(this, 480)); // poszerzona lista
        }

        protected override void OnDropDown(EventArgs e)
        {
            Odswiez();
            base.OnDropDown(e);
        }

        protected override void DrawContent(DrawItemEventArgs e, Color fg)
        {
            Warstwa w = Items[e.Index] as Warstwa;
            if (w == null) { base.DrawContent(e, fg); return; }
            Graphics g = e.Graphics;
            Rectangle r = e.Bounds;
            // trzy pola stanu: glyph/znak wyrównane kolumnami o stałej szerokości Px(18).
            int szerPola = Theme.Px(this, 18);
            int x = r.X + Theme.Px(this, 4);
            int cy = r.Y + r.Height / 2;
            // kolejne pole stanu; przesuwa x za pole
            Rectangle Pole()
            {
                // Each call returns the next square column of side szerPola, vertically centred on
                // the row, and advances x by that side plus Theme.Px(this, 2), so the three calls
                // below fill three columns in order.
                Rectangle rect = new Rectangle(x, cy - szerPola / 2, szerPola, szerPola);
                x += szerPola + Theme.Px(this, 2);
                return rect;
            }
            using (Font fIkona = new Font("Segoe MDL2 Assets", 9.0f))
            {
                // Stan wlaczona/wylaczona = glyph (zarowka): wlaczona = zolta, wylaczona = wyszarzona.
                RysujStan(g, Pole(), ZnWlaczona, fIkona, w.Wylaczona ? Theme.Disabled : KolorZarowki);
                // Stan zamrozony to jeden znak: slonce = odmrozona, snieg = zamrozona; kolumna zawsze ta sama w kazdym itemie.
                Rectangle pole2 = Pole();
                if (w.Zamrozona) Snieg(g, pole2, KolorSniegu);
                else RysujStan(g, pole2, ZnSlonce, fIkona, KolorSlonca);
                // Stan zablokowana/odblokowana = glyph (kłódka) w stałej kolumnie.
                RysujStan(g, Pole(), w.Zablokowana ? ZnZablokowana : ZnOdblokowana, fIkona, w.Zablokowana ? fg : Theme.TextDim);
            }
            int bokProbki = Theme.Px(this, 11);
            Rectangle plKoloru = new Rectangle(x + Theme.Px(this, 2), cy - bokProbki / 2, bokProbki, bokProbki);
            using (SolidBrush b = new SolidBrush(w.Kolor)) g.FillRectangle(b, plKoloru);
            using (Pen p = new Pen(Theme.Border)) g.DrawRectangle(p, plKoloru);
            x = plKoloru.Right + Theme.Px(this, 7);
            // Math.Max(1, ...) keeps the text rectangle's width positive when the row is narrower
            // than the icons and swatch.
            TextRenderer.DrawText(g, w.Nazwa, Font, new Rectangle(x, r.Y, Math.Max(1, r.Right - x), r.Height),
                fg, TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
        }

        // Znak wysrodkowany w polu stanu.
        private static void RysujStan(Graphics g, Rectangle r, string znak, Font f, Color c)
        {
            TextRenderer.DrawText(g, znak, f, r, c,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }

        // Snieg to spojny symbol (gwiazdka szesciopromienna), nie nierowna MDL2 snieznynka.
        private static void Snieg(Graphics g, Rectangle r, Color c)
        {
            // The smoothing mode is saved and restored so that antialiasing turned on here does
            // not carry over to later drawing on the same Graphics.
            System.Drawing.Drawing2D.SmoothingMode stary = g.SmoothingMode;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            float cx = r.X + r.Width / 2f, cy = r.Y + r.Height / 2f;
            // Each spoke reaches 0.36 of the cell width from the centre and each branch is 0.38 of
            // a spoke. For an 18-pixel cell that is about 6.5 and 2.5 pixels, with a pen width of
            // 18/14 ≈ 1.29.
            float len = r.Width * 0.36f;
            float z = len * 0.38f;
            using (Pen p = new Pen(c, Math.Max(1f, r.Width / 14f)) { StartCap = System.Drawing.Drawing2D.LineCap.Round, EndCap = System.Drawing.Drawing2D.LineCap.Round })
            {
                for (int k = 0; k < 3; k++)
                {
                    // Three lines through the centre at 90°, 150° and 210° make six spokes 60°
                    // apart.
                    double kat = Math.PI / 3.0 * k + Math.PI / 2.0; // spojna postawa: promien pionowy
                    float dx = (float)Math.Cos(kat) * len, dy = (float)Math.Sin(kat) * len;
                    g.DrawLine(p, cx - dx, cy - dy, cx + dx, cy + dy);
                    for (int s = -1; s <= 1; s += 2) // galazki na obu koncach, rozchylone
                    {
                        // Branch pairs start 70% of the way along each half of the spoke and splay
                        // ±0.7 rad from the outward direction. Adding π when s is -1 makes the
                        // branches on the opposite half also point away from the centre.
                        float px = cx + s * dx * 0.7f, py = cy + s * dy * 0.7f;
                        double a = kat + (s < 0 ? Math.PI : 0.0);
                        g.DrawLine(p, px, py, px + (float)Math.Cos(a + 0.7) * z, py + (float)Math.Sin(a + 0.7) * z);
                        g.DrawLine(p, px, py, px + (float)Math.Cos(a - 0.7) * z, py + (float)Math.Sin(a - 0.7) * z);
                    }
                }
            }
            g.SmoothingMode = stary;
        }
    }
}
