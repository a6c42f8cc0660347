/*
 * Shows a read-only multiline text view. A borderless inner TextBox in Consolas is inset inside a
 * frame painted by the outer control. Text goes straight to the inner box, and that box's
 * TextChanged is re-raised as this control's own.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>Wielowierszowe pole tylko do odczytu w obramowaniu palety,
    /// z czcionką o stałej szerokości i paskami przewijania (w ciemnym motywie
    /// ciemnymi).</summary>
    internal class DMemo : Control
    {
        readonly TextBox box;

        /// <summary>
        /// SetWindowTheme applies a named visual theme to one window. Here it gives the inner box
        /// dark scroll bars.
        /// </summary>
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        static extern int SetWindowTheme(IntPtr h, string app, string idList);

        public DMemo()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint
                     | ControlStyles.OptimizedDoubleBuffer, true);
            box = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                WordWrap = false,
                ScrollBars = ScrollBars.Both,
                BorderStyle = BorderStyle.None,
                BackColor = Theme.Input,
                ForeColor = Theme.Text,
                Font = new Font("Consolas", 9f)
            };
            box.TextChanged += (s, e) => OnTextChanged(e);
            // The theme is applied on HandleCreated because it needs the box's window handle, so
            // it is applied again whenever the handle is recreated. A failing call is swallowed
            // and leaves the default theme.
            box.HandleCreated += (s, e) =>
            {
                if (Theme.JestCiemny) { try { SetWindowTheme(box.Handle, "DarkMode_Explorer", null); } catch { } }
            };
            Controls.Add(box);
        }

        /// <summary>
        /// Null is stored as "".
        /// </summary>
        public override string Text { get { return box.Text; } set { box.Text = value ?? ""; } }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The inset is a scaled 6 px on every side; 100x60 gives a box at (6,6) of size 88x48.
            // Math.Max keeps the size positive on tiny controls.
            int p = Theme.Px(this, 6);
            box.Bounds = new Rectangle(p, p, Math.Max(1, Width - 2 * p), Math.Max(1, Height - 2 * p));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Only the frame is painted here, because the inner box draws its own content.
            e.Graphics.Clear(Parent != null ? Parent.BackColor : Theme.Back);
            Theme.Box(e.Graphics, new Rectangle(0, 0, Width - 1, Height - 1),
                Theme.Px(this, 4), Theme.Input, Theme.Border);
        }
    }
}
