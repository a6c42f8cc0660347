/*
 * Draws a RadioButton as a tile instead of the standard round glyph. The tile is a rounded box
 * holding a one-line caption along the bottom and a caller-supplied drawing in the space above it.
 * Two pieces of state drive painting: the drawing delegate and a hover flag. Every change to them,
 * and every change to Checked or Enabled, calls Invalidate, so OnPaint rebuilds the whole tile
 * from the current state. When the tile is checked and enabled, OnPaint adds an accent tint, a
 * double accent border and a check mark on an accent circle in the top-right corner.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>Przycisk opcji jako kafel: rysunek (<see cref="Rysunek"/>) nad podpisem,
    /// zaznaczony kafel podświetlony akcentem i oznaczony ptaszkiem w rogu. Jak każdy
    /// RadioButton wyklucza się z pozostałymi w tym samym rodzicu.</summary>
    internal class DObrazWyboru : RadioButton
    {
        /// <summary>
        /// Called from OnPaint with the graphics, the area above the caption, the line colour and
        /// the highlight colour; when null, only the box and caption are drawn.
        /// </summary>
        Action<Graphics, Rectangle, Color, Color> rysunek;
        /// <summary>
        /// Set by mouse enter and leave; it changes the background only on an enabled, unchecked
        /// tile.
        /// </summary>
        bool hover;

        public DObrazWyboru()
        {
            // UserPaint lets OnPaint replace the standard radio look; ResizeRedraw is needed
            // because every area is computed from Width and Height.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                     | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
        }

        /// <summary>Rysunek kafla: (powierzchnia, prostokąt, kolor linii, kolor wyróżnienia).</summary>
        public Action<Graphics, Rectangle, Color, Color> Rysunek
        {
            get => rysunek;
            set { rysunek = value; Invalidate(); }
        }

        protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }
        /// <summary>
        /// RadioButton unchecks its siblings itself; each sibling's CheckedChanged runs this same
        /// override, so the tile losing its selection repaints too.
        /// </summary>
        protected override void OnCheckedChanged(EventArgs e) { Invalidate(); base.OnCheckedChanged(e); }
        protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Clearing to the parent's colour first makes the area outside the rounded corners
            // match the surrounding control.
            g.Clear(Parent?.BackColor ?? Theme.Back);
            // A disabled tile is drawn as unselected even when Checked is true.
            bool zazn = Checked && Enabled;
            // The selected tint is stronger in a dark theme (0.30 of accent) than in a light one
            // (0.12).
            Color tlo = zazn ? Theme.Mieszaj(Theme.Input, Theme.Accent, Theme.JestCiemny ? 0.30f : 0.12f)
                : hover && Enabled ? Theme.ButtonHover : Theme.Input;
            // Width-1 and Height-1 keep the right and bottom border lines inside the control.
            var r = new Rectangle(0, 0, Width - 1, Height - 1);
            Theme.Box(g, r, Theme.Px(this, 6), tlo, zazn ? Theme.Accent : Theme.Border);
            if (zazn)
            {
                // The selected tile gets a second border line just inside the first.
                using var ramka = Theme.Round(Rectangle.Inflate(r, -1, -1), Theme.Px(this, 5));
                using var p = new Pen(Theme.Accent);
                var wygl = g.SmoothingMode;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawPath(p, ramka);
                g.SmoothingMode = wygl;
            }

            // Podpis w jednym wierszu u dołu, rysunek w pozostałym miejscu nad nim.
            int pad = Theme.Px(this, 8);
            // The sample text has a mark above the capital and a descender, so the measured height
            // fits any single caption line.
            int tekstH = TextRenderer.MeasureText("Ąg", Font).Height;
            // For a tile 100 high, with pad 8 and a text height of 16, the caption row starts at Y
            // 76; Math.Max keeps the width at least 1 on very narrow tiles.
            var podpis = new Rectangle(pad, Height - pad - tekstH, Math.Max(1, Width - 2 * pad), tekstH);
            Color fg = Enabled ? Theme.Text : Theme.Disabled;
            TextRenderer.DrawText(g, Text, Font, podpis, fg, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
            // Continuing that example, the drawing area is 76 − 4 − 8 = 64 px high, with a scaled
            // 4 px gap above the caption.
            var obraz = new Rectangle(pad, pad, Math.Max(1, Width - 2 * pad), Math.Max(1, podpis.Y - Theme.Px(this, 4) - pad));
            rysunek?.Invoke(g, obraz, fg, Enabled ? Theme.AkcentIkony : Theme.Disabled);

            if (zazn)
            {
                // ptaszek na kółku akcentu w prawym górnym rogu
                int k = Theme.Px(this, 16), m = Theme.Px(this, 5);
                var kolo = new Rectangle(Width - m - k, m, k, k);
                var wygl = g.SmoothingMode;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (var b = new SolidBrush(Theme.Accent)) g.FillEllipse(b, kolo);
                // The pen width grows with the circle but never drops below 1.5; for k = 16 it is
                // 2.
                using (var p = new Pen(Color.White, Math.Max(1.5f, k / 8f)))
                    g.DrawLines(p, new[]
                    {
                        new PointF(kolo.X + k * .28f, kolo.Y + k * .52f),
                        new PointF(kolo.X + k * .44f, kolo.Y + k * .68f),
                        new PointF(kolo.X + k * .73f, kolo.Y + k * .36f),
                    });
                g.SmoothingMode = wygl;
            }
        }
    }
}
