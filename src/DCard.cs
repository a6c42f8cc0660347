/*
 * Draws a rounded card panel whose header row holds an optional collapse arrow, an optional mark,
 * right-aligned badges and an upper-cased title, and toggles the collapsed state on header clicks.
 * OnPaint lays out the header left to right for the arrow and the mark, then right to left for the
 * badges, and fits the title into the space between them. It also records the badge area, which
 * OnMouseMove uses to show or hide the tooltip. The card never changes its own size or hides child
 * controls; it only repaints and raises CollapsedChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NORREMEX.UI
{
	/// <summary>Karta dialogu: zaokrąglone tło na polu okna, tytuł wielkimi literami, opcjonalny znak obok tytułu. <see cref="Collapsible"/> pozwala zwijać sekcję kliknięciem nagłówka lewym przyciskiem myszy. Układ dodanych kontrolek jest zadaniem dialogu. <see cref="Linia"/> dodaje cienką linię oddzielającą nagłówek od treści (przy zwiniętej sekcji znika); <see cref="Znaczniki"/> — tekstowe odznaki u prawego brzegu nagłówka.</summary>
	internal class DCard : Panel
	{
		/// <summary>
		/// Header height in 96-DPI units, scaled through Theme.Px wherever it is used; when
		/// Collapsible is set, clicks above this height count as header clicks.
		/// </summary>
		internal const int HeaderH = 24;
		public bool Collapsible;
		/// <summary>
		/// Text of the mark beside the title, drawn by Theme.RysujZnak; null or empty with no
		/// RysunekZnaku hides the mark.
		/// </summary>
		public string Znak;
		/// <summary>Gdy ustawiony, znak obok tytułu rysuje delegat (powierzchnia, prostokąt, kolor). Wygrywa nad <see cref="Znak"/>.</summary>
		public Action<Graphics, Rectangle, Color> RysunekZnaku;
		public bool Linia;
		private bool collapsed;
		/// <summary>
		/// Badges as (text, filled) pairs: a filled badge is drawn in bold Segoe UI, any other in
		/// the Segoe MDL2 Assets symbol font.
		/// </summary>
		private (string Tekst, bool Wypelniony)[] znaczniki;
		/// <summary>
		/// Tooltip text shown while the mouse is over the badge area; null or empty disables the
		/// tooltip.
		/// </summary>
		public string OpisZnacznikow;
		/// <summary>
		/// Badge area recorded by the last paint, in client coordinates; it stays empty until a
		/// paint with badges, so earlier hit tests miss.
		/// </summary>
		private Rectangle obszarZnacznikow;
		/// <summary>
		/// Created lazily on the first tooltip change; dymekWidoczny tracks whether text is
		/// currently assigned, so SetToolTip runs only on transitions.
		/// </summary>
		private ToolTip dymek;
		private bool dymekWidoczny;

		public event EventHandler CollapsedChanged;

		public DCard()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			BackColor = Theme.Card;
		}

		public bool Collapsed
		{
			get => collapsed;
			set
			{
				// Assigning the current value again neither repaints nor raises CollapsedChanged.
				if (collapsed == value) return;
				collapsed = value;
				Invalidate();
				CollapsedChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public (string Tekst, bool Wypelniony)[] Znaczniki
		{
			get => znaczniki;
			// Only assigning the array repaints; editing its elements in place does not, so pass a
			// new array to update the header.
			set { znaczniki = value; Invalidate(); }
		}

		/// <summary>
		/// Only a collapsible card has a header hit zone, so a non-collapsible card never shows the
		/// hand cursor and never toggles on click.
		/// </summary>
		private bool InHeader(Point p) => Collapsible && p.Y < Theme.Px(this, HeaderH);

		protected override void OnMouseMove(MouseEventArgs e)
		{
			Cursor = InHeader(e.Location) ? Cursors.Hand : Cursors.Default;
			bool tamDymek = !string.IsNullOrEmpty(OpisZnacznikow) && obszarZnacznikow.Contains(e.Location);
			if (tamDymek != dymekWidoczny)
			{
				if (dymek == null) dymek = new ToolTip { AutoPopDelay = 15000, InitialDelay = 300 };
				dymek.SetToolTip(this, tamDymek ? OpisZnacznikow : null);
				dymekWidoczny = tamDymek;
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			if (dymekWidoczny) { dymek.SetToolTip(this, null); dymekWidoczny = false; }
			base.OnMouseLeave(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) dymek?.Dispose();
			base.Dispose(disposing);
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && InHeader(e.Location)) Collapsed = !Collapsed;
			base.OnMouseClick(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			// Clearing to the parent's colour first makes the corners outside the rounded box
			// match the parent.
			g.Clear(Parent?.BackColor ?? Theme.Back);
			Theme.Box(g, new Rectangle(0, 0, Width - 1, Height - 1), Theme.Px(this, 6), Theme.Card, Color.Empty);

			int lewo = Theme.Px(this, 12);
			if (Collapsible)
			{
				using (var strzalka = new Font("Segoe MDL2 Assets", 7f))
					TextRenderer.DrawText(g, collapsed ? "\uE76C" : "\uE70D", strzalka,
						new Rectangle(Theme.Px(this, 8), 0, Theme.Px(this, 14), Theme.Px(this, HeaderH)), Theme.TextDim,
						TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
				// The arrow takes the left edge of the header, so the mark or the title starts
				// further right.
				lewo = Theme.Px(this, 26);
			}

			// znak obok tytułu
			bool znakWidoczny = !string.IsNullOrEmpty(Znak) || RysunekZnaku != null;
			if (znakWidoczny)
			{
				int bok = Theme.Px(this, 16);
				int wysN = Theme.Px(this, HeaderH);
				// Example at 96 DPI: side 16 and header 24 give y = (24 - 16) / 2 + 1 = 5, and x
				// lies 2 px left of lewo.
				var zr = new Rectangle(lewo - Theme.Px(this, 2), (wysN - bok) / 2 + Theme.Px(this, 1), bok, bok);
				if (RysunekZnaku != null) RysunekZnaku(g, zr, Theme.AkcentIkony);
				else Theme.RysujZnak(g, zr, Znak, false, Theme.AkcentIkony, 10.5f);
				// The title then starts 6 px past the mark's right edge.
				lewo = zr.Right + Theme.Px(this, 6);
			}

			// linia rozdzielająca nagłówek od treści — nie przy zwiniętej sekcji
			if (Linia && !collapsed)
				using (var pioro = new Pen(Theme.Mieszaj(Theme.Card, Theme.Border, 0.7f)))
					g.DrawLine(pioro, Theme.Px(this, 10), Theme.Px(this, HeaderH) + Theme.Px(this, 1),
						Width - Theme.Px(this, 11), Theme.Px(this, HeaderH) + Theme.Px(this, 1));

			// znaczniki układane od prawego brzegu w lewo; tytuł kończy się przed nimi
			int gran = Width - Theme.Px(this, 10);
			int wys = Theme.Px(this, HeaderH);
			obszarZnacznikow = Rectangle.Empty;
			if (znaczniki != null && znaczniki.Length > 0)
			{
				int odstep = Theme.Px(this, 3);
				int x = gran;
				using (var kropka = new Font("Segoe MDL2 Assets", 9f))
				using (var litera = new Font("Segoe UI", 7.5f, FontStyle.Bold))
					for (int i = znaczniki.Length - 1; i >= 0; i--)
					{
						// Badges are walked from last to first, so the last badge ends at the
						// right edge and the array reads left to right on screen.
						var (tekst, wypelniony) = znaczniki[i];
						// Each badge is at least 14 px wide: text measuring 20 px gets 22 px, and
						// a 5 px glyph gets 14.
						int szer = Math.Max(Theme.Px(this, 14), TextRenderer.MeasureText(tekst, wypelniony ? litera : kropka,
							Size.Empty, TextFormatFlags.NoPadding).Width + Theme.Px(this, 2));
						x -= szer;
						TextRenderer.DrawText(g, tekst, wypelniony ? litera : kropka, new Rectangle(x, 0, szer, wys),
							Theme.KolorUstawien, TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
						x -= odstep;
					}
				// The recorded area starts at x after the final gap, so it includes one extra
				// spacing on its left.
				obszarZnacznikow = new Rectangle(x, 0, gran - x, wys);
				// The title must end 6 px before the leftmost badge.
				gran = x - Theme.Px(this, 6);
			}
			// Text is upper-cased with the invariant culture; an empty or null Text draws no
			// title.
			string napis = (Text ?? "").ToUpperInvariant();
			// The title box width never drops below 1, even when the badges crowd the title out;
			// overflow is cut with an ellipsis, and the full text colour is used only when a mark
			// is shown.
			if (napis.Length > 0)
				using (var czcionka = new Font("Segoe UI", 7.5f, FontStyle.Bold))
					TextRenderer.DrawText(g, napis, czcionka,
						new Rectangle(lewo, 0, Math.Max(1, gran - lewo), wys),
						znakWidoczny ? Theme.Text : Theme.TextDim,
						TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
		}
	}
}
