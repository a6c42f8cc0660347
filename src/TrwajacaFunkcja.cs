using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace NORREMEX.UI
{
    /// <summary>
    /// Wskaźnik "funkcja trwa".
    ///
    /// Przycisk rysujący stoi wciśnięty (DButton.Trwa) i wraca do stanu normalnego dopiero,
    /// gdy komenda skończy się w rysunku:
    ///   1. Start(): podpina nasłuch LSP i włącza przycisk.
    ///   2. Sprawdz() (Timer, 100 ms): koniec to cisza po tym, jak edytor był zajęty,
    ///      albo cisza po upływie StartMaxMs.
    ///   3. PrzyStarcieLisp(): pierwsza komenda C: po kliknięciu zostaje skojarzona z przyciskiem;
    ///      jej późniejsze uruchomienia znów włączają ten przycisk.
    /// </summary>
    internal static class TrwajacaFunkcja
    {
        private const int SprawdzanieMs = 100;
        private const int CiszaMs = 400;
        private const int StartMaxMs = 1500;

        private static DButton aktywny;
        private static Timer timer;
        private static readonly Stopwatch odStartu = new Stopwatch();
        private static readonly Stopwatch cisza = new Stopwatch();
        private static bool byloZajete;
        private static bool czekaNaKomende;

        /// <summary>
        /// Command names are matched without regard to case, like the "(C:" prefix.
        /// </summary>
        private static readonly Dictionary<string, DButton> komendy =
            new Dictionary<string, DButton>(StringComparer.OrdinalIgnoreCase);
        private static bool podpiete;

        /// <summary>
        /// Wywoływane w obsłudze kliknięcia przycisku; poprzednio aktywny przycisk jest gaszony.
        /// </summary>
        internal static void Start(Control c)
        {
            if (!(c is DButton d)) return;
            Podepnij();
            Wlacz(d);
            // This is set after Wlacz, because Wlacz calls Zakoncz, which clears it.
            czekaNaKomende = true; // następny LSP to tu wciśnięta komenda
        }

        private static void Wlacz(DButton b)
        {
            try
            {
                // Turns off any previously active button first, so only one button is pressed at a
                // time.
                Zakoncz();
                aktywny = b;
                b.Trwa = true;
                byloZajete = false;
                odStartu.Restart();
                cisza.Reset();

                if (timer == null)
                {
                    timer = new Timer { Interval = SprawdzanieMs };
                    timer.Tick += (s, e) => Sprawdz();
                }
                timer.Start();
            }
            catch { Zakoncz(); }
        }

        private static void Sprawdz()
        {
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc == null || aktywny == null || aktywny.IsDisposed)
                {
                    Zakoncz();
                    return;
                }

                // The editor counts as busy while it is not quiescent or any command name is in
                // progress.
                bool zajete = !doc.Editor.IsQuiescent
                    || !string.IsNullOrEmpty(doc.CommandInProgress);

                if (zajete)
                {
                    byloZajete = true;
                    // Any busy tick restarts the idle count, so short pauses inside a command do
                    // not end it.
                    cisza.Reset();
                    return;
                }

                // The idle stopwatch starts only on the first idle tick after a busy period, not
                // on every tick.
                if (!cisza.IsRunning) cisza.Restart();

                // Koniec komendy = cisza, ale po tym, jak coś ruszyło (byloZajete),
                // albo gdy od startu minęło StartMaxMs.
                if (cisza.ElapsedMilliseconds >= CiszaMs
                    && (byloZajete || odStartu.ElapsedMilliseconds >= StartMaxMs))
                    Zakoncz();
            }
            catch { Zakoncz(); } // nigdy nie zostawiamy przycisku zaświeconego
        }

        internal static void Zakoncz()
        {
            try
            {
                timer?.Stop();
                if (aktywny != null && !aktywny.IsDisposed) aktywny.Trwa = false;
            }
            catch { }
            aktywny = null;
            czekaNaKomende = false;
        }

        private static void Podepnij()
        {
            // Handlers are attached once; documents opened later get theirs through
            // DocumentCreated.
            if (podpiete) return;
            podpiete = true;
            try
            {
                DocumentCollection dm = Application.DocumentManager;
                foreach (Document d in dm)
                    PodepnijRysunek(d);
                dm.DocumentCreated += (s, e) => PodepnijRysunek(e.Document);
            }
            catch { }
        }

        private static void PodepnijRysunek(Document d)
        {
            try
            {
                if (d != null)
                    d.LispWillStart += PrzyStarcieLisp;
            }
            catch { }
        }

        private static void PrzyStarcieLisp(object sender, LispWillStartEventArgs e)
        {
            try
            {
                string nazwa = NazwaKomendy(e.FirstLine);
                if (nazwa == null) return;

                // Pierwsza komenda po kliknięciu TO ta komenda — nie trzeba znać jej nazwy w kodzie.
                if (czekaNaKomende && aktywny != null && !aktywny.IsDisposed)
                {
                    // Overwrites any earlier link, so the most recently clicked button owns the
                    // command name.
                    komendy[nazwa] = aktywny;
                    czekaNaKomende = false;
                    return;
                }

                // Późniejsze uruchomienie tej samej komendy.
                if (komendy.TryGetValue(nazwa, out DButton b))
                {
                    // Links to disposed buttons are removed lazily, when their command next runs.
                    if (b.IsDisposed) { komendy.Remove(nazwa); return; }
                    // A command that is already shown on the active button does not restart the
                    // timing.
                    if (!ReferenceEquals(b, aktywny)) Wlacz(b);
                }
            }
            catch { }
        }

        /// <summary>"(C:B_01 ...)" → "B_01"; null, gdy to nie wywołanie komendy C:.</summary>
        private static string NazwaKomendy(string linia)
        {
            if (string.IsNullOrEmpty(linia)) return null;
            linia = linia.TrimStart();
            if (!linia.StartsWith("(C:", StringComparison.OrdinalIgnoreCase)) return null;

            // Search starts after "(C:", i.e. index 3; for "(C:B_01 x)" it finds the space at 7
            // and returns "B_01".
            int koniec = linia.IndexOfAny(new[] { ')', ' ', '\t' }, 3);
            string nazwa = koniec < 0 ? linia.Substring(3) : linia.Substring(3, koniec - 3);
            // A bare "(C:)" gives an empty name, which counts as no command.
            return nazwa.Length == 0 ? null : nazwa;
        }
    }
}
