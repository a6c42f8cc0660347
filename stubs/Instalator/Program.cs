// Zastępuje instalator wtyczki (NORREMEX_Setup.exe) – napisane dla tego projektu, niczego nie instaluje.
// Robi dla AutoCAD-a to, co instalator: czeka na koniec procesu /CZEKAJ=<pid>, a przy /URUCHOM=1
// uruchamia ponownie program z argumentami z uruchom.txt (obok siebie); /SILENT /SP- /NORESTART pomija.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace NORREMEX.Instalator
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            bool uruchom = false;
            foreach (string a in args)
            {
                if (a.StartsWith("/CZEKAJ=", StringComparison.OrdinalIgnoreCase))
                {
                    // sprawdzanie co 0,25 s: WaitForExit pod Mono nie czeka na proces, który nie jest potomkiem
                    try { for (Process p = Process.GetProcessById(int.Parse(a.Substring(8))); !p.HasExited; ) Thread.Sleep(250); }
                    catch (ArgumentException) { } // proces już się skończył
                }
                else if (a.Equals("/URUCHOM=1", StringComparison.OrdinalIgnoreCase)) uruchom = true;
            }
            string plik = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uruchom.txt");
            if (!uruchom || !File.Exists(plik)) return;
            string[] linie = File.ReadAllLines(plik);
            Process.Start(new ProcessStartInfo(linie[0], linie.Length > 1 ? linie[1] : "") { UseShellExecute = false });
        }
    }
}
