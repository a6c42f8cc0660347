using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>Obraz w oknie (obrazy z LISP trafiają do <see cref="PictureBox.Image"/>):
    /// zwykle dopasowany do pola z zachowaniem proporcji, przy <see cref="Oryginal"/>
    /// w swoim rozmiarze, wyśrodkowany.</summary>
    internal class DObraz : PictureBox
    {
        public DObraz()
        {
            SizeMode = PictureBoxSizeMode.Zoom;
        }

        public bool Oryginal
        {
            get => SizeMode == PictureBoxSizeMode.CenterImage;
            set => SizeMode = value ? PictureBoxSizeMode.CenterImage : PictureBoxSizeMode.Zoom;
        }
    }
}
