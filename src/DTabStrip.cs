/*
 * Draws a tab strip and turns left clicks into a selected index. Pole gives each index its
 * rectangle: a grid of Kolumny columns, or, when Ikony matches nazwy in length, one row where only
 * the selected tab is wide. Pod hit-tests through those rectangles for the mouse handlers, and
 * OnPaint draws from them. The selected and hovered indices are the shared state, and changing
 * either ends in Invalidate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>
    /// Pasek kart u góry okna.
    /// Zakładki układają się w rzędy po <see cref="Kolumny"/> sztuk.
    ///
    /// Jeżeli podano Ikony, pasek ma jeden rząd. Niewybrane zakładki są wąskie i
    /// pokazują tylko ikonę, a ich nazwa pojawia się w podpowiedzi po najechaniu.
    /// Wybrana zakładka zajmuje resztę szerokości i pokazuje ikonę z nazwą.
    /// </summary>
    internal class DTabStrip : Control
    {
        private readonly string[] nazwy;
        private int wybrana;
        /// <summary>
        /// Index under the mouse, or -1 when the pointer is over no tab; it only picks the hover
        /// background.
        /// </summary>
        private int najechana = -1;

        /// <summary>Liczba zakładek w jednym rzędzie.</summary>
        public int Kolumny = 3;

		/// <summary>Zakładki z ikoną przypisaną po kolei.</summary>
		public string[] Ikony;
		public int SzerIkony = 38;

		/// <summary>
		/// Icon mode needs exactly one icon per name; null or any other length falls back to the
		/// grid layout.
		/// </summary>
		private bool ZIkonami { get { return Ikony != null && Ikony.Length == nazwy.Length; } }
		private readonly ToolTip dymek = new ToolTip();

        public DTabStrip(string[] nazwy)
        {
            this.nazwy = nazwy;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                   | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
        }

        public int Wybrana
        {
            get { return wybrana; }
            // Clamped into 0..Length-1, so with five names 9 becomes 4 and -2 becomes 0; setting
            // it does not raise Zmiana.
            set { wybrana = Math.Max(0, Math.Min(nazwy.Length - 1, value)); Invalidate(); }
        }

        /// <summary>
        /// Raised with the new index only after a left click on an unselected tab of an enabled
        /// strip.
        /// </summary>
        public event Action<int> Zmiana;

        private int Rzedy
        {
            // Ceiling division: seven names in three columns give (7 + 2) / 3 = 3 rows.
            get { return ZIkonami ? 1 : (nazwy.Length + Kolumny - 1) / Kolumny; }
        }

        private Rectangle Pole(int i)
        {
			if (ZIkonami) return PoleIkony(i);

            int od = Theme.Px(this, 3);
            int rz = i / Kolumny, kol = i % Kolumny;
            // Sizes are shared out as floats and each edge is rounded on its own, so rounding does
            // not pile up across columns. Example: Width 300, three columns and od 3 give szer 98;
            // column 1 spans 101 to 199, a width of 97 after the pixel taken off below.
            float szer = (float)(Width - (Kolumny - 1) * od) / Kolumny;
            float wys  = (float)(Height - (Rzedy - 1) * od) / Rzedy;
            int x0 = (int)Math.Round(kol * (szer + od));
            int x1 = (int)Math.Round(kol * (szer + od) + szer);
            int y0 = (int)Math.Round(rz * (wys + od));
            int y1 = (int)Math.Round(rz * (wys + od) + wys);
            return new Rectangle(x0, y0, Math.Max(1, x1 - x0 - 1), Math.Max(1, y1 - y0 - 1));
        }

		private Rectangle PoleIkony(int i)
		{
			// Niewybrane zakładki mają szerokość ikony, wybrana dostaje
			// całą pozostałą szerokość.
			int od = Theme.Px(this, 3);
			int waska = Theme.Px(this, SzerIkony);
			int n = nazwy.Length;
			// The wide tab gets what is left after n - 1 narrow tabs and their gaps, but never
			// less than a narrow one. Example: Width 400, four names, waska 38 and od 3 give 400 -
			// 3 × 41 = 277.
			int sz = Math.Max(waska, Width - (n - 1) * (waska + od));
			int x = 0;
			// Positions depend on the selection, so every rectangle moves when wybrana changes;
			// with wybrana 1 above, tab 2 starts at 41 + 280 = 321.
			for (int k = 0; k < i; k++) x += (k == wybrana ? sz : waska) + od;
			return new Rectangle(x, 0, Math.Max(1, (i == wybrana ? sz : waska) - 1),
				Math.Max(1, Height - 1));
		}

        private int Pod(Point p)
        {
            for (int i = 0; i < nazwy.Length; i++) if (Pole(i).Contains(p)) return i;
            return -1;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int j = Pod(e.Location);
            // Repaint and tooltip update happen only when the hovered index changes, not on every
            // move.
            if (j != najechana)
            {
                najechana = j;
                // Podpowiedź tylko zakładkom bez opisu; aktywna ma swój nagłówek.
                if (ZIkonami) dymek.SetToolTip(this, j >= 0 && j != wybrana ? nazwy[j] : null);
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); najechana = -1; Invalidate(); }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left || !Enabled) return;
            int i = Pod(e.Location);
            if (i < 0 || i == wybrana) return;
            wybrana = i;
			if (ZIkonami) dymek.SetToolTip(this, null);
            Invalidate();
            if (Zmiana != null) Zmiana(i);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Parent != null ? Parent.BackColor : Theme.Back);
            int zao = Theme.Px(this, 4);
            using (Font pogrub = new Font(Font, FontStyle.Bold))
            {
                for (int i = 0; i < nazwy.Length; i++)
                {
                    Rectangle r = Pole(i);
                    bool akt = i == wybrana;
                    Color tlo = akt ? Theme.Accent : i == najechana && Enabled ? Theme.ButtonHover : Theme.Input;
                    Color obw = akt ? Theme.Accent : Theme.Border;
                    Theme.Box(g, r, zao, tlo, obw);
                    Color fg = !Enabled ? Theme.Disabled : akt ? Color.White : Theme.Text;
					if (ZIkonami)
						RysujZIkona(g, r, i, akt, fg, pogrub);
					else
						TextRenderer.DrawText(g, nazwy[i], akt ? pogrub : Font, r, fg,
							TextFormatFlags.NoPrefix | TextFormatFlags.HorizontalCenter
							| TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                }
            }
        }

		/// <summary>Ikona zawsze; nazwa obok niej tylko przy wybranej zakładce.</summary>
		private void RysujZIkona(Graphics g, Rectangle r, int i, bool akt, Color fg, Font pogrub)
		{
			using (Font fi = new Font("Segoe MDL2 Assets", 11f))
			{
				int sIk = TextRenderer.MeasureText(g, Ikony[i], fi, Size.Empty,
					TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter).Width;
				if (!akt)
				{
					TextRenderer.DrawText(g, Ikony[i], fi, r, fg,
						TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix
						| TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
					return;
				}
				int przerwa = Theme.Px(this, 6);
				int sNaz = TextRenderer.MeasureText(g, nazwy[i], pogrub, Size.Empty,
					TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter).Width;
				// Icon, gap and name are centred as one block, but the block starts at least Px(6)
				// from the left. Example: width 277, icon 16, gap 6 and name 80 give an offset of
				// (277 - 102) / 2 = 87.
				int x = r.X + Math.Max(Theme.Px(this, 6), (r.Width - sIk - przerwa - sNaz) / 2);
				TextRenderer.DrawText(g, Ikony[i], fi, new Rectangle(x, r.Y, sIk, r.Height), fg,
					TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
				x += sIk + przerwa;
				// The name gets the space left up to Px(4) before the right edge and is cut with
				// an ellipsis.
				TextRenderer.DrawText(g, nazwy[i], pogrub,
					new Rectangle(x, r.Y, Math.Max(1, r.Right - x - Theme.Px(this, 4)), r.Height), fg,
					TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter
					| TextFormatFlags.EndEllipsis);
			}
		}
    }
}
