using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace NORREMEX.UI
{
    /// <summary>
    /// Okna po nazwie (tworzone przy pierwszym użyciu), wydarzenia do LISP-u i komunikaty
    /// w wierszu poleceń.
    /// </summary>
    internal static class Nui
    {
        /// <summary>Nazwa okna → klasa; FormatPlikuForm dostaje nazwę i tytuł.</summary>
        private static readonly Dictionary<string, Func<NuiForm>> Klasy = new Dictionary<string, Func<NuiForm>>(StringComparer.OrdinalIgnoreCase)
        {
            { "Form1", () => new ExportForm() },
            { "Form3", () => new PasekNarzedziForm() },
            { "Form4", () => new ImportForm() },
            { "Form5", () => new WyborSymboluForm() },
            { "Form6", () => new FormatPlikuForm("Form6", "NORREMEX – Format pliku") },
            { "Form7", () => new StartForm() },
            { "Form8", () => new KartaStudniForm() },
            { "Form9", () => new PodzialSekcyjnyForm() },
            { "Form10", () => new OpisSymboluForm() },
            { "Form11", () => new WynikiForm("Form11") },
            { "Form12", () => new EksportOsiForm() },
            { "Form13", () => new PostepForm() },
            { "Form14", () => new PlikiSerweraForm() },
            { "Form16", () => new LogowanieForm() },
            { "Form17", () => new BoundaryTrimForm() },
            { "Form18", () => new WynikiForm("Form18") },
            { "Form19", () => new SzkicePrzegladoweForm() },
            { "Form20", () => new FormatEksportuForm() },
            { "Form21", () => new UczytelnijForm() },
            { "Form22", () => new CzolowkiForm() },
            { "Form23", () => new NowosciForm() },
            { "Form24", () => new AktualizacjaForm() },
            { "Form25", () => new WypelnienieForm() },
        };

        private static readonly Dictionary<string, NuiForm> okna = new Dictionary<string, NuiForm>(StringComparer.OrdinalIgnoreCase);
        private static bool rozgrzane;

        /// <summary>Głębokość wywołań nui-… z LISP-u (Api.Call).</summary>
        public static int LispDepth;

        /// <summary>Data kompilacji wtyczki – czas zapisu jej pliku.</summary>
        public static string Kompilacja => File.GetLastWriteTime(typeof(Nui).Assembly.Location).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

        /// <summary>Okno o tej nazwie, tworzone przy pierwszym użyciu; null dla nieznanej nazwy.</summary>
        public static NuiForm Form(string name)
        {
            if (!okna.TryGetValue(name, out NuiForm f) && Klasy.TryGetValue(name, out var nowe))
                okna[name] = f = nowe();
            return f;
        }

        /// <summary>Kontrolka „FormN/Nazwa”: podział przy pierwszym ukośniku.</summary>
        public static Control Ctrl(string path)
        {
            int i = path.IndexOf('/');
            return i < 0 ? null : Form(path.Substring(0, i))?.Find(path.Substring(i + 1));
        }

        /// <summary>
        /// Wywołuje obsługę LISP-u c:okno/kontrolka#zdarzenie (bez kontrolki: c:okno#zdarzenie).
        /// relay – przez wiersz poleceń, jak wpisane (obsługa może używać poleceń i wskazań);
        /// bez relay – od razu przez Invoke, a brak obsługi się pomija.
        /// </summary>
        public static void Fire(string form, string control, string eventName, bool relay = true, params object[] args)
        {
            string fun = "c:" + form + (control == null ? "" : "/" + control) + "#" + eventName;
            if (relay)
            {
                string call = "(" + fun + string.Concat(args.Select(a => " " + (a is string s
                    ? "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""
                    : Convert.ToString(a, CultureInfo.InvariantCulture)))) + ")";
                Application.DocumentManager.MdiActiveDocument?.SendStringToExecute(call + "\n", true, false, false);
                return;
            }
            var rb = new ResultBuffer(new TypedValue((short)LispDataType.Text, fun));
            foreach (object a in args)
                rb.Add(a is string ? new TypedValue((short)LispDataType.Text, a)
                     : a is double ? new TypedValue((short)LispDataType.Double, a)
                     : new TypedValue((short)LispDataType.Int32, Convert.ToInt32(a)));
            try { Application.Invoke(rb); }
            catch { /* brak obsługi w LISP-ie */ }
        }

        /// <summary>Komunikat w wierszu poleceń AutoCAD-a.</summary>
        public static void Msg(string text)
        {
            Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage("\nNORREMEX: " + text);
        }

        /// <summary>Za pierwszym razem tworzy i przygotowuje wszystkie okna; potem nic nie robi.</summary>
        public static void Rozgrzej()
        {
            if (rozgrzane) return;
            rozgrzane = true;
            Application.SystemVariableChanged += (s, e) =>
            {
                if (!string.Equals(e.Name, "COLORTHEME", StringComparison.OrdinalIgnoreCase)) return;
                Color[] stare = Theme.Paleta;
                Theme.Load();
                Color[] nowe = Theme.Paleta;
                foreach (NuiForm f in okna.Values) f.ZmienMotyw(stare, nowe);
            };
            foreach (string n in Klasy.Keys) Form(n).Przygotuj();
        }

        public static void Shutdown()
        {
            foreach (NuiForm f in okna.Values) f.Destroy();
            okna.Clear();
        }
    }
}
