/*
 * Large clickable tile for choosing a file: a centred glyph, a bold Text line and an optional Opis
 * line, stacked and centred vertically on a rounded card with a dashed border. Aktywna and hover
 * only change colours. Active gives the accent border and icon and the ButtonHover fill, while
 * hover alone darkens the border.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    // Wielki kafel wyboru pliku: duza ikona u gory, ponizej pogrubiona nazwa
    // i opis, ramka przerywana (akcent gdy aktywna, przyciemniona przy
    // najechaniu) i jasniejsze tlo karty, gdy jest aktywna.
    internal class DStrefaPliku : Control
    {
        bool aktywna;
        bool hover;

        /// <summary>
        /// Plain public fields, so assigning Znak or Opis does not repaint, unlike Text and
        /// Aktywna.
        /// </summary>
        public string Znak = '\uED25'.ToString();
        public string Opis;

        public DStrefaPliku()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
        }

        public bool Aktywna
        {
            get { return aktywna; }
            // Repaints only when the value changes.
            set { if (aktywna != value) { aktywna = value; Invalidate(); } }
        }

        protected override void OnMouseEnter(System.EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(System.EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnTextChanged(System.EventArgs e) { Invalidate(); base.OnTextChanged(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(Parent != null ? Parent.BackColor : Theme.Back);

            int promien = Theme.Px(this, 4);
            var r = new Rectangle(0, 0, Width - 1, Height - 1);
            // Active takes precedence over hover for the border colour.
            Color ramka = aktywna ? Theme.Accent : (hover ? Theme.TextDim : Theme.Border);
            // Fills the card without a border; the dashed outline is drawn separately next.
            Theme.Box(g, r, promien, aktywna ? Theme.ButtonHover : Theme.Input, Color.Empty);

            // Ramka przerywana wsunieta o piksel do srodka karty.
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Pen width is one and a half scaled pixels, but never under 1.
            using (var dashes = new Pen(ramka, System.Math.Max(1f, Theme.Px(this, 1) * 1.5f)))
            {
                dashes.DashStyle = DashStyle.Dash;
                using (var path = Theme.Round(Rectangle.Inflate(r, -1, -1), promien))
                    g.DrawPath(dashes, path);
            }
            g.SmoothingMode = SmoothingMode.Default;

            int rozmIkona = Theme.Px(this, 36);
            int wysNazwa = Theme.Px(this, 20);
            int wysOpis = Theme.Px(this, 18);
            // Total block height; the description row is left out when Opis is empty, so the rest
            // stays centred. If Px returns its argument unchanged and Height is 140: wys =
            // 36+6+20+18 = 80 and top = 30, so the name starts at 72 and the description at 92.
            int wys = rozmIkona + Theme.Px(this, 6) + wysNazwa + (string.IsNullOrEmpty(Opis) ? 0 : wysOpis);
            int top = (Height - wys) / 2;

            Theme.RysujZnak(g, new Rectangle(0, top, Width, rozmIkona), Znak, false,
                aktywna ? Theme.Accent : Theme.AkcentIkony, 22f);

            top += rozmIkona + Theme.Px(this, 6);
            // Long names and descriptions are cut with an ellipsis instead of wrapping.
            var centr = TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter |
                        TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter;
            // A bold font is created and disposed on every paint.
            using (var bold = new Font(Font, FontStyle.Bold))
                TextRenderer.DrawText(g, Text, bold, new Rectangle(0, top, Width, wysNazwa), Theme.Text, centr);
            if (!string.IsNullOrEmpty(Opis))
                TextRenderer.DrawText(g, Opis, Font, new Rectangle(0, top + wysNazwa, Width, wysOpis),
                    Theme.TextDim, centr);
        }
    }
}
