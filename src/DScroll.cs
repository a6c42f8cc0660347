using System;
using System.Drawing;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>Cienki pionowy pasek przewijania w barwach palety. Właściciel podaje wysokość
    /// treści, widoku i przesunięcie (<see cref="Ustaw"/>); przeciągnięcie suwaka lub klik
    /// w tor zgłasza nowe przesunięcie zdarzeniem <see cref="Przewin"/>.</summary>
    internal class DScroll : Control
    {
        int calosc, widok, pozycja;
        int chwyt = -1;          // odległość punktu chwytu od góry suwaka; -1 = bez przeciągania
        bool hover;

        public event Action<int> Przewin;

        public DScroll()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                     | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            TabStop = false;
        }

        public void Ustaw(int calosc, int widok, int pozycja)
        {
            this.calosc = calosc;
            this.widok = widok;
            this.pozycja = pozycja;
            Invalidate();
        }

        int Zakres => Math.Max(0, calosc - widok);

        /// <summary>
        /// The thumb is as tall as the visible share of the content, never below Px(24), and slides
        /// over the rest of the track: content 1000, view 250, height 200 gives a 50 px thumb.
        /// </summary>
        Rectangle Suwak()
        {
            if (calosc <= 0 || Zakres == 0) return new Rectangle(0, 0, Width, Height);
            int h = Math.Min(Height, Math.Max(Theme.Px(this, 24), (int)((long)Height * widok / calosc)));
            int y = (int)((long)(Height - h) * Math.Min(pozycja, Zakres) / Zakres);
            return new Rectangle(0, y, Width, h);
        }

        protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left || Zakres == 0) return;
            Rectangle s = Suwak();
            // A click on the track centres the thumb under the pointer and keeps dragging from there.
            chwyt = s.Contains(e.Location) ? e.Y - s.Y : s.Height / 2;
            Ciagnij(e.Y);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (chwyt >= 0) Ciagnij(e.Y);
        }

        protected override void OnMouseUp(MouseEventArgs e) { chwyt = -1; Invalidate(); base.OnMouseUp(e); }

        void Ciagnij(int y)
        {
            Rectangle s = Suwak();
            int tor = Height - s.Height;
            int v = tor <= 0 ? 0 : (int)((long)Math.Max(0, Math.Min(tor, y - chwyt)) * Zakres / tor);
            if (v == pozycja) return;
            pozycja = v;
            Invalidate();
            Przewin?.Invoke(v);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Parent?.BackColor ?? Theme.Back);
            if (Zakres == 0) return;
            // Suwak to wąska pastylka na środku paska, szersza i wyraźniejsza pod myszą.
            Rectangle s = Suwak();
            int w = Theme.Px(this, hover || chwyt >= 0 ? 6 : 4);
            var r = new Rectangle((Width - w) / 2, s.Y + Theme.Px(this, 2), w, Math.Max(w, s.Height - Theme.Px(this, 4)));
            Theme.Box(g, r, w / 2, Theme.Mieszaj(Theme.Border, Theme.TextDim, hover || chwyt >= 0 ? 0.6f : 0.2f), Color.Empty);
        }
    }
}
