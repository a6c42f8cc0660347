using System;
using System.Drawing;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>Przycisk wyboru rysowany jako segment grupy przycisków palety.
    /// Przyciski pierwszy i ostatni mają zaokrąglone rogi zewnętrzne; przyciski
    /// o tej samej wartości <c>Grupa</c> w jednym rodzicu wykluczają się.</summary>
    internal class DRadio : RadioButton
    {
        public bool First, Last, Subtelny;
        public string Grupa;
        bool hover;

        public DRadio()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                     | ControlStyles.OptimizedDoubleBuffer, true);
            // With AutoCheck off, exclusivity follows Grupa rather than the whole parent, so one
            // parent can hold several groups.
            AutoCheck = false;
            Cursor = Cursors.Hand;
        }

        protected override void OnClick(EventArgs e)
        {
            // Clicking a checked button changes nothing, so a group cannot be left empty by
            // clicking.
            Checked = true;
            base.OnClick(e);
            Checked = true;   // Mono's RadioButton.OnClick flips Checked even with AutoCheck off
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            // Checking, by a click or from LISP, unchecks the others of the group. A null Grupa
            // groups with other null ones, and only siblings are unchecked.
            if (Checked && Parent != null)
                foreach (Control c in Parent.Controls)
                {
                    DRadio d = c as DRadio;
                    if (d != null && d != this && d.Grupa == Grupa) d.Checked = false;
                }
            Invalidate(); base.OnCheckedChanged(e);
        }

        protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            int r = Theme.Px(this, 4);
            Rectangle all = new Rectangle(0, 0, Width - 1, Height - 1);
            Rectangle draw = all;
            // tylko przycisk pierwszy i ostatni mają okrągłe rogi zewnętrzne
            if (!First) { draw.X -= r * 2; draw.Width += r * 2; }
            if (!Last) { draw.Width += r * 2; }
            Color fill = Checked ? (Subtelny
                                        ? Theme.Mieszaj(Theme.Input, Theme.Accent, Theme.JestCiemny ? 0.38f : 0.18f)
                                        : Theme.Accent)
                                  : (hover && Enabled ? Theme.ButtonHover : Theme.Input);
            g.SetClip(all);
            Theme.Box(g, draw, r, fill, Checked ? Theme.Accent : Theme.Border);
            g.ResetClip();
            // Unchecked buttons that are not last get a separator on the right. Checked ones show
            // the accent border instead.
            if (!Last && !Checked)
                using (Pen p = new Pen(Theme.Border))
                    g.DrawLine(p, all.Right, all.Top, all.Right, all.Bottom);
            TextRenderer.DrawText(g, Text, Font, ClientRectangle,
                !Enabled ? Theme.Disabled : (Checked ? (Subtelny ? Theme.Text : Color.White) : (Subtelny ? Theme.TextDim : Theme.Text)),
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix
                | TextFormatFlags.EndEllipsis);
        }
    }
}
