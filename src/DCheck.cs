/*
 * Draws a check box entirely by hand: the box, a polyline tick and the caption are painted each
 * time, and the checking behaviour is left to the base class. Colours come from Theme, and sizes
 * go through Theme.Px so that they scale.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace NORREMEX.UI
{
    /// <summary>Pole wyboru rysowane w stylu palety. Znacznik jest rysowany
    /// linią łamaną, a nie glifem czcionki, więc ma tę samą postać przy każdej
    /// czcionce.</summary>
    internal class DCheck : CheckBox
    {
        public DCheck()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                     | ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            int z = Theme.Px(this, 14);
            // The box is z square, sits 1 px from the left and is centred vertically. For example,
            // Height 24 and z 14 give y = 5.
            Rectangle r = new Rectangle(1, (Height - z) / 2, z, z);
            bool chk = Checked;
            // The accent fill and border appear only when the box is checked and enabled. A
            // checked but disabled box keeps the Input fill with a Disabled border.
            Theme.Box(g, r, Theme.Px(this, 3), chk && Enabled ? Theme.Accent : Theme.Input,
                chk && Enabled ? Theme.Accent : (Enabled ? Theme.Border : Theme.Disabled));
            if (chk)
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // The pen width scales with the box but is never below 1.6; z 14 gives 2 and z 21
                // gives 3. The tick points are fractions of z, so the shape scales with the box.
                using (Pen p = new Pen(Enabled ? Color.White : Theme.Disabled, Math.Max(1.6f, z / 7f)))
                    g.DrawLines(p, new[] { new PointF(r.X + z * .24f, r.Y + z * .52f),
                        new PointF(r.X + z * .43f, r.Y + z * .71f), new PointF(r.X + z * .77f, r.Y + z * .31f) });
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
            }
            // The caption starts a scaled 6 px gap to the right of the box.
            Rectangle tr = new Rectangle(r.Right + Theme.Px(this, 6), 0, Width - r.Right, Height);
            TextRenderer.DrawText(g, Text, Font, tr, Enabled ? Theme.Text : Theme.Disabled,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }
    }
}
