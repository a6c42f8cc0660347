/*
 * Owner-draws a drop-down-list combo box in theme colours, covering both the closed field and the
 * rows of the open list. OnDrawItem paints the list rows, passing them to RysujZIkona when Znaki
 * is set. OnPaint paints the closed field itself: a bordered box, the mark of the selected item or
 * the fallback Znak, the selected text through DrawContent, and an arrow. The border depends on
 * enabled, focus, open and hover state, so each of those events just invalidates. WndProc passes
 * mouse-wheel messages to the parent while the list is closed.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NORREMEX.UI
{
	/// <summary>Lista rozwijana rysowana w kolorach motywu (<see cref="ComboBoxStyle.DropDownList"/>).
	/// <para><see cref="Znaki"/>: znaki pozycji listy, wyznaczane indeksem. <see cref="Znak"/>: znak pola, gdy pozycja nie ma własnego; <see cref="KolorZnaku"/> zmienia jego kolor.</para>
	/// <para>Kółko myszy przy zamkniętej liście trafia do okna nadrzędnego, zamiast zmieniać wybór.</para></summary>
	internal class DCombo : ComboBox
	{
		/// <summary>
		/// Set on mouse enter and cleared on leave; it only affects the border colour.
		/// </summary>
		private bool hover;

		/// <summary>Tekst ostatnio wybranej pozycji.</summary>
		public string OstatniWybor;

		/// <summary>Znaki pozycji listy rozwijanej, wyznaczane indeksem.</summary>
		public string[] Znaki;

		/// <summary>Znak pola, rysowany gdy wybrana pozycja nie ma znaku w <see cref="Znaki"/>.</summary>
		public string Znak;
		/// <summary>
		/// When set, the fallback Znak, but never a per-item mark, is passed to RysujZnak with its
		/// text flag on.
		/// </summary>
		public bool ZnakTekst;
		/// <summary>
		/// Overrides the mark colour in the closed field while the control is enabled; list rows
		/// ignore it.
		/// </summary>
		public Color? KolorZnaku;

		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr h, int msg, IntPtr w, IntPtr l);

		public DCombo()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			DropDownStyle = ComboBoxStyle.DropDownList;
			DrawMode = DrawMode.OwnerDrawFixed;
			FlatStyle = FlatStyle.Flat;
			BackColor = Theme.Input;
			ForeColor = Theme.Text;
			Cursor = Cursors.Hand;
			// Item height is 20 px scaled by the screen DPI, e.g. 20 × 120 / 96 = 25 at 120 DPI.
			using (var g = Graphics.FromHwnd(IntPtr.Zero)) ItemHeight = (int)Math.Round(20f * g.DpiX / 96f);
		}

		protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
		protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }

		protected override void WndProc(ref Message m)
		{
			// The message is forwarded with its original parameters, and returning skips the base
			// handler, so the selection stays as it was.
			if (m.Msg == 0x20A /*WM_MOUSEWHEEL*/ && !DroppedDown && Parent != null)
			{
				SendMessage(Parent.Handle, m.Msg, m.WParam, m.LParam);
				return;
			}
			base.WndProc(ref m);
		}

		protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
		protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }
		protected override void OnDropDown(EventArgs e) { Invalidate(); base.OnDropDown(e); }
		protected override void OnDropDownClosed(EventArgs e) { Invalidate(); base.OnDropDownClosed(e); }
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			// A selection cleared to -1 leaves OstatniWybor at the last real choice.
			if (SelectedIndex >= 0) OstatniWybor = GetItemText(SelectedItem);
			Invalidate();
			base.OnSelectedIndexChanged(e);
		}
		protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			// Index -1, an empty edit portion, draws nothing.
			if (e.Index < 0) return;
			// The highlight applies only to rows of the open list, not to the edit portion.
			bool sel = (e.State & DrawItemState.Selected) != 0 && (e.State & DrawItemState.ComboBoxEdit) == 0;
			using (var tlo = new SolidBrush(sel ? Theme.Accent : Theme.Input))
				e.Graphics.FillRectangle(tlo, e.Bounds);
			// Marks are drawn only in list rows; the edit portion falls back to plain text.
			if (Znaki != null && (e.State & DrawItemState.ComboBoxEdit) == 0) RysujZIkona(e, sel);
			else DrawContent(e, sel ? Color.White : Theme.Text);
		}

		private void RysujZIkona(DrawItemEventArgs e, bool sel)
		{
			Rectangle r = e.Bounds;
			int pole = Theme.Px(this, 24);
			int x = r.X + Theme.Px(this, 3);
			// Znaki may be shorter than Items; rows past its end get no mark but keep the indent,
			// so their text stays aligned.
			string znak = e.Index < Znaki.Length ? Znaki[e.Index] : null;
			if (!string.IsNullOrEmpty(znak))
				Theme.RysujZnak(e.Graphics, new Rectangle(x, r.Y, pole, r.Height), znak, false,
					sel ? Color.White : Theme.AkcentIkony, 11f);
			// At 96 DPI the text starts 22 px after the mark column's start: 24 px, less 2 px of
			// overlap.
			x += pole - Theme.Px(this, 2);
			TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), Font,
				new Rectangle(x, r.Y, r.Right - x, r.Height), sel ? Color.White : Theme.Text,
				TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
		}

		/// <summary>Rysuje tekst pozycji w podanym prostokącie.</summary>
		protected virtual void DrawContent(DrawItemEventArgs e, Color fg)
		{
			var r = e.Bounds;
			// A fixed 4 px indent that does not scale with DPI.
			r.X += 4;
			r.Width -= 4;
			TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), Font, r, fg,
				TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(Parent?.BackColor ?? Theme.Back);
			// Border priority: disabled first, then focused or open, then hover, then the normal
			// border.
			Color border = !Enabled ? Theme.Disabled
				: (Focused || DroppedDown) ? Theme.Accent
				: hover ? Theme.TextDim : Theme.Border;
			Theme.Box(g, new Rectangle(0, 0, Width - 1, Height - 1), Theme.Px(this, 4), Theme.Input, border);

			// A strip on the right is kept for the arrow, and the text box ends before it.
			int pasOdstep = Theme.Px(this, 18);
			int px = Theme.Px(this, 3);
			// The selected item's own mark wins; when it is missing or empty, the field uses Znak.
			string znak = Znaki != null && SelectedIndex >= 0 && SelectedIndex < Znaki.Length ? Znaki[SelectedIndex] : null;
			if (string.IsNullOrEmpty(znak)) znak = Znak;
			if (!string.IsNullOrEmpty(znak))
			{
				int pole = Theme.Px(this, 24);
				Theme.RysujZnak(g, new Rectangle(px, 0, pole, Height), znak, ZnakTekst && znak == Znak,
					Enabled ? (KolorZnaku ?? Theme.AkcentIkony) : Theme.Disabled, 11f);
				px += pole - Theme.Px(this, 2);
			}
			if (SelectedIndex >= 0)
			{
				var r = new Rectangle(px, 0, Width - pasOdstep - px, Height);
				// A synthetic DrawItemEventArgs flagged ComboBoxEdit reuses DrawContent, so an
				// override changes both the field and the plain list rows.
				DrawContent(new DrawItemEventArgs(g, Font, r, SelectedIndex, DrawItemState.ComboBoxEdit),
					Enabled ? Theme.Text : Theme.Disabled);
			}

			// strzałka w dół
			int ax = Width - pasOdstep / 2 - Theme.Px(this, 3);
			int ay = Height / 2;
			int tk = Theme.Px(this, 4);
			// Antialiasing is on only for the arrow and is reset right after.
			g.SmoothingMode = SmoothingMode.AntiAlias;
			using (var pen = new Pen(Enabled ? Theme.TextDim : Theme.Disabled, 1.5f))
				g.DrawLines(pen, new[] { new Point(ax - tk, ay - tk / 2), new Point(ax, ay + tk / 2), new Point(ax + tk, ay - tk / 2) });
			g.SmoothingMode = SmoothingMode.Default;
		}
	}
}
