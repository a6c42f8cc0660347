/*
 * Pill-shaped status badge with three looks: a grey outlined label when nothing is set, a green
 * tinted glyph and label when Wskazany is true, and a delete-coloured glyph and label while the
 * pointer is over a set, enabled badge. The owner assigns Wskazany and listens to ZmianaStanu. A
 * click reaches Click handlers only when something is set, and the control never clears the flag
 * itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    // Znacznik stanu wskazania. Brak wskazania: "nie wskazano" w ramce.
    // Wskazana: zielony znak i tekst "wskazana" na lekko zielonym tle.
    // Najechanie na wskazany: "usun" w kolorze usuwania. Klikniecie
    // przechodzi dalej tylko wtedy, gdy cos jest wskazane.
    internal class DStanWskazania : Control
    {
        const string TekstBrak = "nie wskazano";
        const string TekstJest = "wskazana";
        const string TekstUsun = "usuń";
        /// <summary>
        /// Glyph characters built from code points and drawn through Theme.RysujZnak in the icon
        /// slot.
        /// </summary>
        static readonly string ZnakJest = char.ConvertFromUtf32(0xE73E);
        static readonly string ZnakUsun = char.ConvertFromUtf32(0xE711);

        bool wskazany;
        bool hover;

        public event EventHandler ZmianaStanu;

        public DStanWskazania()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
        }

        public bool Wskazany
        {
            get { return wskazany; }
            set
            {
                // Assigning the same value returns early, so ZmianaStanu fires only on a real
                // change, after the repaint is requested.
                if (wskazany == value) return;
                wskazany = value;
                // Shows the hand cursor only when a click would pass through OnClick.
                Cursor = value ? Cursors.Hand : Cursors.Default;
                Invalidate();
                if (ZmianaStanu != null) ZmianaStanu(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Green chosen per theme and used both for the text and for the tinted fill.
        /// </summary>
        static Color Zielony { get { return Theme.JestCiemny ? Color.FromArgb(108, 203, 95) : Color.FromArgb(16, 124, 16); } }

        protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }
        /// <summary>
        /// Skipping base.OnClick swallows the click, so Click handlers see nothing while the badge
        /// is unset or disabled.
        /// </summary>
        protected override void OnClick(EventArgs e) { if (wskazany && Enabled) base.OnClick(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            Color tlo = Parent != null ? Parent.BackColor : Theme.Back;
            g.Clear(tlo);
            var r = new Rectangle(0, 0, Width - 1, Height - 1);
            // A radius of half the height rounds both ends into a pill.
            int promien = (Height - 1) / 2;
            Color wypelnienie, tekst;
            // Stays Color.Empty for both set looks; only the unset look gets a border colour.
            Color ramka = Color.Empty;
            string znak, opis;
            if (!wskazany)
            {
                wypelnienie = tlo;
                tekst = Theme.TextDim;
                ramka = Theme.Border;
                znak = null;
                opis = TekstBrak;
            }
            else if (hover && Enabled)
            {
                wypelnienie = Theme.Mieszaj(tlo, Theme.Usun, 0.2f);
                tekst = Theme.Usun;
                znak = ZnakUsun;
                opis = TekstUsun;
            }
            else
            {
                wypelnienie = Theme.Mieszaj(tlo, Zielony, 0.2f);
                tekst = Zielony;
                znak = ZnakJest;
                opis = TekstJest;
            }
            // Disabled greys only the text and the fill keeps its state colour. Because the hover
            // branch needs Enabled, a disabled set badge shows the green look, not the delete
            // look.
            if (!Enabled) tekst = Theme.Disabled;
            Theme.Box(g, r, promien, wypelnienie, ramka);
            // Ikona i tekst wyosrodkowane jako para w poziomie kontrolki
            int zn = znak != null ? Theme.Px(this, 12) : 0;
            int odstep = znak != null ? Theme.Px(this, 5) : 0;
            int szerTekst = TextRenderer.MeasureText(g, opis, Font, Size.Empty,
                TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding).Width;
            int lewy = Math.Max(0, (Width - zn - odstep - szerTekst) / 2);
            if (znak != null)
                Theme.RysujZnak(g, new Rectangle(lewy, (Height - zn) / 2, zn, zn), znak, false, tekst, 8.5f);
            TextRenderer.DrawText(g, opis, Font,
                new Rectangle(lewy + zn + odstep, 0, Math.Max(1, Width - lewy - zn - odstep), Height), tekst,
                TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }
    }
}
