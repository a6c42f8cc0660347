/*
 * Paints a fixed "new version available" pill with a hand cursor; the caption is a constant, not
 * Text. OnPaint fills the control with the parent's colour. It then sizes a rounded box to fit the
 * icon, gap and caption, and draws the glyph and the caption inside it. A hover flag, set on mouse
 * enter and leave, strengthens the accent tint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>Klikalna pastylka „dostępna aktualizacja” stawiana przez NuiForm.PasekAktualizacji
    /// w miejscu etykiety wersji; podpis i znak rysuje sama.</summary>
    internal class DPasekAktualizacji : Control
    {
        const string Podpis = "Dostępna nowa wersja";
        const string ZnakPobierz = "\uE896";   // Download
        bool hover;

        public DPasekAktualizacji()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                     | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
            // Keeps the pill out of keyboard tab order.
            TabStop = false;
        }

        protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Color tlo = Parent?.BackColor ?? Theme.Back;
            g.Clear(tlo);
            // NoPadding makes the measured caption width match the drawn width, so the pill ends
            // right after the text.
            const TextFormatFlags fl = TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
            int bokZnaku = Theme.Px(this, 14), odstep = Theme.Px(this, 5), pad = Theme.Px(this, 8);
            // The pill hugs the icon and caption, and is capped at the control's width.
            int w = Math.Min(Width - 1, pad + bokZnaku + odstep + TextRenderer.MeasureText(g, Podpis, Font, Size.Empty, fl).Width + pad);
            var r = new Rectangle(0, 0, w, Height - 1);
            // A radius of half the height gives fully round ends; the accent mix is 0.30 under the
            // mouse and 0.16 otherwise.
            Theme.Box(g, r, r.Height / 2, Theme.Mieszaj(tlo, Theme.Accent, hover ? 0.30f : 0.16f), Theme.Accent);
            Theme.RysujZnak(g, new Rectangle(pad, 0, bokZnaku, Height), ZnakPobierz, false, Theme.AkcentIkony, 9f);
            int x = pad + bokZnaku + odstep;
            // Math.Max keeps the rectangle valid when the control is narrower than the icon;
            // EndEllipsis shortens the caption when the pill is capped.
            TextRenderer.DrawText(g, Podpis, Font, new Rectangle(x, 0, Math.Max(1, w - x), Height), Theme.Text,
                fl | TextFormatFlags.EndEllipsis);
        }
    }
}
