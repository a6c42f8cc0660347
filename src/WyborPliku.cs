using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace NORREMEX.UI
{
    // Okno wyboru pliku. Parametr 'rozsz' to lista rozszerzeń oddzielonych ';', ','
    // lub spacją (np. "dxf", "dwg", "dxf;dwg"); kropki i gwiazdki są pomijane.
    // 'tryb': 0 = otwieranie, 1 = zapis z pytaniem o nadpisanie, 2 = zapis bez pytania.
    internal static class WyborPliku
    {
        private const string TytulDomyslny = "Wybór pliku";

        internal static string Pokaz(string tytul, string domyslna, string rozsz, int tryb)
        {
            // A mode outside 0–2 is treated as opening a file.
            if (tryb < 0 || tryb > 2) tryb = 0;

            // Example: "*.DXF; dwg,dxf" gives ["dxf", "dwg"] and the pattern "*.dxf;*.dwg". An
            // entry such as "*.*" trims down to nothing and is dropped.
            var rozszerzenia = (rozsz ?? "")
                .Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim().TrimStart('*', '.').ToLowerInvariant())
                .Where(x => x.Length > 0 && x != "*")
                .Distinct()
                .ToArray();
            string wzorzec = string.Join(";", rozszerzenia.Select(x => "*." + x));

            // Początkowy folder i plik: podana ścieżka, a bez niej folder bieżącego rysunku.
            string poczatek = null;
            string plikPoczatkowy = null;
            try
            {
                string reczna = (domyslna ?? "").Trim().Trim('"');

                if (reczna.Length > 0)
                {
                    if (System.IO.Directory.Exists(reczna))
                    {
                        // Sama ścieżka do folderu
                        poczatek = reczna;
                    }
                    else
                    {
                        // Ścieżka z nazwą pliku; jeśli istnieje taki folder – otwórz w nim z tą nazwą
                        string nadfolder = System.IO.Path.GetDirectoryName(reczna);
                        if (!string.IsNullOrEmpty(nadfolder) && System.IO.Directory.Exists(nadfolder))
                        {
                            poczatek = nadfolder;
                            plikPoczatkowy = System.IO.Path.GetFileName(reczna);
                        }
                    }
                }

                // The drawing folder is used only when the current drawing has been saved under a
                // name (DWGTITLED not 0). Any failure here leaves the dialog's own default folder.
                if (poczatek == null && Convert.ToInt32(Application.GetSystemVariable("DWGTITLED")) != 0)
                    poczatek = Application.GetSystemVariable("DWGPREFIX") as string;
            }
            catch { }

            FileDialog dlg;
            if (tryb == 0)
            {
                dlg = new OpenFileDialog();
                dlg.CheckFileExists = true;
            }
            else
            {
                var sfd = new SaveFileDialog();
                sfd.OverwritePrompt = (tryb == 1);
                dlg = sfd;
                // A save dialog must accept file names that do not exist yet.
                dlg.CheckFileExists = false;
            }

            using (dlg)
            {
                dlg.Title = string.IsNullOrWhiteSpace(tytul) ? TytulDomyslny : tytul.Trim();

                // Filtr jest tylko podpowiedzią (wybór typu "Pliki"), nie ogranicznikiem –
                // zawsze dokładany jest wybór "Wszystkie".
                dlg.Filter = rozszerzenia.Length > 0
                    ? "Pliki (" + wzorzec + ")|" + wzorzec + "|Wszystkie pliki (*.*)|*.*"
                    : "Wszystkie pliki (*.*)|*.*";
                // A name typed without an extension gets DefaultExt, the first extension in the
                // list, appended.
                dlg.AddExtension = rozszerzenia.Length > 0;

                if (rozszerzenia.Length > 0)
                    dlg.DefaultExt = rozszerzenia[0];

                dlg.CheckPathExists = true;
                // Restores the process's current directory after the dialog closes, so the user's
                // navigation does not change it.
                dlg.RestoreDirectory = true;

                if (!string.IsNullOrEmpty(poczatek)) dlg.InitialDirectory = poczatek;
                if (!string.IsNullOrEmpty(plikPoczatkowy)) dlg.FileName = plikPoczatkowy;

                // Okno nadrzędne: AutoCAD – dialog nie chowa się za główne okno.
                IntPtr hwnd = IntPtr.Zero;
                try { hwnd = Application.MainWindow.Handle; } catch { }

                // Without a main window handle, the dialog is shown with no owner instead of
                // failing.
                var wynik = hwnd != IntPtr.Zero
                    ? dlg.ShowDialog(new Wlasciciel(hwnd))
                    : dlg.ShowDialog();

                // Cancelling the dialog returns null.
                return wynik == System.Windows.Forms.DialogResult.OK ? dlg.FileName : null;
            }
        }

        private sealed class Wlasciciel : System.Windows.Forms.IWin32Window
        {
            public Wlasciciel(IntPtr h) { Handle = h; }
            public IntPtr Handle { get; }
        }
    }
}
