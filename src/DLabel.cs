/*
 * Paints the label's text itself with TextRenderer, using theme alignment flags, optional word
 * wrapping and a theme colour while disabled.
 */
using System;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    internal class DLabel : Label
    {
        public bool Zawijaj;
        protected override void OnPaint(PaintEventArgs e)
        {
            TextFormatFlags flags = Theme.Flags(TextAlign);
            // Setting Zawijaj wraps the text at word breaks inside ClientRectangle.
            if (Zawijaj) flags |= TextFormatFlags.WordBreak;
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : Theme.Disabled, flags);
        }
    }
}
