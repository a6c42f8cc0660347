/*
 * Shows the items of an attached ListView as a scrollable grid of tiles, with a thumbnail drawn by
 * the Miniatura delegate and a caption from the item text. Layout is recomputed on demand from
 * Width, the tile sizes and the scroll offset przew, so painting, hit testing and scrolling always
 * agree. Odswiez clamps the offset, places the DScroll bar and repaints, and it runs after every
 * change to size, data or scroll. Selection is kept in the ListView: clicks and arrow keys write
 * to its SelectedIndices, and its selection event triggers a repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NORREMEX.UI
{
	/// <summary>Siatka kafelków z miniaturą i podpisem. Miniaturę kafelka rysuje delegat <see cref="Miniatura"/>. Zaznaczenie i zdarzenia dotyczą indeksów pozycji wskazanej listy <see cref="Lista"/>. Przy <see cref="Rozciagaj"/> kafelki rozciągają się na dostępną szerokość.</summary>
	internal class DKafelki : Control
	{
		/// <summary>
		/// Tile, thumbnail and padding sizes in 96-DPI units, scaled through P wherever they are
		/// used.
		/// </summary>
		public int KafelekW = 78, KafelekH = 100, MiniaturaH = 52, Wciecie = 6;
		/// <summary>Kafelki rozciągają się na całą szerokość widoku, nie węższe niż <see cref="KafelekW"/>.</summary>
		public bool Rozciagaj = false;
		/// <summary>Podpis mniejszą czcionką, w jednej linii.</summary>
		public bool MalyPodpis;
		/// <summary>
		/// Called with the graphics, the thumbnail rectangle, the item index and the text colour;
		/// any exception it throws during painting is swallowed.
		/// </summary>
		public Action<Graphics, Rectangle, int, Color> Miniatura;
		/// <summary>
		/// Raised with the tile index: PrawyKlik when the right button is released over a tile,
		/// Dwuklik on a left double click.
		/// </summary>
		public event Action<int> PrawyKlik, Dwuklik;

		private ListView lista;
		/// <summary>
		/// Vertical scroll offset in pixels, subtracted from every tile's Y; Odswiez keeps it
		/// between 0 and the content height minus the view height.
		/// </summary>
		private int przew;
		private readonly DScroll pasek = new DScroll { Visible = false };
		/// <summary>
		/// Index of the tile under the mouse, or -1 for none.
		/// </summary>
		private int najechany = -1;
		private readonly ToolTip dymek = new ToolTip { InitialDelay = 400 };

		public DKafelki()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable
				| ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			BackColor = Theme.Input;
			Controls.Add(pasek);
			// Dragging the bar writes the offset directly, and Odswiez then clamps it again.
			pasek.Przewin += v => { przew = v; Odswiez(); };
		}

		public ListView Lista
		{
			get => lista;
			set
			{
				// Handlers are removed from the old list before the switch, so a replaced list no
				// longer repaints this control; only a DListView supplies data-change
				// notifications.
				if (lista is DListView stara) stara.ZmianaDanych -= Odswiez;
				if (lista != null) lista.SelectedIndexChanged -= Zaznaczenie;
				lista = value;
				if (lista is DListView d) d.ZmianaDanych += Odswiez;
				if (lista != null) lista.SelectedIndexChanged += Zaznaczenie;
				Odswiez();
			}
		}

		private void Zaznaczenie(object s, EventArgs e) => Invalidate();
		private int P(int v) => Theme.Px(this, v);
		private int Liczba => lista?.Items.Count ?? 0;
		private const int Odstep = 6, Margines = 6;
		/// <summary>
		/// Columns that fit the width left after the 10 px scroll strip and both margins; adding
		/// one gap makes n tiles need only n - 1 gaps. At 96 DPI a width of 300 gives (300 - 10 -
		/// 12 + 6) / (78 + 6) = 3.
		/// </summary>
		private int Kolumny => Math.Max(1, (Width - P(10) - 2 * P(Margines) + P(Odstep)) / (P(KafelekW) + P(Odstep)));
		/// <summary>
		/// Rows are rounded up: 7 items in 3 columns make 3 rows, so 12 + 3 × 106 - 6 = 324 px.
		/// </summary>
		private int WysTresci => 2 * P(Margines) + ((Liczba + Kolumny - 1) / Kolumny) * (P(KafelekH) + P(Odstep)) - P(Odstep);

		private Rectangle Kafelek(int i)
		{
			int cols = Kolumny, w0 = P(KafelekW), h0 = P(KafelekH), o = P(Odstep);
			// When stretching, the free width is split evenly among the columns, but a tile is
			// never narrower than KafelekW.
			if (Rozciagaj) w0 = Math.Max(w0, (Width - P(10) - 2 * P(Margines) - (cols - 1) * o) / cols);
			int szer = cols * w0 + (cols - 1) * o;
			// The grid is centred in the width left of the scroll strip, but never closer to the
			// left edge than the margin.
			int x = Math.Max(P(Margines), (Width - P(10) - szer) / 2) + i % cols * (w0 + o);
			return new Rectangle(x, P(Margines) + (i / cols) * (h0 + o) - przew, w0, h0);
		}

		private int Trafiony(Point p)
		{
			// Linear scan over all tiles; -1 means the point lies on no tile.
			for (int i = 0; i < Liczba; i++)
				if (Kafelek(i).Contains(p)) return i;
			return -1;
		}

		public void Odswiez()
		{
			int cala = WysTresci, widok = Height;
			// With content 324 and view 200 the offset stays within 0 to 124; when the content
			// fits, the offset becomes 0.
			przew = Math.Max(0, Math.Min(przew, Math.Max(0, cala - widok)));
			pasek.Bounds = new Rectangle(Width - P(10), 0, P(10), Height);
			pasek.Visible = cala > widok;
			pasek.Ustaw(cala, widok, przew);
			Invalidate();
		}

		protected override void OnResize(EventArgs e) { base.OnResize(e); Odswiez(); }

		internal void Kolko(int delta)
		{
			// Each notch of 120 scrolls half a row, and a partial delta a part of it. A positive
			// delta lowers the offset, which scrolls up.
			przew -= delta * (P(KafelekH) + P(Odstep)) / 2 / 120;
			Odswiez();
		}
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			Kolko(e.Delta);
			// Marking the event handled stops further default handling of the wheel message.
			if (e is HandledMouseEventArgs h) h.Handled = true;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			int nowy = Trafiony(e.Location);
			if (nowy != najechany)
			{
				najechany = nowy;
				Cursor = nowy >= 0 ? Cursors.Hand : Cursors.Default;
				// The tooltip shows the full item text, which the caption may cut with an
				// ellipsis.
				dymek.SetToolTip(this, nowy >= 0 ? lista.Items[nowy].Text : null);
				Invalidate();
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			najechany = -1;
			dymek.SetToolTip(this, null);
			Invalidate();
			base.OnMouseLeave(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) { dymek.Dispose(); malaCzcionka?.Dispose(); }
			base.Dispose(disposing);
		}

		private void Zaznacz(int i)
		{
			// i must be below Liczba; a negative index is ignored.
			if (lista == null || i < 0) return;
			// Clearing first leaves a single selection; the list's selection event then repaints
			// this control through Zaznaczenie.
			lista.SelectedIndices.Clear();
			lista.Items[i].Selected = true;
			lista.Items[i].Focused = true;
			Rectangle k = Kafelek(i);
			// Scrolls so the chosen tile is fully visible with a margin: a tile above the view
			// lowers the offset, one below raises it, and Odswiez clamps the result.
			if (k.Top < 0) przew += k.Top - P(Margines);
			else if (k.Bottom > Height) przew += k.Bottom - Height + P(Margines);
			Odswiez();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Taking focus on every click lets the arrow keys reach OnKeyDown.
			Focus();
			int i = Trafiony(e.Location);
			if (i >= 0 && (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)) Zaznacz(i);
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			int i = Trafiony(e.Location);
			if (e.Button == MouseButtons.Right && i >= 0) PrawyKlik?.Invoke(i);
			base.OnMouseUp(e);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			int i = Trafiony(e.Location);
			if (e.Button == MouseButtons.Left && i >= 0) Dwuklik?.Invoke(i);
			base.OnMouseDoubleClick(e);
		}

		/// <summary>
		/// Arrow keys are claimed as input keys so they reach OnKeyDown instead of moving focus.
		/// </summary>
		protected override bool IsInputKey(Keys k)
			=> k == Keys.Left || k == Keys.Right || k == Keys.Up || k == Keys.Down || base.IsInputKey(k);

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (Liczba == 0) return;
			int poz = lista.SelectedIndices.Count > 0 ? lista.SelectedIndices[0] : -1;
			int ile = Kolumny;
			// int.MinValue marks any key that is not an arrow.
			int nowa = e.KeyCode == Keys.Left ? poz - 1
				: e.KeyCode == Keys.Right ? poz + 1
				: e.KeyCode == Keys.Up ? poz - ile
				: e.KeyCode == Keys.Down ? poz + ile : int.MinValue;
			if (nowa != int.MinValue)
			{
				// With no selection, any arrow selects the first tile; otherwise the target is
				// clamped, so Down from index 7 of 8 items in 3 columns gives 10, clamped back to
				// 7.
				Zaznacz(Math.Max(0, Math.Min(Liczba - 1, poz < 0 ? 0 : nowa)));
				e.Handled = true;
			}
			base.OnKeyDown(e);
		}

		private Font malaCzcionka;

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(Theme.Input);
			int poz = lista != null && lista.SelectedIndices.Count > 0 ? lista.SelectedIndices[0] : -1;
			for (int i = 0; i < Liczba; i++)
			{
				Rectangle k = Kafelek(i);
				// Tiles lying wholly outside the view are skipped.
				if (k.Bottom < 0 || k.Top > Height) continue;
				bool zaznaczony = i == poz, podMysza = i == najechany;
				// Selected tiles mix in more accent colour in dark themes (35%) than in light ones
				// (18%).
				var tlo = zaznaczony ? Theme.Mieszaj(Theme.Input, Theme.Accent, Theme.JestCiemny ? 0.35f : 0.18f)
					: podMysza ? Theme.ButtonHover : Theme.ListAlt;
				Theme.Box(g, new Rectangle(k.X, k.Y, k.Width - 1, k.Height - 1), P(4), tlo,
					zaznaczony ? Theme.Accent : Color.Empty);
				// miniatura u góry kafelka, podpis pod nią w pozostałej przestrzeni (przycięty)
				var ram = new Rectangle(k.X + P(Wciecie), k.Y + P(Wciecie), k.Width - 2 * P(Wciecie), P(MiniaturaH));
				try { Miniatura?.Invoke(g, ram, i, Theme.Text); } catch { /* uszkodzony widok nie wywraca repaintu */ }
				if (MalyPodpis)
				{
					// Caches a font at 80% of Font's size and rebuilds it only when the font
					// family or size changes.
					if (malaCzcionka == null || malaCzcionka.FontFamily.Name != Font.FontFamily.Name || malaCzcionka.Size != Font.Size * 0.8f)
					{
						malaCzcionka?.Dispose();
						malaCzcionka = new Font(Font.FontFamily, Font.Size * 0.8f, Font.Style, Font.Unit);
					}
					// The small caption fills the whole space below the thumbnail on one line.
					var pr = new Rectangle(k.X + P(2), ram.Bottom + P(1), k.Width - P(4), k.Bottom - ram.Bottom - P(2));
					TextRenderer.DrawText(g, lista.Items[i].Text, malaCzcionka, pr, zaznaczony ? Theme.Text : Theme.TextDim,
						TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix
						| TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
					continue;
				}
				// Height of one text line, measured on a tall glyph and a descending glyph; the
				// caption box holds at most two such lines.
				int wys = TextRenderer.MeasureText(g, "Ąg", Font, Size.Empty, TextFormatFlags.NoPadding).Height;
				var pod = new Rectangle(k.X + P(4), ram.Bottom + P(4), k.Width - P(8), Math.Min(2 * wys, k.Bottom - ram.Bottom - P(4)));
				TextRenderer.DrawText(g, lista.Items[i].Text, Font, pod, zaznaczony ? Theme.Text : Theme.TextDim,
					TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix
					| TextFormatFlags.WordBreak | TextFormatFlags.WordEllipsis | TextFormatFlags.NoPadding);
			}
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
		}
	}
}
