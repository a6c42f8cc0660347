// Zastępuje instalator wtyczki (NORREMEX_Setup.exe) – napisane dla tego projektu, niczego nie instaluje.
// Robi dla AutoCAD-a to, co instalator: czeka na koniec procesu /CZEKAJ=<pid>, a gdy po nim obok leży uruchom.txt
// (wtyczka pisze go przy /URUCHOM=1 albo później, gdy instalator już czeka), uruchamia ponownie program
// z argumentami z tego pliku; /URUCHOM=1 /SILENT /SP- /NORESTART pomija.
// Pod Mono proces nosiłby nazwę pliku środowiska (mono-sgen), a wtyczka szuka procesu NORREMEX_Setup, więc
// instalator uruchamia się ponownie przez kopię Mono o tej nazwie (<temp>/NORREMEX_mono/, poza folderem pobierania,
// który każde pobranie czyści). Gdy pierwszy wiersz uruchom.txt to Mono, drugi ma samą wtyczkę bez AutoCADHost.exe:
// program i folder roboczy daje wtedy zastępnik AutoCAD-a w zmiennych AUTOCADHOST_EXE i AUTOCADHOST_FOLDER.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace NORREMEX.Instalator
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string mono = Type.GetType("Mono.Runtime") != null ? Process.GetCurrentProcess().MainModule.FileName : null;
            if (mono != null && Path.GetFileName(mono) != "NORREMEX_Setup")
            {
                string kopia = Path.Combine(Path.GetTempPath(), "NORREMEX_mono", "NORREMEX_Setup");
                Directory.CreateDirectory(Path.GetDirectoryName(kopia));
                if (!File.Exists(kopia) || new FileInfo(kopia).Length != new FileInfo(mono).Length) File.Copy(mono, kopia, true);
                Process.Start(new ProcessStartInfo(kopia, "\"" + Assembly.GetEntryAssembly().Location + "\" " + string.Join(" ", args)) { UseShellExecute = false });
                return;
            }
            foreach (string a in args)
            {
                if (a.StartsWith("/CZEKAJ=", StringComparison.OrdinalIgnoreCase))
                {
                    // sprawdzanie co 0,25 s: WaitForExit pod Mono nie czeka na proces, który nie jest potomkiem
                    try { for (Process p = Process.GetProcessById(int.Parse(a.Substring(8))); !p.HasExited; ) Thread.Sleep(250); }
                    catch (ArgumentException) { } // proces już się skończył
                }
            }
            string plik = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uruchom.txt");
            if (!File.Exists(plik)) return;
            string[] linie = File.ReadAllLines(plik);
            string host = Path.GetFileName(linie[0]).StartsWith("mono") ? Environment.GetEnvironmentVariable("AUTOCADHOST_EXE") : null;
            Process.Start(new ProcessStartInfo(linie[0], (host != null ? "\"" + host + "\" " : "") + (linie.Length > 1 ? linie[1] : ""))
                { UseShellExecute = false, WorkingDirectory = host != null ? Environment.GetEnvironmentVariable("AUTOCADHOST_FOLDER") : "" });
        }
    }
}
