/*
 * Provides a text field: an inner borderless TextBox holds the text, and the outer control paints
 * the frame, a sign on the left, a unit on the right and an optional clear button around it. In a
 * number mode, input is filtered on three paths: typed keys in FiltrujZnak, pastes through the
 * intercepted WM_PASTE into Wklej, and assigned Text through Wyciagnij. On every path a comma
 * becomes a dot. UlozPole recomputes the inner box bounds whenever the font, size, sign, unit or
 * clear setting changes, and OnPaint uses the same widths so the drawn parts fill the gaps left by
 * the box.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>
    /// Pole tekstowe z opcjonalnym znakiem po lewej, jednostką po prawej,
    /// filtrem trybu liczb i przyciskiem wymazania tekstu.
    /// </summary>
    internal class DInput : Control
    {
        /// <summary>
        /// Brak means no filtering. Calkowite allows digits only, Dodatnie allows digits with at
        /// most one dot, and ZeZnakiem also allows a leading minus.
        /// </summary>
        public enum TrybLiczb { Brak, Calkowite, Dodatnie, ZeZnakiem }

        readonly TextBox box;
        /// <summary>
        /// This is a plain field, so changing it does not re-filter text already present. Only
        /// later input and later Text assignments are affected.
        /// </summary>
        public TrybLiczb Liczby = TrybLiczb.Brak;
        string znak, jednostka;
        /// <summary>
        /// When this is null, the sign is drawn in Theme.AkcentIkony.
        /// </summary>
        public Color? KolorZnaku;

        /// <summary>Kod znaku (Segoe Fluent Icons) przycisku wymazania.</summary>
        const int ZnKasuj = 0xE711;

        /// <summary>
        /// nadX remembers whether the mouse is over the clear button, so the cursor and the repaint
        /// change only on transitions.
        /// </summary>
        bool kasowanie, nadX;

        /// <summary>
        /// All three patterns accept the empty string and partial entries such as "-" or "3.",
        /// because they test the whole text as it would be mid-typing. For example, "1.2.3" fails
        /// Dodatnie.
        /// </summary>
        static readonly Regex RxCalkowite = new Regex(@"^\d*$");
        static readonly Regex RxDodatnie = new Regex(@"^\d*\.?\d*$");
        static readonly Regex RxZeZnakiem = new Regex(@"^-?\d*\.?\d*$");

        /// <summary>Pole z własnym <c>WndProc</c>: wklejenie ze schowka jest
        /// przekazywane pod kontrolę trybu liczb (w trybie Brak pole zachowuje
        /// się jak zwykle).</summary>
        sealed class PoleTekstu : TextBox
        {
            readonly DInput pole;
            public PoleTekstu(DInput pole) { this.pole = pole; }
            protected override void WndProc(ref Message m)
            {
                // When Wklej returns true, the base handler is skipped, so the default paste never
                // runs.
                if (m.Msg == 0x0302 /* WM_PASTE */ && pole.Wklej())
                    return;
                base.WndProc(ref m);
            }
        }

        public DInput()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint
                     | ControlStyles.OptimizedDoubleBuffer, true);
            box = new PoleTekstu(this)
            {
                BorderStyle = BorderStyle.None,
                BackColor = Theme.Input,
                ForeColor = Theme.Text,
                AutoSize = false
            };
            // Text changes are re-raised as this control's own. The repaint is needed because
            // PokazX depends on the text length.
            box.TextChanged += (s, e) => { OnTextChanged(e); if (Kasowanie) Invalidate(); };
            box.KeyPress += (s, e) => FiltrujZnak(e);
            // The repaint on focus changes is needed because the frame colour depends on
            // box.Focused.
            box.GotFocus += (s, e) => { Invalidate(); PoleFokus?.Invoke(this, EventArgs.Empty); };
            box.LostFocus += (s, e) => { Invalidate(); PoleBezFokusu?.Invoke(this, EventArgs.Empty); };
            Controls.Add(box);
            Cursor = Cursors.IBeam;
        }

        public override string Text
        {
            get { return box.Text; }
            // In number modes, only the first numeric match is kept. For example, "abc 12,5 kg" in
            // Dodatnie becomes "12.5". Null becomes "" in every mode.
            set { box.Text = Liczby == TrybLiczb.Brak ? (value ?? "") : Wyciagnij(value); }
        }

        bool Dozwolony(string s)
        {
            switch (Liczby)
            {
                case TrybLiczb.Calkowite: return RxCalkowite.IsMatch(s);
                case TrybLiczb.Dodatnie: return RxDodatnie.IsMatch(s);
                case TrybLiczb.ZeZnakiem: return RxZeZnakiem.IsMatch(s);
            }
            // Brak falls through to here, so it accepts everything.
            return true;
        }

        string Wyciagnij(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // For "-3.7", Calkowite yields "3", Dodatnie yields "3.7" and ZeZnakiem yields "-3.7".
            string wz = Liczby == TrybLiczb.Calkowite ? @"\d+"
                : Liczby == TrybLiczb.Dodatnie ? @"\d+([.,]\d+)?" : @"-?\d+([.,]\d+)?";
            Match m = Regex.Match(s, wz);
            return m.Success ? m.Value.Replace(',', '.') : "";
        }

        string PoWstawieniu(string wstaw)
        {
            // This predicts the text after the selection is replaced. For example, "125" with
            // SelectionStart 1, SelectionLength 1 and wstaw "0" gives "105".
            return box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, wstaw);
        }

        void FiltrujZnak(KeyPressEventArgs e)
        {
            // Control characters such as Backspace always pass, so editing keys keep working.
            if (Liczby == TrybLiczb.Brak || char.IsControl(e.KeyChar)) return;
            string wtekscie = e.KeyChar == ',' ? "." : e.KeyChar.ToString();
            if (!Dozwolony(PoWstawieniu(wtekscie))) { e.Handled = true; return; }
            // A typed comma is suppressed and a dot is inserted in its place. SelectedText
            // replaces the current selection, just as the keystroke would have.
            if (wtekscie[0] != e.KeyChar) { e.Handled = true; box.SelectedText = wtekscie; }
        }

        /// <summary>Wklejenie ze schowka przefiltrowane trybem liczb (wywoływane z przechwyconego WM_PASTE).</summary>
        internal bool Wklej()
        {
            // Returning false lets PoleTekstu run the normal paste.
            if (Liczby == TrybLiczb.Brak) return false;
            string tekst = "";
            // Any clipboard exception leaves tekst empty. A paste that would make the text invalid
            // is dropped whole, with no extraction, and true is still returned so the default
            // paste stays blocked.
            try { tekst = (Clipboard.GetText() ?? "").Trim().Replace(',', '.'); } catch { }
            if (tekst.Length > 0 && Dozwolony(PoWstawieniu(tekst)))
                box.SelectedText = tekst;
            return true;
        }

        public event EventHandler PoleFokus, PoleBezFokusu;

        public HorizontalAlignment Wyrownanie { get { return box.TextAlign; } set { box.TextAlign = value; } }

        /// <summary>
        /// This setter only writes the value. A later Font change overwrites box.Font again in
        /// OnFontChanged.
        /// </summary>
        public Font CzcionkaPola { set { box.Font = value; UlozPole(); } }

        public bool Haslo { get { return box.UseSystemPasswordChar; } set { box.UseSystemPasswordChar = value; } }

        /// <summary>Pole tylko do odczytu.</summary>
        public bool ReadOnly
        {
            get { return box.ReadOnly; }
            set
            {
                box.ReadOnly = value;
                box.BackColor = Theme.Input;
                box.ForeColor = value ? Theme.TextDim : Theme.Text;
                // A read-only field is also skipped when tabbing.
                box.TabStop = !value;
            }
        }

        /// <summary>
        /// box.Font is set before UlozPole so the height is measured with the new font.
        /// </summary>
        protected override void OnFontChanged(EventArgs e) { box.Font = Font; base.OnFontChanged(e); UlozPole(); }
        protected override void OnResize(EventArgs e) { base.OnResize(e); UlozPole(); }
        protected override void OnEnabledChanged(EventArgs e)
        {
            // Disabled takes priority over read-only, and read-only over the normal colour.
            box.ForeColor = !Enabled ? Theme.Disabled : box.ReadOnly ? Theme.TextDim : Theme.Text;
            Invalidate();
            base.OnEnabledChanged(e);
        }
        protected override void OnClick(EventArgs e) { box.Focus(); base.OnClick(e); }

        public string Znak { get { return znak; } set { znak = value; UlozPole(); Invalidate(); } }

        public bool ZnakTekst { get; set; }

        public string Jednostka { get { return jednostka; } set { jednostka = value; UlozPole(); Invalidate(); } }

        /// <summary>Przycisk wymazania tekstu po prawej.</summary>
        public bool Kasowanie { get { return kasowanie; } set { kasowanie = value; UlozPole(); Invalidate(); } }

        /// <summary>
        /// The clear button's width depends only on kasowanie, not on the text, so the box width
        /// stays the same as text appears or is cleared.
        /// </summary>
        int SzerX => kasowanie ? Theme.Px(this, 22) : 0;

        bool PokazX => kasowanie && box.Text.Length > 0 && !box.ReadOnly && Enabled;

        /// <summary>
        /// The hit zone runs from Width - SzerX - 3 px to the right edge. At a scale where Px
        /// returns its argument, Width 200 gives x ≥ 175.
        /// </summary>
        bool TrafiaX(Point p) { return PokazX && p.X >= Width - SzerX - Theme.Px(this, 3); }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            bool na = TrafiaX(e.Location);
            if (na != nadX) { nadX = na; Cursor = na ? Cursors.Hand : Cursors.IBeam; Invalidate(); }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (nadX) { nadX = false; Cursor = Cursors.IBeam; Invalidate(); }
            base.OnMouseLeave(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            // Clearing the text raises TextChanged, which hides the button through Invalidate.
            if (e.Button == MouseButtons.Left && TrafiaX(e.Location)) { box.Text = ""; box.Focus(); }
            base.OnMouseClick(e);
        }

        int SzerZnaku => string.IsNullOrEmpty(znak) ? 0 : Theme.Px(this, 24);
        int SzerJednostki => string.IsNullOrEmpty(jednostka) ? 0
            : TextRenderer.MeasureText(jednostka, Font, Size.Empty, TextFormatFlags.NoPadding).Width + Theme.Px(this, 6);

        void UlozPole()
        {
            // The left inset is the sign width plus 2 px when a sign is set, and 7 px otherwise.
            int p = Theme.Px(this, 7), lewy = SzerZnaku > 0 ? SzerZnaku + Theme.Px(this, 2) : p;
            // For example, Width 200 with no sign, a 30 px unit and a 22 px clear button gives
            // 200-7-7-30-22 = 134. Math.Max keeps a narrow control from producing a zero or
            // negative width.
            box.Width = Math.Max(1, Width - lewy - p - SzerJednostki - SzerX);
            // The height comes from a sample string with tall accents and descenders plus 2 px. It
            // is capped at Height-2 and then centred, with y at least 1.
            int wys = TextRenderer.MeasureText("ĄjgyÓ|", box.Font, Size.Empty, TextFormatFlags.NoPadding).Height
                      + Theme.Px(this, 2);
            box.Height = Math.Max(1, Math.Min(wys, Height - 2));
            box.Location = new Point(lewy, Math.Max(1, (Height - box.Height) / 2));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // The parent's colour shows in the corners outside the rounded frame.
            g.Clear(Parent != null ? Parent.BackColor : Theme.Back);
            int pr = Theme.Px(this, 4);
            Color ramka = box.Focused && !box.ReadOnly ? Theme.Accent : Theme.Border;
            Theme.Box(g, new Rectangle(0, 0, Width - 1, Height - 1), pr, Theme.Input, ramka);
            if (SzerZnaku > 0)
                Theme.RysujZnak(g, new Rectangle(Theme.Px(this, 3), 0, SzerZnaku, Height),
                    znak, ZnakTekst, !Enabled ? Theme.Disabled : (KolorZnaku ?? Theme.AkcentIkony), 11f);
            if (SzerJednostki > 0)
            {
                // The unit is right-aligned and ends 7 px before the clear-button area, which is
                // the same gap UlozPole leaves beside the box.
                Rectangle rj = new Rectangle(Width - Theme.Px(this, 7) - SzerX - SzerJednostki, 0, SzerJednostki, Height);
                TextRenderer.DrawText(g, jednostka, Font, rj, Theme.TextDim,
                    TextFormatFlags.NoPrefix | TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }
            // The clear glyph brightens while the mouse is over it.
            if (PokazX)
                Theme.RysujZnak(g, new Rectangle(Width - SzerX - Theme.Px(this, 3), 0, SzerX, Height),
                    ((char)ZnKasuj).ToString(), false, nadX ? Theme.Text : Theme.TextDim, 8f);
        }
    }
}
