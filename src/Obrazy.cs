using System.Drawing;
using System.Windows.Forms;

namespace NORREMEX.UI
{
    /// <summary>
    /// Obrazki numerowane dla nui-Control-SetPicture. Obrazek symbolu ma numer równy kodowi
    /// symbolu i jest symbolem narysowanym przez <see cref="MiniaturaSymbolu"/>.
    /// </summary>
    internal static class Obrazy
    {
        private const int Bok = 48;

        /// <summary>Obrazek o numerze numer; null, gdy takiego nie ma.</summary>
        public static Image ZNumeru(int numer)
        {
            if (!SymboleWektorowe.Bloki.ContainsKey(numer)) return null;
            var b = new Bitmap(Bok, Bok);
            using (Graphics g = Graphics.FromImage(b))
                MiniaturaSymbolu.RysujWybor(g, new Rectangle(0, 0, Bok, Bok), numer, Theme.Text);
            return b;
        }

        /// <summary>Kod symbolu obrazka – numer obrazka symbolu to jego kod.</summary>
        public static int Kod(int numer) => numer;

        /// <summary>
        /// Nazwa symbolu tak, jak podaje ją okno wyboru symbolu (Form5): wiersz kod − pierwszy kod
        /// zakładki (1000, 2000, 3000) na liście tej zakładki; 1000 to brak symbolu.
        /// </summary>
        public static string Nazwa(int kod)
        {
            if (kod == 1000) return "Brak";
            int z = kod / 1000, w = kod % 1000;
            var lista = z >= 1 && z <= 3 ? Nui.Ctrl("Form5/ListView" + z) as ListView : null;
            return lista != null && w < lista.Items.Count ? lista.Items[w].Text : "";
        }

        /// <summary>Obraz karty na wstążce dla ekranu startowego – pusty, bo rysunku nie ma w repozytorium.</summary>
        public static Image Wstazka() => new Bitmap(512, 174);
    }
}
