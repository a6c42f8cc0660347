/*
 * Up/down number picker: a press in the upper half adds one and a press in the lower half
 * subtracts one, clamped to Min..Max. Only a real change raises Zmiana. Mouse moves keep najechana
 * on the half under the pointer, and OnPaint reads it to highlight that half.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    // Wlasny przelacznik liczby w gore/w dol: gorna polowa zwieksza, dolna
    // zmniejsza wartosc w zakresie Min..Max. Strzalki rysowane wektorowo,
    // najechana polowa dostaje podswietlenie.
    internal class DSpin : Control
    {
        int najechana;        // -1 dol, 1 gora, 0 poza
        int wartosc = 1;

        /// <summary>
        /// These are plain fields, so changing them does not re-clamp the current value. With Min
        /// above Max, every clamp below yields Min.
        /// </summary>
        public int Min = 1;
        public int Max = 5;

        // (ustawiona wartosc, kierunek zmiany +/-1)
        public event Action<int, int> Zmiana;

        public DSpin()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
        }

        public int Value
        {
            get { return wartosc; }
            // Clamps and repaints but raises no Zmiana; only a mouse press does.
            set { wartosc = Math.Max(Min, Math.Min(Max, value)); Invalidate(); }
        }

        /// <summary>
        /// Rows above Height/2 count as the upper half (+1) and all others as the lower half (-1).
        /// With Height 21, rows 0-9 are upper and rows 10-20 are lower.
        /// </summary>
        int Polowa(Point p) { return p.Y < Height / 2 ? 1 : -1; }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int n = Polowa(e.Location);
            // Repaints only when the hovered half changes, not on every move.
            if (n != najechana) { najechana = n; Invalidate(); }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            najechana = 0;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left || !Enabled) return;
            int zmiana = Polowa(e.Location);
            int nowa = Math.Max(Min, Math.Min(Max, wartosc + zmiana));
            // At a limit the step clamps back to the same value, for example 5 with Max 5 pressed
            // on top, so the method returns without an event.
            if (nowa == wartosc) return;
            wartosc = nowa;
            Invalidate();
            if (Zmiana != null) Zmiana(wartosc, zmiana);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(Parent != null ? Parent.BackColor : Theme.Back);

            var r = new Rectangle(0, 0, Width - 1, Height - 1);
            Theme.Box(g, r, Theme.Px(this, 4), Theme.Button, Theme.Border);

            int polowa = Height / 2;
            // Fills rows 1..polowa-1 for the upper half or polowa..2*polowa-2 for the lower half;
            // the divider drawn next covers row polowa.
            if (najechana != 0 && Enabled)
                using (var hover = new SolidBrush(Theme.ButtonHover))
                    g.FillRectangle(hover, 1, najechana > 0 ? 1 : polowa, Width - 2, polowa - 1);

            using (var dzielnik = new Pen(Theme.Border))
                g.DrawLine(dzielnik, 1, polowa, Width - 2, polowa);

            // Wektorowe strzalki rysowane od razu w docelowym rozmiarze DPI
            int cx = Width / 2;
            int h = Theme.Px(this, 4);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (var brush = new SolidBrush(Enabled ? Theme.Text : Theme.Disabled))
            {
                // Each arrow is centred in its half. With Height 20 and h 4, the up arrow has its
                // base at y 7 and its tip at 2, and the down arrow has its base at 13 and its tip
                // at 18.
                int srodek = polowa / 2;
                g.FillPolygon(brush, new[] { new Point(cx - h, srodek + h / 2), new Point(cx + h, srodek + h / 2), new Point(cx, srodek - h / 2 - 1) });
                srodek = polowa + polowa / 2;
                g.FillPolygon(brush, new[] { new Point(cx - h, srodek - h / 2), new Point(cx + h, srodek - h / 2), new Point(cx, srodek + h / 2 + 1) });
            }
            g.SmoothingMode = SmoothingMode.Default;
        }
    }
}
