/*
 * Presents AutoCAD index colours as an owner-drawn drop-down with fixed rows for ACI 1 to 7, at
 * most one extra row for a colour chosen elsewhere, and a last row that opens AutoCAD's colour
 * dialog. Both the Aci setter and a committed list choice update the current index and raise
 * AciZmieniony. Choosing the last row defers the dialog with BeginInvoke. The dialog's result then
 * either goes back through Aci or restores the previously selected row.
 */
using System;
using System.Drawing;
using Autodesk.AutoCAD.Colors;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Color = System.Drawing.Color;
using ColorDialog = Autodesk.AutoCAD.Windows.ColorDialog;

namespace NORREMEX.UI
{
    // Lista rozwijana koloru AutoCAD (ACI 1–7 + własny wybór).
    internal sealed class ColorCombo : DCombo
    {
        // Tekst ostatniej pozycji "Wybierz kolory...". Po AutoCAD: PLK → PL, reszta → EN.
        private const string WybierzPL = "Wybierz kolory...";
        private const string WybierzEN = "Select Colors...";
        private const string KolorPL = "Kolor ";
        private const string KolorEN = "Color ";
        private static string Wybierz => Polski ? WybierzPL : WybierzEN;
        /// <summary>
        /// Reads LOCALE once; any exception while querying it falls back to Polish.
        /// </summary>
        private static bool JestPolski()
        {
            try { return string.Equals(Convert.ToString(Application.GetSystemVariable("LOCALE")), "PLK", StringComparison.OrdinalIgnoreCase); }
            catch { return true; }
        }
        private static readonly string[] NazwyPL = { "", "Czerwony", "Żółty", "Zielony", "Cyjan", "Niebieski", "Karmazynowy", "Biały" };
        private static readonly string[] NazwyEN = { "", "Red", "Yellow", "Green", "Cyan", "Blue", "Magenta", "White" };
        /// <summary>
        /// Static initialisers run in textual order, so the name tables exist before this runs, and
        /// the language is decided once at type initialisation rather than per control.
        /// </summary>
        private static readonly bool Polski = JestPolski();
        // Nazwy kolorów ACI 1-7 wg aktualnego AutoCAD-a (np. "czerwony" a nie "red");
        // fallback do słownika dla starszych wersji, gdzie ColorNameForDisplay zwraca sam numer.
        private static string Nazwa(int a)
        {
            if (a >= 1 && a <= 7)
            {
                try
                {
                    string n = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, (short)a).ColorNameForDisplay;
                    // A name that is blank or starts with a digit counts as unusable, and the
                    // table below is used instead. Otherwise only the first letter is upper-cased
                    // and the rest is kept as returned.
                    if (!string.IsNullOrWhiteSpace(n) && !char.IsDigit(n[0]))
                    {
                        return char.ToUpper(n[0]) + n.Substring(1);
                    }
                }
                catch { }
                return (Polski ? NazwyPL : NazwyEN)[a];
            }
            return (Polski ? KolorPL : KolorEN) + a;
        }
        private sealed class Poz
        {
            public int Aci; public string Nazwa;
            public override string ToString() { return Nazwa; }
        }

        public event EventHandler AciZmieniony;
        private int aci = 1, ostatni;

        public ColorCombo()
        {
            for (int a = 1; a <= 7; a++) Items.Add(new Poz { Aci = a, Nazwa = Nazwa(a) });
            // Aci 0 marks the dialog row; it never matches a real colour because the Aci setter
            // rejects values below 1.
            Items.Add(new Poz { Aci = 0, Nazwa = Wybierz });
            SelectedIndex = 0;
        }

        public int Aci
        {
            get { return aci; }
            set
            {
                if (value < 1 || value > 255) return;
                aci = value;
                int i = Indeks(value);
                // The custom row always sits at index 7, just before the dialog row. With ACI 30
                // set the list is 1–7, 30, dialog; setting 40 then removes 30 (count 9 > 8) and
                // inserts 40 in its place.
                if (i < 0 && Items.Count > 8) Items.RemoveAt(7);
                if (i < 0) { Items.Insert(7, new Poz { Aci = value, Nazwa = Nazwa(value) }); i = 7; }
                SelectedIndex = ostatni = i;
                if (AciZmieniony != null) AciZmieniony(this, EventArgs.Empty);
            }
        }
        private int Indeks(int a)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (((Poz)Items[i]).Aci == a) return i;
            }
            return -1;
        }

        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            Poz it = SelectedItem as Poz;
            if (it != null)
            {
                // The dialog row returns before the base call, so base handlers do not see this
                // commit and aci stays unchanged until the dialog finishes.
                if (it.Aci == 0)
                {
                    BeginInvoke(new Action(WybierzKolor)); // po zdjęciu listy
                    return;
                }
                aci = it.Aci; ostatni = SelectedIndex;
                if (AciZmieniony != null) AciZmieniony(this, EventArgs.Empty);
            }
            base.OnSelectionChangeCommitted(e);
        }

        private void WybierzKolor()
        {
            ColorDialog dlg = new ColorDialog();
            dlg.IncludeByBlockByLayer = false;
            dlg.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, (short)aci);
            dlg.SetDialogTabs(ColorDialog.ColorTabs.ACITab); // tylko karta ACI
            if (dlg.ShowDialog() == DialogResult.OK && dlg.Color.IsByAci && dlg.Color.ColorIndex >= 1 && dlg.Color.ColorIndex <= 255)
            {
                Aci = dlg.Color.ColorIndex;
            }
            else
            {
                // Cancel or a non-ACI result reselects the last real row, since the list would
                // otherwise keep showing the dialog row. Setting SelectedIndex in code does not
                // raise SelectionChangeCommitted, so the dialog does not reopen.
                SelectedIndex = ostatni;
            }
        }

        internal static Color Rgb(int a)
        {
            int v = Autodesk.AutoCAD.Colors.EntityColor.LookUpRgb((byte)a);
            // The looked-up value is unpacked as red in bits 16–23, green in 8–15 and blue in 0–7;
            // e.g. 0xFF8000 gives the opaque colour (255, 128, 0).
            return Color.FromArgb((v >> 16) & 255, (v >> 8) & 255, v & 255);
        }

        protected override void DrawContent(DrawItemEventArgs e, Color fg)
        {
            Poz it = (Poz)Items[e.Index];
            Rectangle r = e.Bounds;
            int x = r.X + 4;
            if (it.Aci == 0)
            {
                if ((e.State & DrawItemState.ComboBoxEdit) == 0) // na liście delikatna linia oddzielająca
                {
                    using (Pen p = new Pen(Theme.Border)) e.Graphics.DrawLine(p, r.X + 2, r.Y, r.Right - 3, r.Y);
                }
            }
            else
            {
                // Swatch side is the item height minus 8, capped at 13: a 20-pixel row gives 12, a
                // 24-pixel row gives 13.
                int szer = Math.Min(r.Height - 8, 13);
                Rectangle pl = new Rectangle(x, r.Y + (r.Height - szer) / 2, szer, szer);
                using (SolidBrush b = new SolidBrush(Rgb(it.Aci))) e.Graphics.FillRectangle(b, pl);
                using (Pen p = new Pen(Theme.TextDim)) e.Graphics.DrawRectangle(p, pl);
                x = pl.Right + 6;
            }
            TextRenderer.DrawText(e.Graphics, it.Nazwa, Font, new Rectangle(x, r.Y, r.Right - x, r.Height),
                fg, TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
        }
    }
}
