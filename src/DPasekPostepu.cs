using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>Pasek postępu w barwach palety: <see cref="Wartosc"/> to wypełniony ułamek 0–1
    /// (więcej = pełny), -1 — praca nieznanej długości, po pasku krąży wtedy odcinek akcentu.</summary>
    internal class DPasekPostepu : Control
    {
        const int KlatkaMs = 30, ObiegMs = 1400;
        const float Odcinek = 0.3f;     // długość krążącego odcinka jako ułamek paska

        double wartosc;
        Timer zegar;
        readonly Stopwatch czas = new Stopwatch();

        public DPasekPostepu()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                     | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            TabStop = false;
        }

        public double Wartosc
        {
            get => wartosc;
            set
            {
                wartosc = value;
                bool trwa = value < 0;
                if (trwa && zegar == null)
                {
                    zegar = new Timer { Interval = KlatkaMs };
                    zegar.Tick += (s, e) => Invalidate();
                }
                if (trwa && !czas.IsRunning) { czas.Restart(); zegar.Start(); }
                if (!trwa) { zegar?.Stop(); czas.Stop(); }
                Invalidate();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { zegar?.Stop(); zegar?.Dispose(); zegar = null; }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Parent?.BackColor ?? Theme.Back);
            var r = new Rectangle(0, 0, Width - 1, Height - 1);
            Theme.Box(g, r, r.Height / 2, Theme.Border, Color.Empty);
            RectangleF pas;
            if (wartosc < 0)
            {
                // The segment enters at the left edge and leaves past the right one, once per ObiegMs.
                float t = czas.ElapsedMilliseconds % ObiegMs / (float)ObiegMs;
                pas = new RectangleF(r.X + (t * (1 + Odcinek) - Odcinek) * r.Width, r.Y, Odcinek * r.Width, r.Height);
            }
            else pas = new RectangleF(r.X, r.Y, (float)Math.Min(1, wartosc) * r.Width, r.Height);
            if (pas.Width <= 0) return;
            var wygladzanie = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Wypełnienie przycięte do zaokrąglonego toru, więc krótki pasek ma te same łuki.
            using (var tor = Theme.Round(r, r.Height / 2))
            using (var b = new SolidBrush(Theme.Accent))
            {
                g.SetClip(tor, CombineMode.Intersect);
                g.FillRectangle(b, pas);
                g.ResetClip();
            }
            g.SmoothingMode = wygladzanie;
        }
    }
}
