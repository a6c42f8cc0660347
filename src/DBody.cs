using System;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>Korpus okna NuiForm: trzyma treść, nagłówek, stopkę i pasek przewijania;
    /// kółko myszy nad nim zgłasza zdarzeniem <see cref="Kolko"/> (delta kółka, np. ±120).</summary>
    internal class DBody : Panel
    {
        public event Action<int> Kolko;

        public DBody()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Handled stops the message from bubbling further up, so the wheel scrolls only this body.
            if (e is HandledMouseEventArgs h) h.Handled = true;
            Kolko?.Invoke(e.Delta);
        }
    }
}
