// Zastępuje program AutoCAD: okno główne, pętla komunikatów WinForms i linia poleceń na stdin/stdout – napisane dla tego projektu, nie kod AutoCAD-a.
// Swój program i folder roboczy podaje procesom potomnym w AUTOCADHOST_EXE i AUTOCADHOST_FOLDER (zastępnik instalatora uruchamia go nimi ponownie).
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace AutoCADStandIn.Host
{
    /// <summary>
    /// AutoCADHost.exe [wtyczka.dll …]: ładuje wtyczki jak NETLOAD i czyta linię poleceń ze standardowego wejścia;
    /// QUIT (wpisane albo z wtyczki) lub koniec wejścia zamyka program.
    /// </summary>
    internal static class Program
    {
        private static volatile bool koniec;

        [STAThread]
        private static void Main(string[] args)
        {
            // pod Mono wtyczka zapisuje w uruchom.txt środowisko Mono i samą wtyczkę, bez tego programu
            Environment.SetEnvironmentVariable("AUTOCADHOST_EXE", Assembly.GetEntryAssembly().Location);
            Environment.SetEnvironmentVariable("AUTOCADHOST_FOLDER", Environment.CurrentDirectory);
            // wyjątek z pętli komunikatów (np. z okna wtyczki) trafia na linię poleceń, a program działa dalej
            Application.ThreadException += (s, e) => Lisp.Output.WriteLine("; error: " + e.Exception.Message);
            var okno = new Form { Text = "AutoCAD (stand-in)", Size = new Size(1024, 700), StartPosition = FormStartPosition.CenterScreen };
            Lisp.MainForm = okno;
            Lisp.QuitRequested += (s, e) => { koniec = true; okno.BeginInvoke((Action)okno.Close); };
            okno.Activated += (s, e) => Lisp.ActivateDocument();
            okno.FormClosed += (s, e) => Lisp.Terminate();
            var zegar = new System.Windows.Forms.Timer { Interval = 50 };
            zegar.Tick += (s, e) => { if (Lisp.RunPending() > 0 && !koniec) Zacheta(); };
            okno.Shown += (s, e) =>
            {
                foreach (string sciezka in args)
                {
                    try { Lisp.Load(Assembly.LoadFrom(sciezka)); }
                    catch (Exception ex) { Lisp.Output.WriteLine("NETLOAD " + sciezka + ": " + ex.Message); }
                }
                Zacheta();
                zegar.Start();
                new Thread(() => Czytaj(okno)) { IsBackground = true }.Start();
            };
            Application.Run(okno);
        }

        private static void Zacheta() => Lisp.Output.Write("Command: ");

        /// <summary>Linie wejścia idą do wątku okna (tekst przez nie zakolejkowany wykonuje się od razu po nich); wejście z potoku jest powtarzane na wyjściu jak wpisane.</summary>
        private static void Czytaj(Form okno)
        {
            try
            {
                string linia;
                while (!koniec && (linia = Console.In.ReadLine()) != null)
                {
                    if (Console.IsInputRedirected) Lisp.Output.WriteLine(linia);
                    okno.Invoke((Action)(() => { Lisp.Evaluate(linia); Lisp.RunPending(); if (!koniec) Zacheta(); }));
                }
                if (!koniec) { Lisp.Output.WriteLine(); okno.BeginInvoke((Action)okno.Close); }
            }
            catch (InvalidOperationException) { } // okno już zamknięte (także ObjectDisposedException)
        }
    }
}
